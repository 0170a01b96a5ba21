/*
 * Declares deserialization from a StreamReader, with the target type chosen per call.
 */
using System.IO;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface ISerializationManager
    {
        T Deserialize<T>(StreamReader jsonStream);
    }
}
