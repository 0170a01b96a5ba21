/*
 * Describes a named unit of work with a priority, a period value, a blocking flag and its last run
 * time, completing through a boolean callback and accepting cancellation.
 */
using System;
using System.Threading;
namespace SydaRa.Talratro.Client.Core.OperationManagement.Interfaces
{
    public interface IOperation
    {
        DateTime? LastExecuted { get; set; }
        string Name { get; }
        bool NonBlocking { get; }
        double Period { get; }
        int Priority { get; }
        void Execute(Action<bool> executedHandler, CancellationToken cancellationToken);
    }
}
