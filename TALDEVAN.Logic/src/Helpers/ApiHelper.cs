using System;

namespace TALDEVAN.Logic.Helpers
{
    public static class ApiHelper
    {
        #region Fields

        /// <summary>
        /// BaseUrl ends in a slash, which SignInUrl relies on. BackendUrl does not, which
        /// BookingsUrl relies on.
        /// </summary>
        public static string BaseUrl { get; set; } = Setting("http://backend.example/mobile_api/");

        public static string AzureBackendUrl { get; set; } = Setting("https://reserve.example/api");

        public static string BackendUrl { get; set; } = Setting("http://203.0.113.10:83/api");

        public static string CustomersUrl { get; set; } = Setting("http://bookings.example/api/");

        /// <summary>The BOOKINGS_SERVER setting (scheme://host:port), where set, stands in for each address's host.</summary>
        static string Setting(string url) =>
            Environment.GetEnvironmentVariable("BOOKINGS_SERVER") is string server && server != "" ? server.TrimEnd('/') + new Uri(url).AbsolutePath : url;

        public static string MakeReserveUrl(string url)
        {
            // This replaces every occurrence of the current BackendUrl. BookingUrl(5) therefore
            // becomes AzureBackendUrl + "/bookings?id=5". A string without BackendUrl comes back
            // unchanged.
            return url.Replace(BackendUrl, AzureBackendUrl);
        }

        #endregion

        #region Authentication

        public static string SignInUrl(string company, string login, string password)
        {
            // Uri.EscapeDataString throws ArgumentNullException on null, so company and login must
            // be non-null.
            company = Uri.EscapeDataString(company);
            login = Uri.EscapeDataString(login);
            // A null password turns into an empty "pass=" parameter in the interpolated string.
            password = password != null ? Uri.EscapeDataString(password) : null;

            return $"{BaseUrl}api_signIn.php?cname={company}&uname={login}&pass={password}";
        }

        #endregion

        #region Bookings

        public static string BookingsUrl => $"{BackendUrl}/bookings";

        public static string BookingUrl(int id)
        {
            return $"{BookingsUrl}?id={id}";
        }

        public static string FunctionUrl(int bookingId, int functionId)
        {
            return $"{BookingsUrl}/{bookingId}/function/{functionId}";
        }

        public static string DayBookingsUrl(DateTime date)
        {
            return $"{BookingsUrl}/list/bookings?day={date:yyyy-MM-dd}";
        }

        public static string DayFunctionsUrl(DateTime date)
        {
            return $"{BookingsUrl}/list/functions?day={date:yyyy-MM-dd}";
        }

        public static string RangeFunctionsUrl(DateTime start, DateTime end)
        {
            return $"{BookingsUrl}/list/functions/daterange?start={start:yyyy-MM-dd}&end={end:yyyy-MM-dd}";
        }

        public static string CountBookingsUrl(DateTime start, DateTime end)
        {
            return $"{BookingsUrl}/count/daterange?start={start:yyyy-MM-dd}&end={end:yyyy-MM-dd}";
        }
        #endregion
    }
}
