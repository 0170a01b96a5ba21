/*
 * Carries a single Identity string and nothing else.
 */
namespace SydaRa.Talratro.Client.Core.Business.Model
{
    public class RegistrationDto
    {
        public string Identity { get; set; }
    }
}
