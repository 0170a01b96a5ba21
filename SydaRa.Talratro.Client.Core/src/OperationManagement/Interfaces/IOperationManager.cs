/*
 * Declares a manager that schedules operations by name, starts and stops, and raises an event when
 * its state changes.
 */
using System;
namespace SydaRa.Talratro.Client.Core.OperationManagement.Interfaces
{
    public interface IOperationManager
    {
        event EventHandler StateChanged;
        bool Initialized { get; }
        void ScheduleOperation(string name);
        void Start();
        void Stop();
    }
}
