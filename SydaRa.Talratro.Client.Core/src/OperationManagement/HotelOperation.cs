/*
 * Refreshes the stored hotel list from the hotel service and caches a picture for each hotel
 * before saving. Execute opens a repository update and passes ServiceResponseHandler to the
 * service as its callback. That handler fetches pictures into the "hotels" subfolder through the
 * inherited GetImageFiles and writes the list to the repository only when that step succeeds. It
 * then closes the update in every branch and reports the outcome to the caller's handler, while
 * LastExecuted changes only after a successful write.
 */
using System;
using System.Threading;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.Configuration.Interfaces;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;

namespace SydaRa.Talratro.Client.Core.OperationManagement
{
    public class HotelOperation : ServicesBaseOperation
    {
        private readonly IConfiguration configuration;
        private readonly IAzureFileDownloadService fileService;
        private readonly IHotelRepository repository;
        private readonly IHotelService service;

        public HotelOperation(
            IHotelRepository hotelRepository,
            IHotelService service,
            IAzureFileDownloadService fileService,
            IConfiguration configuration)
            :base (fileService, configuration)
        {
            this.service = service;
            repository = hotelRepository;
        }

        public override DateTime? LastExecuted { get; set; }

        public override string Name => "HotelOperation";

        /// <summary>
        /// Each read calls repository.TryInitialize again, so the value reflects the repository at
        /// the moment of the read rather than a cached answer.
        /// </summary>
        public override bool NonBlocking => repository.TryInitialize();

        public override double Period => -1;

        public override int Priority => 3;

        public override void Execute(Action<bool> executedHandler, CancellationToken cancellationToken)
        {
            // BeginUpdate pairs with the EndUpdate call at the end of ServiceResponseHandler,
            // which is reached after a service error, a picture error and a success alike.
            repository.BeginUpdate();
            service.GetHotelsAsync((model, exception) 
                => ServiceResponseHandler(executedHandler, model, exception, cancellationToken));
        }

        /// <summary>
        /// Runs as the service callback yet awaits the picture step; the caller's handler gets true
        /// only when the service returned no exception and GetImageFiles returned true.
        /// </summary>
        private async void ServiceResponseHandler(Action<bool> handler, HotelDto[] model, Exception exception, CancellationToken cancellationToken)
        {
            bool result;
            if (exception != null)
            {
                Shell.LoggingService.Error("GetHotelsAsync error ", exception);
                result = false;
            }
            else
            {
                bool getImagesResult;
                try
                {
                    getImagesResult = await GetImageFiles(model, cancellationToken, "hotels");
                }
                catch (Exception imagesException)
                {
                    // A null listing or an unusable picture folder fails the run instead of
                    // escaping this async void handler.
                    Shell.LoggingService.Error("GetHotelsAsync images error ", imagesException);
                    getImagesResult = false;
                }

                if (getImagesResult)
                {
                    repository.Update(model);
                    LastExecuted = DateTime.Now;
                    result = true;
                    Shell.LoggingService.Debug("GetHotelsAsync Ok");
                }
                else
                {
                    result = false;
                }
            }
            // EndUpdate comes before the handler, so the caller learns the result only after the
            // repository update is closed; a null handler just skips the notification.
            repository.EndUpdate();
            if (handler != null)
            {
                Shell.LoggingService.Debug("GetHotelsAsync Calling handler");
                handler(result);
                Shell.LoggingService.Debug("GetHotelsAsync Calling handler called");
            }
        }
    }
}
