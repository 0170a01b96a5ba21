/*
 * Declares key-based storage of single string values and of string arrays, each kind with its own
 * getter and setter.
 */
using SydaRa.Talratro.Client.Core.Business.Model;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface ILocalPreferences
    {
        string GetProperty(string key);
        void SetProperty(string key, string value);
        void SetArray(string key, string[] values);
        string[] GetArray(string key);
    }
}
