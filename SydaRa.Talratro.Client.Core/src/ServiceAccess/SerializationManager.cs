using System;
using System.Collections.Generic;
using System.IO;
using SydaRa.Talratro.Client.Core.Business.Azure;
using SydaRa.Talratro.Client.Core.Business.Model;
using SydaRa.Talratro.Client.Core.ServiceAccess.Interfaces;
using Newtonsoft.Json;

namespace SydaRa.Talratro.Client.Core.ServiceAccess
{
    /// <summary>
    /// Uses the ISerializer written for the requested type; any other type is read by
    /// Newtonsoft.Json, whose property matching ignores case, so camelCase JSON fills the DTOs.
    /// </summary>
    public class SerializationManager : ISerializationManager
    {
        private readonly Dictionary<Type, object> serializers = new Dictionary<Type, object>
            {
                { typeof(FlightDetailsDto), new FlightSerializer() },
                { typeof(FlightDashboardDto), new FlightsDashboardSerializer() },
                { typeof(BlobList), new AzureBlobListSerializer() }
            };

        public T Deserialize<T>(StreamReader jsonStream)
        {
            object serializer;
            if (this.serializers.TryGetValue(typeof(T), out serializer))
            {
                return ((ISerializer<T>)serializer).Deserialize(jsonStream);
            }

            using (var reader = new JsonTextReader(jsonStream) { CloseInput = false })
            {
                return JsonSerializer.CreateDefault().Deserialize<T>(reader);
            }
        }
    }
}
