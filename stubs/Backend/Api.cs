// Stand-in for the Talratro backend and blob storage, REST API part: flights board, hotels, taxis and push registrations,
// computed from the data folder (flights.json, api/{language}/*.json); registrations live in memory
// and, when a state file is given, in that file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratro.Backend
{
    internal class Api
    {
        private const string DefaultLanguage = "en";

        private readonly string dataDir;
        private readonly string stateFile;
        private readonly object sync = new object();
        private readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>();

        public Api(string dataDir, string stateFile)
        {
            this.dataDir = dataDir;
            this.stateFile = stateFile;
            if (stateFile != null && File.Exists(stateFile))
            {
                registrations = JsonConvert.DeserializeObject<Dictionary<string, Registration>>(File.ReadAllText(stateFile));
            }
        }

        private class Registration
        {
            public string ChannelAddress;
            public List<string> Subscriptions = new List<string>();
        }

        public void Handle(HttpListenerContext context, string[] path)
        {
            var method = context.Request.HttpMethod;
            var language = context.Request.QueryString["language"];
            var resource = path.Length > 0 ? path[0] : string.Empty;
            var now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));

            if (resource == "registration")
            {
                HandleRegistration(context, method, path, language, now);
                return;
            }

            if ((resource == "flight" && path.Length <= 2) || ((resource == "hotel" || resource == "taxi") && path.Length == 1))
            {
                if (method != "GET")
                {
                    throw new HttpError(405, "MethodNotAllowed", method + " is not allowed on " + resource);
                }

                if (resource != "flight")
                {
                    Http.Json(context, Services(language, resource));
                }
                else if (path.Length == 1)
                {
                    Http.Json(context, new JObject { ["actualDate"] = Date(now), ["flights"] = Board(language, now) });
                }
                else
                {
                    Http.Json(context, FindFlight(language, now, path[1]));
                }

                return;
            }

            throw new HttpError(404, "NotFound", "No such resource: " + string.Join("/", path));
        }

        private static JToken Date(DateTime? date)
        {
            return date?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        private string LanguageDir(string language)
        {
            var dir = Path.Combine(dataDir, "api", language ?? DefaultLanguage);
            return language != null && Regex.IsMatch(language, "^[A-Za-z]{2,3}(-[A-Za-z0-9]{2,4})?$") && Directory.Exists(dir)
                ? dir
                : Path.Combine(dataDir, "api", DefaultLanguage);
        }

        private JToken ReadLanguageFile(string language, string name)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(LanguageDir(language), name)));
        }

        /// <summary>
        /// Each flight in flights.json holds a day offset (-1, 0, 1) and a local time; the date, the
        /// status and the registration/boarding times are worked out against now.
        /// </summary>
        private JArray Board(string language, DateTime now)
        {
            var texts = ReadLanguageFile(language, "texts.json");
            Func<JToken, string> airport = code => (string)texts["airports"][(string)code] ?? (string)code;
            var result = new List<Tuple<DateTime, JObject>>();

            foreach (var template in JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "flights.json"))))
            {
                var scheduled = now.Date.AddDays((int)template["day"]) + TimeSpan.Parse((string)template["time"], CultureInfo.InvariantCulture);
                var delay = (int?)template["delay"] ?? 0;
                var estimated = delay != 0 ? scheduled.AddMinutes(delay) : (DateTime?)null;
                var time = estimated ?? scheduled;
                var canceled = (bool?)template["canceled"] ?? false;
                var departure = (string)template["direction"] == "Departure";
                DateTime? actual = null;

                string status;
                if (canceled)
                {
                    status = "Canceled";
                }
                else if (now >= time)
                {
                    status = departure ? "Departed" : "Arrived";
                    actual = time;
                }
                else if (departure && now >= time.AddMinutes(-40))
                {
                    status = "Boarding";
                }
                else if (departure && now >= time.AddHours(-2))
                {
                    status = "RegistrationOpen";
                }
                else
                {
                    status = delay > 0 ? "Delayed" : "OnTime";
                }

                var flight = new JObject
                {
                    ["id"] = (string)template["key"] + "-" + scheduled.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    ["flightNo"] = template["flightNo"],
                    ["airline"] = template["airline"],
                    ["direction"] = template["direction"],
                    ["category"] = template["category"] ?? "Regular",
                    ["canceled"] = canceled,
                    ["terminal"] = template["terminal"],
                    ["departureAirport"] = airport(template["from"]),
                    ["arrivalAirport"] = airport(template["to"]),
                    ["connectionAirports"] = new JArray((template["via"] ?? new JArray()).Select(airport)),
                    ["craftType"] = template["craft"],
                    ["scheduledDate"] = Date(scheduled),
                    ["estimatedDate"] = Date(estimated),
                    ["actualDate"] = Date(actual),
                    ["status"] = new JObject
                    {
                        ["text"] = string.Format(CultureInfo.InvariantCulture, (string)texts["statuses"][status] ?? status, time),
                        ["value"] = status
                    }
                };

                if (departure)
                {
                    var desks = (template["desks"] ?? new JArray()).Select(x => (string)x).Concat(Enumerable.Repeat<string>(null, 4)).ToArray();
                    flight["gate"] = template["gate"];
                    flight["registrationDeskRangeFrom"] = desks[0];
                    flight["registrationDeskRangeTo"] = desks[1];
                    flight["registrationDeskSeparate1"] = desks[2];
                    flight["registrationDeskSeparate2"] = desks[3];
                    flight["registrationStartDate"] = Date(canceled ? null : (DateTime?)time.AddHours(-2));
                    flight["registrationEndDate"] = Date(canceled ? null : (DateTime?)time.AddMinutes(-40));
                    flight["boardingStartDate"] = Date(canceled ? null : (DateTime?)time.AddMinutes(-40));
                    flight["boardingEndDate"] = Date(canceled ? null : (DateTime?)time.AddMinutes(-15));
                }

                result.Add(Tuple.Create(scheduled, flight));
            }

            return new JArray(result.OrderBy(x => x.Item1).ThenBy(x => (string)x.Item2["flightNo"]).Select(x => x.Item2));
        }

        private JToken FindFlight(string language, DateTime now, string id)
        {
            var flight = Board(language, now).FirstOrDefault(x => (string)x["id"] == id);
            if (flight == null)
            {
                throw new HttpError(404, "FlightNotFound", "No flight " + id + " on the board");
            }

            return flight;
        }

        /// <summary>
        /// api/{language}/hotel.json or taxi.json hold text lines and phones; the description is the
        /// text followed by one phone per line, and phone is the first of them.
        /// </summary>
        private JArray Services(string language, string kind)
        {
            return new JArray(ReadLanguageFile(language, kind + ".json").Select(x =>
            {
                var phones = (x["phones"] ?? new JArray()).Select(p => (string)p).ToArray();
                var lines = (x["text"] ?? new JArray()).Select(t => (string)t).Concat(phones);
                return new JObject
                {
                    ["code"] = x["code"],
                    ["name"] = x["name"],
                    ["description"] = string.Join("\n", lines),
                    ["phone"] = phones.FirstOrDefault()
                };
            }));
        }

        private void HandleRegistration(HttpListenerContext context, string method, string[] path, string language, DateTime now)
        {
            lock (sync)
            {
                if (path.Length == 1 && method == "POST")
                {
                    // The same channel address always gets the same identity.
                    var address = ChannelAddress(context);
                    var identity = registrations.FirstOrDefault(x => x.Value.ChannelAddress == address).Key;
                    if (identity == null)
                    {
                        identity = Guid.NewGuid().ToString("N");
                        registrations[identity] = new Registration { ChannelAddress = address };
                        Save();
                    }

                    Http.Json(context, new JObject { ["identity"] = identity });
                    return;
                }

                Registration registration;
                if (path.Length < 2 || !registrations.TryGetValue(path[1], out registration))
                {
                    throw new HttpError(404, "RegistrationNotFound", "Unknown registration");
                }

                if (path.Length == 2 && method == "PUT")
                {
                    registration.ChannelAddress = ChannelAddress(context);
                    Save();
                    Http.Json(context, new JObject { ["identity"] = path[1] });
                    return;
                }

                if (path.Length == 3 && path[2] == "subscription" && method == "GET")
                {
                    Http.Json(context, new JArray(registration.Subscriptions));
                    return;
                }

                if (path.Length == 4 && path[2] == "subscription" && (method == "POST" || method == "DELETE"))
                {
                    var flightId = path[3];
                    if (method == "DELETE")
                    {
                        registration.Subscriptions.Remove(flightId);
                    }
                    else if (!registration.Subscriptions.Contains(flightId))
                    {
                        FindFlight(language, now, flightId);
                        registration.Subscriptions.Add(flightId);
                    }

                    Save();
                    Http.Json(context, flightId);
                    return;
                }
            }

            throw new HttpError(404, "NotFound", method + " " + string.Join("/", path) + " is not supported");
        }

        private static string ChannelAddress(HttpListenerContext context)
        {
            string address = null;
            try
            {
                address = (string)JObject.Parse(Http.Body(context.Request))["channelAddress"];
            }
            catch (JsonException)
            {
            }

            if (string.IsNullOrEmpty(address))
            {
                throw new HttpError(400, "ChannelAddressRequired", "Body must be {\"channelAddress\": \"...\"}");
            }

            return address;
        }

        private void Save()
        {
            if (stateFile != null)
            {
                File.WriteAllText(stateFile + ".tmp", JsonConvert.SerializeObject(registrations, Formatting.Indented));
                if (File.Exists(stateFile))
                {
                    File.Delete(stateFile);
                }

                File.Move(stateFile + ".tmp", stateFile);
            }
        }
    }
}
