namespace SydaRa.Talratro.Client.Core.Business.Model
{
    /// <summary>
    /// Airport service entry (hotel or taxi); FileName is the local path of its picture.
    /// </summary>
    public interface IServicesModel
    {
        string Code { get; set; }
        string Description { get; set; }
        string Name { get; set; }
        string Phone { get; set; }
        string FileName { get; set; }
    }
}
