/*
 * Base for repositories that announce their writes: BeginUpdate sets Refreshing and raises
 * UpdateStarted, and EndUpdate clears it and raises UpdateEnded. Each event is raised on a task
 * from Task.Factory.StartNew, so handlers may run after the call returns, possibly in parallel
 * with each other and in no fixed order. Exceptions thrown by handlers are logged and are not
 * passed back to the caller.
 */
using System;
using System.Threading.Tasks;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.DataAccess
{
    public abstract class BaseRepository<T> : IWritableRepository<T>
    {
        public event EventHandler UpdateEnded;
        public event EventHandler UpdateStarted;

        protected bool Refreshing { get; set; }

        public void BeginUpdate()
        {
            this.BeginInvokeUpdateStarted();
        }

        public void EndUpdate()
        {
            this.BeginInvokeUpdateEnded();
        }

        public abstract void Update(T model);

        public virtual bool TryInitialize()
        {
            // Subclasses that support loading must override this; the base throws
            // NotImplementedException.
            throw new NotImplementedException();
        }

        private void BeginInvokeUpdateEnded()
        {
            // Refreshing changes at once, before any handler runs.
            this.Refreshing = false;
            // Copied to a local so the null check and the call inside the task use the same
            // delegate, even if subscribers change in the meantime.
            EventHandler handler = this.UpdateEnded;
            if (handler != null)
            {
                Task.Factory.StartNew
                    (
                        () =>
                        {
                            try
                            {
                                handler(this, EventArgs.Empty);
                            }
                            catch (Exception updateEndedException)
                            {
                                Shell.LoggingService.Error("BaseRepository.BeginInvokeUpdateEnded invoke error occur",
                                    updateEndedException);
                            }
                        }
                    );
            }
        }

        private void BeginInvokeUpdateStarted()
        {
            this.Refreshing = true;
            EventHandler handler = this.UpdateStarted;
            if (handler != null)
            {
                Task.Factory.StartNew
                    (
                        () =>
                        {
                            try
                            {
                                handler(this, EventArgs.Empty);
                            }
                            catch (Exception updateStartedException)
                            {
                                Shell.LoggingService.Error("BaseRepository.BeginInvokeUpdateStarted invoke error occur",
                                    updateStartedException);
                            }
                        }
                    );
            }
        }
    }
}
