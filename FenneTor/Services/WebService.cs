/*
 * Builds each request URL from a Constants template, passing text arguments through Escape, and
 * sends it on one shared HttpClient. CreateRequest attaches the current bearer token and the
 * subscription key. Send turns the reply into body text or null, and Get<T> turns that text into
 * an object or null. Calls needing a signed-in user must come after sign-in, because the token is
 * read as each request is built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FenneTor.Model;
using FenneTor.Model.Forecast;
using FenneTor.Model.Weather;
using FenneTor.Models;
using Newtonsoft.Json;

namespace FenneTor
{
    /// <summary>
    /// REST client for the app's API. Every call answers null, false, 0 or Success=false when the
    /// request or the reply fails; none of them throws.
    /// </summary>
    public class WebService
    {
        /// <summary>
        /// Shared by every instance; per-call headers go on each HttpRequestMessage, not on
        /// DefaultRequestHeaders, so the shared client never carries one user's token.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public async Task<OperationResult> GetDevicesList(string query, string filter, string tenant, int pageSize, int pageStartIndex)
        {
            // The caller escapes the tenant itself; pageStartIndex is the offset of the first device.
            bool subscribedChillers = App.AuthenticationProvider.AuthUser?.Identity.SubscribedChillers ?? true;
            // Appended parameters start with "&", so GET_DEVICES must already hold a query.
            // Example: query "a b", filter null, tenant "t1", pageSize 20, pageStartIndex 40 and
            // no AuthUser fill the template with "a%20b", "" and "t1", then add
            // "&pageSize=20&pageIndex=40&subscribedChillers=true".
            string url = string.Format(Constants.GET_DEVICES, Uri.EscapeDataString(query ?? ""), Uri.EscapeDataString(filter ?? ""), tenant)
                         + "&pageSize=" + pageSize + "&pageIndex=" + pageStartIndex
                         + "&subscribedChillers=" + (subscribedChillers ? "true" : "false");
            var results = await Get<SearchResults>(url);
            // Success mirrors whether a SearchResults was parsed; Data is that object or null.
            return new OperationResult { Success = results != null, Data = results };
        }

        public async Task<List<SubSystemStatusModel>> GetSubSystemStatus(int deviceId)
        {
            return await Get<List<SubSystemStatusModel>>(string.Format(Constants.REST_URL_SUBSYSTEM_STATUS_METRICS, deviceId));
        }

        /// <summary>
        /// Data is the reply's JSON text (a PasswordModel); the caller parses it.
        /// </summary>
        public async Task<OperationResult> GetAccessCode(int deviceId, string accessType)
        {
            // The body is handed on unparsed; an empty 2xx body still counts as success.
            return TextResult(await Send(HttpMethod.Get, string.Format(Constants.REST_URL_USER_ACCESS_CODE, deviceId, accessType)));
        }

        public async Task<OperationResult> GetServicePassword(int deviceId, string accessType)
        {
            return TextResult(await Send(HttpMethod.Get, string.Format(Constants.REST_URL_USER_SERVICE_PASSWORD, deviceId, accessType)));
        }

        public async Task<DeviceRegistration> GetDeviceRegistrationForDevice(int deviceId)
        {
            return await Get<DeviceRegistration>(string.Format(Constants.REST_URL_DEVICE_REGISTRATION, deviceId));
        }

        public async Task<PasswordModel> GeneratePassword(string code)
        {
            // The code is escaped, so characters such as "/", "+" or "&" stay inside its URL
            // parameter.
            return await Get<PasswordModel>(string.Format(Constants.REST_URL_PASSWORD_GENERATE, Uri.EscapeDataString(code)));
        }

        public async Task<UserState> CheckUserActive(string email, string userToken)
        {
            // A failed request answers a state with no status, which the login page reads as a failed check.
            return await Get<UserState>(string.Format(Constants.REST_URL_USER_CHECK, email, userToken)) ?? new UserState();
        }

        public async Task<bool> UpdateUserPreference(string login, string name, string email, string language, string units, string mobile)
        {
            // Every argument goes through Escape; a null becomes an empty value and "a&b" becomes
            // "a%26b".
            string url = string.Format(Constants.REST_URL_NOTIFICATION_UPDATE_USER_PREFERENCE, Escape(login), Escape(name), Escape(email),
                                       Escape(language), Escape(units), Escape(mobile));
            // Only the status matters: any 2xx reply gives true, whatever its body.
            return await Send(HttpMethod.Post, url) != null;
        }

        public async Task<NotificationSubscription> GetUserNotificationSubscription(string email, string serialNumber)
        {
            return await Get<NotificationSubscription>(string.Format(Constants.REST_URL_GET_NOTIFICATION_SUBSCRIPTION, Escape(email), Escape(serialNumber)));
        }

        public async Task<bool> SaveUserNotificationSubscription(NotificationSubscription subscription)
        {
            // The subscription travels as a JSON body with content type application/json, set up
            // by CreateRequest.
            return await Send(HttpMethod.Post, Constants.REST_URL_SAVE_NOTIFICATION_SUBSCRIPTION, JsonConvert.SerializeObject(subscription)) != null;
        }

        /// <summary>
        /// "" when the registration is accepted, the server's message when it is refused, null when
        /// there is no usable reply.
        /// </summary>
        public async Task<string> RegisterUser(UserRegistrationModel model)
        {
            try
            {
                // Sent directly, because Send discards the body of a refused reply and here that
                // body is the message.
                using (var response = await client.SendAsync(CreateRequest(HttpMethod.Post, Constants.REST_URL_USER_REGISTRATION, JsonConvert.SerializeObject(model))))
                {
                    // Read before the status check so a refusal's text is kept: a 400 with a
                    // message returns it, a 500 with an empty or whitespace body returns null.
                    string message = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        return string.Empty;
                    }
                    return string.IsNullOrWhiteSpace(message) ? null : message;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<OperationResult> GetEntityList()
        {
            var entities = await Get<List<UserEntity>>(Constants.REST_URL_GET_ENTITIES);
            return new OperationResult { Success = entities != null, Data = entities };
        }

        public async Task<List<HistoricalDetailsModel>> GetPerformanceHistoryByType(int deviceId, string[] metricShortNames, string resolution)
        {
            // Names are escaped one by one and joined with bare commas, which act as separators:
            // "Temp A" and "kW" give "metrics=Temp%20A,kW"; an empty array gives "metrics=".
            string metrics = "metrics=" + string.Join(",", metricShortNames.Select(Escape));
            return await Get<List<HistoricalDetailsModel>>(string.Format(Constants.REST_URL_PERFORMANCE_HISTORY_BY_DEVICE, deviceId, resolution, metrics));
        }

        /// <summary>
        /// Returns the server's id for this user and phone, 0 on failure.
        /// </summary>
        public async Task<int> RegisterDevice(string userName, string deviceId, string deviceToken, string deviceType, string osVersion)
        {
            string url = string.Format(Constants.REST_URL_NOTIFICATION_REGISTRATION, Escape(userName), Escape(deviceId), Escape(deviceToken),
                                       Escape(deviceType), Escape(osVersion));
            string json = await Send(HttpMethod.Post, url);
            int userId = 0;
            // A body of 42 gives 42; a null body, empty text, a quoted number or 4.2 leaves 0.
            int.TryParse(json, out userId);
            return userId;
        }

        public async Task<AuthUser> GetUserInfo(string email, string osType)
        {
            // The platform value is appended as one more query parameter after the template's own
            // query.
            return await Get<AuthUser>(string.Format(Constants.GET_USER_INFO, Escape(email)) + "&platform=" + osType);
        }

        public async Task<DeviceDetailsModel> GetDeviceDetails(int deviceId)
        {
            return await Get<DeviceDetailsModel>(string.Format(Constants.REST_URL_DEVICE_DETAILS, deviceId));
        }

        /// <summary>
        /// All alarm types of the last 7 days.
        /// </summary>
        public async Task<List<AlarmModel>> GetDeviceAlarms(int deviceId)
        {
            // 7 fills the template's second placeholder, the day count.
            return await Get<List<AlarmModel>>(string.Format(Constants.REST_URL_ALL_ALARMS, deviceId, 7));
        }

        public async Task<WeatherModel> GetCurrentWeather(GeoLocation location)
        {
            return await Get<WeatherModel>(string.Format(Constants.REST_URL_CURRENT_WEATHER, LatLon(location)));
        }

        /// <summary>
        /// Daily forecasts, today first.
        /// </summary>
        public async Task<List<WeatherForecastModel>> GetWeatherForecast(GeoLocation location)
        {
            return await Get<List<WeatherForecastModel>>(string.Format(Constants.REST_URL_FORECAST_WEATHER, LatLon(location)));
        }

        public async Task<List<AlarmsHistory>> GetAlarmsHistory(string serialNumber, string language)
        {
            // The language code is the one AppManager passes, "zh" or "en".
            return await Get<List<AlarmsHistory>>(string.Format(Constants.REST_URL_ALARM_HISTORY, Escape(serialNumber), language));
        }

        private static string Escape(string value)
        {
            // Null gives "" so every placeholder gets text; "a&b" gives "a%26b" and a space gives
            // "%20".
            return Uri.EscapeDataString(value ?? "");
        }

        private static string LatLon(GeoLocation location)
        {
            // Invariant culture keeps "." as the decimal mark: 41.5 and -87.25 give "41.5,-87.25"
            // even where the phone culture would write "41,5", which the separating comma would
            // make ambiguous.
            return location.Latitude.ToString(CultureInfo.InvariantCulture) + "," + location.Longitude.ToString(CultureInfo.InvariantCulture);
        }

        private static OperationResult TextResult(string json)
        {
            return new OperationResult { Success = json != null, Data = json };
        }

        private async Task<T> Get<T>(string url) where T : class
        {
            string json = await Send(HttpMethod.Get, url);
            try
            {
                // A null body, malformed JSON, JSON of another shape or the literal null all give
                // null.
                return json == null ? null : JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The reply body, or null when the request fails or the status is not a success.
        /// </summary>
        private async Task<string> Send(HttpMethod method, string url, string body = null)
        {
            try
            {
                using (var response = await client.SendAsync(CreateRequest(method, url, body)))
                {
                    // Any non-2xx status gives null, so callers cannot tell a refusal from a
                    // network failure.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                // Network errors, timeouts and malformed URLs end here as null.
                return null;
            }
        }

        private HttpRequestMessage CreateRequest(HttpMethod method, string url, string body)
        {
            var request = new HttpRequestMessage(method, url);
            // Read per request, so a sign-in or logout takes effect on the next call; with no
            // token the header is left out.
            string token = App.AuthenticationProvider.AccessToken;
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            // The subscription key goes on every request, signed in or not.
            request.Headers.Add("Ocp-Apim-Subscription-Key", Constants.ApiKey_SMARTMOBILE);
            if (body != null)
            {
                // Only requests given a body get content; GETs go out without one.
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            return request;
        }
    }
}
