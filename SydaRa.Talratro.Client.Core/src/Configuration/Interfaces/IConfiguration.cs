using System;
namespace SydaRa.Talratro.Client.Core.Configuration.Interfaces
{
    /// <summary>
    /// Settings the core reads; both URLs end with '/' since paths are appended to them.
    /// </summary>
    public interface IConfiguration
    {
        string BaseServiceUrl { get; }
        string BaseStorageUrl { get; }
        string BuildType { get; }
        string CurrentIsoLanguageName { get; }
        TimeSpan DefaultTimeout { get; }
        string SpecialFolder { get; }
    }
}
