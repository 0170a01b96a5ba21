/*
 * Fetches the flight dashboard from the service every 30 seconds, records the server's date and
 * the client's UTC receive time, and stores the result in the flights repository. BeginUpdate is
 * called before the request, and EndUpdate is called in the response handler on both the error
 * path and the success path.
 */
using System;
using System.Threading;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    public class FlightsDashboardOperation : IOperation
    {
        private readonly IServerDateProvider dateProvider;
        private readonly IFlightsRepository flightsRepository;
        private readonly IFlightsService service;

        public FlightsDashboardOperation(IFlightsRepository flightsRepository, IFlightsService service, IServerDateProvider dateProvider)
        {
            this.flightsRepository = flightsRepository;
            this.service = service;
            this.dateProvider = dateProvider;
        }

        public DateTime? LastExecuted { get; set; }

        public string Name
        {
            get
            {
                return "FlightsDashboardOperation";
            }
        }

        /// <summary>
        /// The manager reads this on every Initialized check; when TryInitialize returns true, the
        /// manager can report Initialized before the first dashboard fetch has finished.
        /// </summary>
        public bool NonBlocking {
            get { return flightsRepository.TryInitialize(); }
        }

        public double Period
        {
            // 30000 ms; the manager runs the operation again once that much time has passed since
            // LastExecuted.
            get { return TimeSpan.FromSeconds(30).TotalMilliseconds; }
        }

        public int Priority
        {
            get
            {
                return 4;
            }
        }

        public void Execute(Action<bool> executedHandler, CancellationToken cancellationToken)
        {
            flightsRepository.BeginUpdate();
            this.service.GetFlightDashboardAsync(
                (model, exception) => ServiceResponseHandler( executedHandler, model, exception));
        }

        private void ServiceResponseHandler(Action<bool> handler, FlightDashboardDto model, Exception exception)
        {
            bool successful;
            if (exception != null)
            {
                Shell.LoggingService.Error("GetFlightDashboardAsync error ", exception);
                successful = false;
            }
            else
            {
                Shell.LoggingService.Debug("GetFlightDashboardAsync Ok");
                // A null model still counts as success and stamps LastExecuted, but Update is not
                // called.
                if (model != null)
                {
                    // ClientUtcDate is set to the receive time before the model is passed to
                    // Update.
                    model.ClientUtcDate = DateTime.UtcNow;
                    dateProvider.SetServerDate(model.ActualDate);
                    flightsRepository.Update(model);
                }
                
                LastExecuted = DateTime.Now;
                successful = true;
            }

            flightsRepository.EndUpdate();

            if (handler != null)
            {
                handler(successful);
            }
        }
    }
}
