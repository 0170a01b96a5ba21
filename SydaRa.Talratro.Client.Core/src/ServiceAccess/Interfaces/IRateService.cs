/*
 * Declares a single parameterless call, RateApplicationIfNeed, that returns nothing.
 */
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface IRateService
    {
        void RateApplicationIfNeed();
    }
}
