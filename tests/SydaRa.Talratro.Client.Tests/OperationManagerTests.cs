// The rules the background work rests on: DefaultOperationManager's priority order, retry with back-off and its
// Initialized state (fake operations found through the service locator, the real network state manager).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Dictionary;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    /// <summary>The tests that set the process-wide service locator (this class and the core started by Shell).</summary>
    [CollectionDefinition("locator")]
    public class LocatorCollection
    {
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, so no other test replaces the
    /// process-wide locator while a manager here is looking up its operations.
    /// </summary>
    [Collection("locator")]
    public class OperationManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with an empty log and its
        /// own network state manager. The fake operations append their names here as they run.
        /// </summary>
        private readonly List<string> log = new List<string>();
        /// <summary>
        /// The real network state manager, handed to the manager under test so that the tests can
        /// read the NetworkState it ends up reporting.
        /// </summary>
        private readonly INetworkStateManager network = Core.Make<INetworkStateManager>("NetworkStateManager");

        /// <summary>
        /// Points every operation at the shared log, then installs a locator that hands them out,
        /// and only then builds the manager. The locator is in place before the manager exists, so
        /// it is there whenever the manager looks its operations up.
        /// </summary>
        private IOperationManager Manager(params Operation[] operations)
        {
            foreach (var operation in operations)
            {
                operation.Log = log;
            }

            var locator = new Locator(operations);
            ServiceLocator.SetLocatorProvider(() => locator);
            return Core.Make<IOperationManager>("DefaultOperationManager", network);
        }

        [Fact]
        public void Operations_RunInPriorityOrder_AndInitializedComesOnceEveryBlockingOperationHasRun()
        {
            // The priorities are listed as 3, 1, 2, so the expected log proves that the manager
            // orders by that number and not by list order. "never answers" returns null and is
            // non-blocking, so it must not hold back Initialized.
            var manager = Manager(
                new Operation("never answers", 3, run => null, nonBlocking: true),
                new Operation("first", 1, run => true),
                new Operation("second", 2, run => true));
            // The handler is subscribed before Start, so the event cannot fire unseen. The event
            // only needs to fire once, from whatever thread raises it.
            var changed = new ManualResetEventSlim();
            manager.StateChanged += (s, e) => changed.Set();
            Assert.False(manager.Initialized);

            manager.Start();
            Core.Wait(() => log.Count == 3);
            manager.Stop();
            // Lower numbers run first: 1, 2, then 3.
            Assert.Equal(new[] { "first", "second", "never answers" }, log);
            Assert.True(manager.Initialized);
            Assert.True(changed.Wait(5000));
            // HasFlag with the two flags combined holds only when both Available and
            // BackendAvailible are set.
            Assert.True(network.NetworkState.HasFlag(NetworkStateTypes.Available | NetworkStateTypes.BackendAvailible));
        }

        [Fact]
        public void AFailingOperationIsRetriedAfterTwoThenFourSeconds_AndTheThirdFailureReportsNoNetworkAndInitialized()
        {
            // Every attempt fails. The tests read run as the attempt number, starting at 1.
            var failing = new Operation("failing", 1, run => false);
            // "next" never shows up in the expected log, so a blocking operation that keeps
            // failing holds back the one after it, at least until Stop.
            var manager = Manager(failing, new Operation("next", 2, run => true));
            manager.Start();
            Core.Wait(() => log.Count == 3);
            Core.Wait(() => manager.Initialized, 2);
            manager.Stop();

            Assert.Equal(new[] { "failing", "failing", "failing" }, log);
            // For runs at t, t+2 and t+6, the waits are 2 and 4. The upper bounds allow for
            // scheduling lag.
            var waits = new[] { failing.Runs[1] - failing.Runs[0], failing.Runs[2] - failing.Runs[1] }.Select(t => t.TotalSeconds).ToArray();
            Assert.InRange(waits[0], 1.9, 3.5);
            Assert.InRange(waits[1], 3.9, 5.5);
            // After the third failure, the manager reports NoNetwork instead of retrying.
            Assert.True(network.NetworkState.HasFlag(NetworkStateTypes.NoNetwork));
        }

        [Fact]
        public void AThrowingOperationIsRetriedLikeAFailedOne_AndASuccessStartsTheBackOffOver()
        {
            var failing = new Operation("fails once", 2, run => run > 1);
            // The throw expression makes attempt 1 throw and attempt 2 return true, so an
            // exception costs one retry, just as false does.
            var manager = Manager(new Operation("throws once", 1, run => run == 1 ? throw new InvalidOperationException("broken") : true), failing);
            manager.Start();
            Core.Wait(() => log.Count == 4);
            manager.Stop();

            Assert.Equal(new[] { "throws once", "throws once", "fails once", "fails once" }, log);
            // The wait before the second "fails once" is about 2 s, not 4, even though the first
            // operation had already failed once. For example, a throw at t0 is followed by a
            // success at t0+2, "fails once" fails at about t0+2, and its retry comes at about
            // t0+4.
            Assert.InRange((failing.Runs[1] - failing.Runs[0]).TotalSeconds, 1.9, 3.5);
        }

        [Fact]
        public void AStopRightAfterStartLeavesNoChain_AndASecondStartReplacesTheFirstChain()
        {
            // A run already handed to the pool may still come; no retry of it may follow.
            var manager = Manager(new Operation("failing", 1, run => false));
            manager.Start();
            manager.Stop();
            // 2.5 s is longer than the first 2 s back-off, so a surviving chain would have logged
            // a second run.
            Thread.Sleep(2500);
            Assert.InRange(log.Count, 0, 1);

            manager.Start();
            // The second Start comes while the first chain is live. The check below shows that it
            // replaces that chain rather than adding another one.
            manager.Start();
            Core.Wait(() => log.Count > 1);
            Thread.Sleep(300);
            manager.Stop();
            var runs = log.Count;
            // 4.5 s is longer than the 4 s second back-off, so a run from either chain left behind
            // after Stop would raise the count.
            Thread.Sleep(4500);
            Assert.Equal(runs, log.Count);
        }

        /// <summary>
        /// Answers every GetAllInstances with this test's operations, whatever type is asked for.
        /// Any single-instance lookup throws, so the manager can only reach its operations through
        /// the all-instances path.
        /// </summary>
        private sealed class Locator : ServiceLocatorImplBase
        {
            private readonly IOperation[] operations;

            public Locator(IOperation[] operations)
            {
                this.operations = operations;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                throw new NotSupportedException();
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return operations;
            }
        }
    }
}
