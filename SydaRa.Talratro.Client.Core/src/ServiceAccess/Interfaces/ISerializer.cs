/*
 * Declares deserialization from a StreamReader into one type fixed for each serializer.
 */
using System.IO;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface ISerializer<T>
    {
        T Deserialize(StreamReader jsonStream);
    }
}
