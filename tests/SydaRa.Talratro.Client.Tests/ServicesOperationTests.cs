// The rule the services list rests on: HotelOperation stores the hotels only when their pictures came down, with the
// real repository and services against the backend stand-in (a copy of its data that the test changes).
using System;
using System.IO;
using System.Threading;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.DataAccess.Interfaces;
using SydaRa.Talratro.Client.Core.OperationManagement;
using SydaRa.Talratro.Client.Core.OperationManagement.Interfaces;
using SydaRa.Talratro.Client.Core.ServiceAccess;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Xunit;

namespace SydaRa.Talratro.Client.Tests
{
    public class ServicesOperationTests
    {
        [Fact]
        public void AMissingPictureOrNoListing_FailsTheRun_AndStoresNoHotels()
        {
            var folder = Core.TempFolder();
            using (var stage = new Stage(copyData: true))
            {
                stage.StartBackend();
                var config = new Config(folder, stage.Url);
                var hotels = Core.Make<IHotelRepository>("HotelRepository", config);
                var files = new AzureFileDownloadService(new SerializationManager(), config);
                File.Delete(Path.Combine(stage.Data, "storage", "promotion-services", "en-H2.jpg"));
                Assert.False(Run(new HotelOperation(hotels, new HotelService(new SerializationManager(), config), files, config)));
                Assert.Empty(hotels.GetHotels());
                Assert.False(Run(new HotelOperation(hotels, new NoHotels(), files, config)));
            }

            Directory.Delete(folder, true);
        }

        private static bool Run(IOperation operation)
        {
            return CoreJobTest.Call<bool>(done => operation.Execute(result => done(result, null), CancellationToken.None));
        }

        private sealed class NoHotels : IHotelService
        {
            public void GetHotelsAsync(Action<HotelDto[], Exception> callback)
            {
                callback(null, null);
            }
        }
    }
}
