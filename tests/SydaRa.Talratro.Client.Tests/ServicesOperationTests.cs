// The rule the services list rests on: HotelOperation stores the hotels even when one picture does not come down, and
// fails only without a listing, with the real repository and services against the backend stand-in (a copy of its data
// that the test changes).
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
        public void AMissingPicture_StoresAllHotels_WithTheOtherPictures_ButNoListingFailsTheRun()
        {
            // The hotel pictures are expected under this folder's hotels directory.
            var folder = Core.TempFolder();
            using (var stage = new Stage(copyData: true))
            {
                stage.StartBackend();
                var config = new Config(folder, stage.Url);
                var hotels = Core.Make<IHotelRepository>("HotelRepository", config);
                var files = new AzureFileDownloadService(new SerializationManager(), config);
                // Deleting the picture in the copied data means the backend has no picture for H2.
                File.Delete(Path.Combine(stage.Data, "storage", "promotion-services", "en-H2.jpg"));
                // The run still succeeds without the H2 picture.
                Assert.True(Run(new HotelOperation(hotels, new HotelService(new SerializationManager(), config), files, config)));
                var stored = hotels.GetHotels();
                Assert.Equal(new[] { "H1", "H2", "H3" }, Array.ConvertAll(stored, x => x.Code));
                // H2 keeps its place but gets no file name and no file, while H3 keeps its
                // downloaded picture.
                Assert.Null(stored[1].FileName);
                Assert.False(File.Exists(Path.Combine(folder, "hotels", "en-H2.jpg")));
                Assert.True(File.Exists(stored[2].FileName));
                Assert.EndsWith("en-H3.jpg", stored[2].FileName);
                // With neither hotels nor an error, there is no listing, and the run reports
                // failure.
                Assert.False(Run(new HotelOperation(hotels, new NoHotels(), files, config)));
            }

            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Waits for the operation's callback and returns its bool, passing null as the error.
        /// </summary>
        private static bool Run(IOperation operation)
        {
            return CoreJobTest.Call<bool>(done => operation.Execute(result => done(result, null), CancellationToken.None));
        }

        /// <summary>
        /// Answers at once with a null hotel list and a null error.
        /// </summary>
        private sealed class NoHotels : IHotelService
        {
            public void GetHotelsAsync(Action<HotelDto[], Exception> callback)
            {
                callback(null, null);
            }
        }
    }
}
