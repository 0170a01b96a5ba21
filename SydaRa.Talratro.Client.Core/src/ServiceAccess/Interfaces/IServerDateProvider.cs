/*
 * Declares a nullable server date, read as a property and set through a method.
 */
using System;
namespace SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces
{
    public interface IServerDateProvider
    {
        DateTime? ServerDate { get; }
        void SetServerDate(DateTime date);
    }
}
