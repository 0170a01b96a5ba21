/*
 * Declares the shared update contract: a model update, initialization reporting success, explicit
 * begin and end calls, and matching events.
 */
using System;
namespace SydaRa.Talratro.Client.Core.DataAccess.Interfaces
{
    public interface IWritableRepository<in T>
    {
        event EventHandler UpdateEnded;
        event EventHandler UpdateStarted;
        void Update(T model);
        bool TryInitialize();
        void BeginUpdate();
        void EndUpdate();
    }
}
