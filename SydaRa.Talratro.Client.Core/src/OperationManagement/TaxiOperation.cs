/*
 * Refreshes the stored taxi list from the taxi service and caches a picture for each taxi in the
 * "taxies" subfolder through GetImageFiles before saving. Execute opens a repository update and
 * passes ServiceResponseHandler as the service callback. That handler writes the list and stamps
 * LastExecuted only when both the service and the picture step succeed. It closes the update in
 * every branch and then reports the result.
 */
using System;
using System.Threading;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    public class TaxiOperation : ServicesBaseOperation
    {
        private readonly ITaxiService service;
        private readonly ITaxiRepository taxiRepository;

        public TaxiOperation(
            ITaxiRepository taxiRepository,
            ITaxiService service,
            IAzureFileDownloadService fileService,
            IConfiguration configuration)
            :base(fileService, configuration)
        {
            this.service = service;
            this.taxiRepository = taxiRepository;
        }

        public override DateTime? LastExecuted { get; set; }

        public override string Name => "TaxiOperation";

        /// <summary>
        /// Calls taxiRepository.TryInitialize on every read rather than caching the answer.
        /// </summary>
        public override bool NonBlocking => taxiRepository.TryInitialize();

        public override double Period => -1;

        public override int Priority => 3;

        public override void Execute(Action<bool> executedHandler, CancellationToken cancellationToken)
        {
            // Opened here and closed by EndUpdate in ServiceResponseHandler, which is reached
            // after a service error, a picture error and a success.
            taxiRepository.BeginUpdate();
            service.GetTaxiesAsync((model, exception) => ServiceResponseHandler(executedHandler, model, exception, cancellationToken));
        }

        /// <summary>
        /// Runs as the service callback yet awaits the picture download; the value passed to the
        /// handler is true only on the path that writes the repository.
        /// </summary>
        private async void ServiceResponseHandler(Action<bool> handler, TaxiDto[] model, Exception exception, CancellationToken cancellationToken)
        {
            bool result;
            if (exception != null)
            {
                Shell.LoggingService.Error("GetTaxiesAsync error ", exception);
                result = false;
            }
            else
            {
                bool getImagesResult;
                try
                {
                    getImagesResult = await GetImageFiles(model, cancellationToken, "taxies");
                }
                catch (Exception imagesException)
                {
                    // A null listing or an unusable picture folder fails the run instead of
                    // escaping this async void handler.
                    Shell.LoggingService.Error("GetTaxiesAsync images error ", imagesException);
                    getImagesResult = false;
                }

                if (getImagesResult)
                {
                    taxiRepository.Update(model);
                    LastExecuted = DateTime.Now;
                    result = true;
                }
                else
                {
                    result = false;
                    Shell.LoggingService.Debug("GetTaxiesAsync Ok");
                }
            }
            // The update is closed before the handler runs, so the caller sees a finished
            // repository; a null handler only skips the notification.
            taxiRepository.EndUpdate();
            if (handler != null)
            {
                handler(result);
            }
        }
    }
}
