/*
 * Fetches the subscriptions for the push manager's Identity and stores them as flight favorites in
 * the repository. Its Period of -1 makes it non-periodic for the manager: once LastExecuted is
 * set, it is skipped until something clears that value. NonBlocking returns true, so the manager
 * can report Initialized without waiting for this operation.
 */
namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    using System;

    using DataAccess.Interfaces;

    using PushNotification.Interfaces;

    using ServiceAccess.Interfaces;

    public class FavoritesOperation : Interfaces.IOperation
    {
        private readonly IPushNotificationManager manager;

        private readonly IFavoritesRepository repository;

        private readonly IPushNotificationService service;

        public FavoritesOperation(IFavoritesRepository repository, IPushNotificationService service,
            IPushNotificationManager manager)
        {
            this.service = service;
            this.repository = repository;
            this.manager = manager;
        }

        public DateTime? LastExecuted { get; set; }

        public string Name
        {
            get
            {
                return "FavoritesOperation";
            }
        }

        public bool NonBlocking
        {
            get
            {
                return true;
            }
        }

        public double Period
        {
            get
            {
                return -1;
            }
        }

        public int Priority
        {
            get
            {
                // Priority 2 places it before operations with higher numbers, such as
                // FlightsDashboardOperation at 4.
                return 2;
            }
        }

        public void Execute(Action<bool> executedHandler, System.Threading.CancellationToken cancellationToken)
        {
            var identity = this.manager.Identity;
            // With no identity the request is skipped and reported as success, and LastExecuted is
            // set so the manager does not run the operation again.
            if (string.IsNullOrEmpty(identity))
            {
                Shell.LoggingService.Debug("GetSubscriptions No push identity exist");
                this.LastExecuted = DateTime.Now;

                if (executedHandler != null)
                {
                    executedHandler(true);
                }

                return;
            }

            this.service.GetSubscriptions(
                identity,
                (model, exception) => this.ServiceResponseHandler(executedHandler, model, exception));
        }

        /// <summary>
        /// On error LastExecuted keeps its previous value and the handler receives false, so the
        /// manager retries this operation. On success the subscriptions go to UpdateFlightFavorites
        /// and the run is stamped.
        /// </summary>
        private void ServiceResponseHandler(Action<bool> handler, string[] model, Exception exception)
        {
            bool successful;
            if (exception != null)
            {
                Shell.LoggingService.Warn("GetSubscriptions error ", exception);
                successful = false;
            }
            else
            {
                Shell.LoggingService.Debug("GetSubscriptions Ok");
                this.repository.UpdateFlightFavorites(model);
                this.LastExecuted = DateTime.Now;
                successful = true;
            }

            if (handler != null)
            {
                handler(successful);
            }
        }
    }
}
