/*
 * Runs the registered operations one after another in priority order on background tasks, scans
 * the list again and again, and backs off when an operation fails. Start resets the cursor and the
 * periodic timestamps, then begins a chain of steps. BeginInvokeUpdate picks the next due
 * operation or waits, ExecuteOperation runs it, and the operation's completion callback,
 * OperationExecutedHandler, passes the result back to BeginInvokeUpdate. Every step takes
 * syncObject and checks the chain's cancellation token, so a Stop or a later Start ends the old
 * chain at its next step. Successes and repeated failures are reported to the network state
 * manager, and Initialized turns true once every operation has run or is non-blocking.
 */
namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using CommonServiceLocator;

    using ServiceAccess.Interfaces;

    internal class DefaultOperationManager : Interfaces.IOperationManager
    {
        /// <summary>
        /// Factor applied to the retry wait after each failure; the result is capped by
        /// maxRetryInterval.
        /// </summary>
        private const int RetryWaitMultiplier = 2;

        /// <summary>
        /// Pause in milliseconds after a full pass finds nothing due, before the scan starts again
        /// from the first operation.
        /// </summary>
        private readonly double defaultRefreshInterval = TimeSpan.FromSeconds(10).TotalMilliseconds;

        private readonly double initialWaitInterval = TimeSpan.FromSeconds(1).TotalMilliseconds;

        private readonly double maxRetryInterval = TimeSpan.FromSeconds(20).TotalMilliseconds;

        /// <summary>
        /// Operations sorted by ascending Priority, filled once in the constructor;
        /// currentOperation is the cursor into this list.
        /// </summary>
        private readonly LinkedList<Interfaces.IOperation> operations = new LinkedList<Interfaces.IOperation>();

        private readonly INetworkStateManager networkManager;
        /// <summary>
        /// Number of consecutive failures that are tolerated; the next failure marks the network
        /// and the backend unavailable.
        /// </summary>
        private const int ThrowConnectionErrorAfter = 2;

        /// <summary>
        /// Guards the cursor, the retry state and the token source. C# locks are reentrant, so a
        /// callback that completes synchronously on the same thread can take this lock again.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Cursor of the scan. Null means the next FindNextOperation starts at the first operation;
        /// otherwise it is the operation that is retried after a failure.
        /// </summary>
        private LinkedListNode<Interfaces.IOperation> currentOperation;

        /// <summary>
        /// Current retry delay in milliseconds: 1000 after a reset, doubled before each retry.
        /// </summary>
        private double currentWaitInterval;

        private bool initialized;

        private CancellationTokenSource operationCancellationSource;

        /// <summary>
        /// Consecutive failures since the last reset, or since the failure limit was last reached.
        /// </summary>
        private int retryCount;

	    /// <summary>
	    /// Backing delegate for StateChanged, changed only through the compare-and-swap accessors
	    /// below.
	    /// </summary>
	    private EventHandler stateChanged;
      
        public DefaultOperationManager(INetworkStateManager networkManager)
        {
            this.networkManager = networkManager;

            // Sorted ascending, so a lower Priority runs earlier in each pass; OrderBy is stable,
            // so operations with equal priorities keep the order the locator returns.
            var registeredOperations = ServiceLocator.Current.GetAllInstances<Interfaces.IOperation>();
            foreach (var item in registeredOperations.OrderBy(x => x.Priority))
            {
               operations.AddLast(item);
            }
          
        }

        public bool Initialized
        {
            get
            {
                return initialized;
            }

            // Every assignment raises StateChanged, even when the value does not change.
            private set
            {
                initialized = value;
                OnStateChanged();
            }
        }

        public event EventHandler StateChanged
		{
			// Adds the handler without a lock. It combines the handler onto a snapshot and
			// publishes the result with CompareExchange, then loops again if another thread
			// changed the field in between, so no concurrent add or remove is lost.
			add
			{
				var original = stateChanged;
				EventHandler comparand;
				do
				{
					comparand = original;
					var newHandler = (EventHandler)Delegate.Combine(comparand, value);
					original = Interlocked.CompareExchange(ref stateChanged, newHandler, comparand);
				}
				while (original != comparand);
			}
			// Same compare-and-swap loop as add, but removes the handler from the snapshot.
			remove
			{
				var original = stateChanged;
				EventHandler comparand;
				do
				{
					comparand = original;
					var newHandler = (EventHandler)Delegate.Remove(comparand, value);
					original = Interlocked.CompareExchange(ref stateChanged, newHandler, comparand);
				}
				while (original != comparand);
			}
		}

        /// <summary>
        /// Sets LastExecuted of the first operation with this name (ordinal comparison) to one year
        /// ago, so a periodic operation counts as due when the scan next reaches it; the running
        /// chain is not interrupted. An unknown name does nothing. FindNextOperation skips an
        /// operation whose Period is zero or less once LastExecuted has a value, so this call does
        /// not make such an operation run.
        /// </summary>
        public void ScheduleOperation(string name)
        {
            lock (syncObject)
            {
                var operation = operations.FirstOrDefault(x => x.Name == name);
                if (operation != null)
                {
                    operation.LastExecuted = DateTime.Now.AddYears(-1);
                }
            }
        }

        public void Start()
        {
            // A fresh token source for each start, made here so that a Stop right after Start
            // cancels it; the earlier chain's source is cancelled, so callbacks still pending from
            // it stop on their own.
            CancellationTokenSource source;
            lock (syncObject)
            {
                this.operationCancellationSource?.Cancel();
                source = this.operationCancellationSource = new CancellationTokenSource();
            }

            Task.Factory.StartNew(
                () =>
                    {
                        lock (syncObject)
                        {
                            try
                            {
                                // A Stop or a second Start can run between the lock above and this
                                // task; the token check makes a superseded start do nothing.
                                if (source.IsCancellationRequested)
                                {
                                    return;
                                }

                                ResetRetryState();
                                this.currentOperation = null;
                                // Clears the timestamps of periodic operations so each one runs in
                                // the first pass; operations with Period zero or less keep their
                                // timestamps and are not repeated if they have already run.
                                foreach (var item in operations)
                                {
                                    if (item.Period > 0)
                                    {
                                        item.LastExecuted = null;
                                    }
                                }
                                Shell.LoggingService.Debug("DefaultOperationManager.Starting");
                                // With retryLast false the chain begins a normal scan from the
                                // first operation, not a retry.
                                this.BeginInvokeUpdate(
                                    false, 
                                    source.Token);
                            }
                            catch (Exception exc)
                            {
                                Shell.LoggingService.Error(exc);
                            }
                        }
                    });
        }

        public void Stop()
        {
            lock (syncObject)
            {
                Shell.LoggingService.Debug("DefaultOperationManager.Stoping");
                try
                {
                    ResetRetryState();
                    this.currentOperation = null;
                    // Stop throws NullReferenceException if Start never ran or Stop already ran. The
                    // exception is caught and logged.
                    this.operationCancellationSource.Cancel();
                    this.operationCancellationSource = null;
                }
                catch (Exception exc)
                {
                    Shell.LoggingService.Error(exc);
                }
            }
        }

        /// <summary>
        /// One step of the chain. When retryLast is true it retries the current operation after a
        /// backoff; otherwise it moves the cursor to the next due operation and runs it on a new
        /// task, or waits defaultRefreshInterval and starts a new pass when nothing is due.
        /// </summary>
        private void BeginInvokeUpdate(bool retryLast, CancellationToken cancellationToken)
        {
            lock (syncObject)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Shell.LoggingService.DebugFormatted("CancellationRequested: Fading operation chain in BeginInvokeUpdate");
                    return;
                }

                if (!Initialized)
                {
                    // All returns true for an empty list, so with no registered operations the
                    // manager turns Initialized at once. NonBlocking is read on every check, so
                    // for FlightsDashboardOperation the repository is called each time.
                    if (operations.All(x => x.LastExecuted.HasValue || x.NonBlocking))
                    {
                        this.Initialized = true;
                    }
                }

                if (this.currentOperation != null && retryLast)
                {
                    // Trace from the 1000 ms start: the first failure waits 2000 ms and the second
                    // 4000 ms. The third raises retryCount to 3, above the limit of 2, so
                    // availability is switched off, the count returns to 0 and the wait becomes
                    // 8000 ms. The wait keeps doubling up to 20000 ms, and every third consecutive
                    // failure reports unavailability again.
                    this.retryCount++;
                    if (this.retryCount > ThrowConnectionErrorAfter)
                    {
                        this.retryCount = 0;
                        // Initialized is set even though this operation has not succeeded, and
                        // StateChanged fires again each time the limit is reached.
                        this.Initialized = true;
                        networkManager.SetAvailability(false, true);
                        networkManager.SetBackendAvailability(false, true);
                    }

                    this.currentWaitInterval = Math.Min(this.currentWaitInterval * RetryWaitMultiplier, maxRetryInterval);
                    this.ScheduleOperation(this.currentWaitInterval, this.currentOperation.Value, cancellationToken);
                }
                else
                {
                    var operation = this.FindNextOperation();
                    // Null means the cursor ran past the end of the list and currentOperation is
                    // now null, so the call after the delay starts a new pass from the first
                    // operation.
                    if (operation == null)
                    {
                        Task.Factory.StartNew(
                            async () =>
                                {
                                    try
                                    {
                                        // Cancelling the token ends the delay early with a
                                        // TaskCanceledException, which derives from
                                        // OperationCanceledException, and this ends the chain.
                                        await Task.Delay(TimeSpan.FromMilliseconds(this.defaultRefreshInterval), cancellationToken);
                                    }
                                    catch (OperationCanceledException)
                                    {
                                        Shell.LoggingService.DebugFormatted("Cancel pending DefaultOperationManager.BeginInvokeUpdate");
                                        return;
                                    }

                                    this.BeginInvokeUpdate(false, cancellationToken);
                                });

                        Shell.LoggingService.Debug("DefaultOperationManager.BeginInvokeUpdate no operation found for processing, scheduling next update");
                    }
                    else
                    {
						// Started on a new task rather than called here, so the operation does not
						// run under the lock this method holds.
						Task.Factory.StartNew(() => this.ExecuteOperation(operation, cancellationToken));
                    }
                }
            }
        }

        /// <summary>
        /// Marks communication as started and gives the operation a callback that continues the
        /// chain. The chain moves on only from that callback or from the catch below, so the
        /// operations of one chain run one after another.
        /// </summary>
        private void ExecuteOperation(Interfaces.IOperation operation, CancellationToken cancellationToken)
        {
            Shell.LoggingService.DebugFormatted("Invoking operation {0}", operation.GetType().Name);
            networkManager.SetCommunicating(true, true);
            try
            {
                operation.Execute(result => OperationExecutedHandler(result, cancellationToken), cancellationToken);
            }
            catch (Exception exc)
            {
                // A throwing operation counts as failed, so it is retried and the chain goes on.
                Shell.LoggingService.Error(exc);
                OperationExecutedHandler(false, cancellationToken);
            }
        }

        /// <summary>
        /// Advances the cursor and returns the first operation from there that is due: one with no
        /// LastExecuted, or a periodic one whose Period in milliseconds has elapsed since
        /// LastExecuted. Example: FlightsDashboardOperation has a Period of 30000, so it is skipped
        /// if it last ran 25 s ago and chosen at 31 s. At the end of the list it returns null with
        /// the cursor null; the recursion depth is at most the length of the list.
        /// </summary>
        private Interfaces.IOperation FindNextOperation()
        {
            this.currentOperation = this.currentOperation == null
                                        ? this.operations.First
                                        : this.currentOperation.Next;
            if (this.currentOperation == null)
            {
                return null;
            }

            var operation = this.currentOperation.Value;
            if (operation.LastExecuted == null)
            {
                return operation;
            }

            if (operation.Period > 0)
            {
                // Elapsed time uses local DateTime.Now, the same clock the operations use to stamp
                // LastExecuted.
                if ((DateTime.Now - operation.LastExecuted.Value).TotalMilliseconds >= operation.Period)
                {
                    return operation;
                }
            }

            return this.FindNextOperation();
        }

		/// <summary>
		/// Raises the event on a pool task from a snapshot of the delegate, so handlers do not run
		/// under syncObject, which the Initialized setter is always called under.
		/// </summary>
		private void OnStateChanged()
		{
			var handler = stateChanged;
			if (handler != null)
			{
				Task.Factory.StartNew(() => handler(this, EventArgs.Empty));
			}
		}

        /// <summary>
        /// Completion callback passed to each operation. The token check first drops results from a
        /// stopped or superseded chain. On failure retryLast is true, so BeginInvokeUpdate retries
        /// the same operation with the cursor unchanged; on success the cursor advances.
        /// </summary>
        private void OperationExecutedHandler(bool successful, CancellationToken cancellationToken)
        {
            lock (syncObject)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Shell.LoggingService.DebugFormatted("CancellationRequested: Fading operation chain in OperationExecutedHandler");
                    return;
                }

                this.networkManager.SetCommunicating(false, !successful);

                if (successful)
                {
                    // Any success restores availability and starts the backoff over.
                    this.ResetRetryState();
                    this.networkManager.SetBackendAvailability(true, true);
                    this.networkManager.SetAvailability(true, true);
                }

                this.BeginInvokeUpdate(!successful, cancellationToken);
            }
        }

        /// <summary>
        /// Returns to the 1000 ms first wait and zero failures; called from Start, Stop and every
        /// success.
        /// </summary>
        private void ResetRetryState()
        {
            this.currentWaitInterval = this.initialWaitInterval;
            this.retryCount = 0;
        }

        /// <summary>
        /// Runs the operation once after delay milliseconds on a pool task; within this class it is
        /// used only for retries.
        /// </summary>
        private void ScheduleOperation(double delay, Interfaces.IOperation operation, CancellationToken cancellationToken)
        {
            lock (syncObject)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Shell.LoggingService.DebugFormatted("CancellationRequested: Fading operation chain in ScheduleOperation");
                    return;
                }

                Task.Factory.StartNew(
                    async () =>
                    {
                        try
                        {

                            await Task.Delay(TimeSpan.FromMilliseconds(delay), cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            Shell.LoggingService.DebugFormatted("Cancel pending operation {0}", operation.GetType().Name);
                            return;
                        }

                        lock (this.syncObject)
                        {
                            // Checked again after taking the lock, which catches a Stop that
                            // cancels just as the delay ends. ExecuteOperation then runs under
                            // this lock, and because the lock is reentrant a synchronous
                            // completion callback can still take it.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                Shell.LoggingService.DebugFormatted(
                                    "Cancel pending operation {0}",
                                    operation.GetType().Name);
                                return;
                            }

                            this.ExecuteOperation(operation, cancellationToken);
                        }
                    });

                Shell.LoggingService.DebugFormatted(
                    "Schedule operation {0} after delay {1}", 
                    operation.GetType().Name, 
                    delay);
            }
        }
    }
}
