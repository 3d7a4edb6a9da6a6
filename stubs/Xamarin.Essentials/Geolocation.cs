// Stand-in for Xamarin.Essentials.Geolocation: the device's position is $DEVICE_LOCATION
// ("latitude,longitude"); without it the device has no fix.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Medium = 3
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; }

        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public static class Geolocation
    {
        static Location _last;

        /// <summary>
        /// The request's accuracy and timeout are ignored, and the answer comes at once.
        /// Xamarin.Essentials instead waits for a fix up to the timeout.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var parts = Environment.GetEnvironmentVariable("DEVICE_LOCATION")?.Split(',');
            if (parts?.Length == 2)
                _last = new Location
                {
                    Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                    Accuracy = 10,
                    Timestamp = DateTimeOffset.Now
                };
            return Task.FromResult(parts?.Length == 2 ? _last : null);
        }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(_last);
    }
}
