/*
 * A read-only client for bookings, functions and per-day booking counts. Every method builds its
 * address with ApiHelper, switches to the reserve address once a timeout has been seen, and
 * fetches the text with a new HttpClient. It then replaces "0000-00-00" dates and deserializes
 * with a yyyy-MM-dd date format. The only state shared between calls is _useReserveUrl: the first
 * timeout in any method sets it, and no code path clears it. Every failure is returned as null, so
 * callers must check for null.
 */
using TALDEVAN.Logic.Helpers;
using TALDEVAN.Logic.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TALDEVAN.Logic.Services
{
    public class BookingService : IBookingService
    {
        /// <summary>
        /// These settings are applied to every deserialization in this class.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;
        private readonly string _dateFix;

        private bool _useReserveUrl;

        public BookingService()
        {
            // DateTime.MinValue formatted this way gives "0001-01-01", which replaces each zero
            // date.
            _dateFix = DateTime.MinValue.ToString("yyyy-MM-dd");
            _jsonSettings = new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-dd"
            };
        }

        public async Task<Booking> GetBooking(int id)
        {
            try
            {
                // A request that exceeds 20 seconds ends with TaskCanceledException, which the
                // first catch handles.
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var url = ApiHelper.BookingUrl(id);

                    // The check runs before each request, so after an earlier timeout on this
                    // instance the request goes to the reserve address.
                    if (_useReserveUrl)
                    {
                        url = ApiHelper.MakeReserveUrl(url);
                    }

                    var responseString = await httpClient.GetStringAsync(url);

                    // RepairDates has to run first so that zero dates turn into a value the
                    // DateTime properties can hold.
                    return JsonConvert.DeserializeObject<Booking>(RepairDates(responseString), _jsonSettings);
                }
            }
            catch (TaskCanceledException)
            {
                // A timeout switches every later call on this instance to the reserve address;
                // this call itself returns null and does not retry.
                _useReserveUrl = true;

                return null;
            }
            catch (Exception)
            {
                // Any other failure, such as an error status raised by GetStringAsync or JSON that
                // cannot be read, gives null without changing the address.
                return null;
            }
        }

        public async Task<Function> GetFunction(int bookingId, int functionId)
        {
            try
            {
                // This method allows 60 seconds, while the others allow 20.
                using (var httpClient = new HttpClient {Timeout = TimeSpan.FromSeconds(60)})
                {
                    var url = ApiHelper.FunctionUrl(bookingId, functionId);

                    if (_useReserveUrl)
                    {
                        url = ApiHelper.MakeReserveUrl(url);
                    }

                    var responseString = await httpClient.GetStringAsync(url);

                    return JsonConvert.DeserializeObject<Function>(RepairDates(responseString), _jsonSettings);
                }
            }
            catch (TaskCanceledException)
            {
                _useReserveUrl = true;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<List<BookingListItem>> GetDayBookings(DateTime date)
        {
            try
            {
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var url = ApiHelper.DayBookingsUrl(date);

                    if (_useReserveUrl)
                    {
                        url = ApiHelper.MakeReserveUrl(url);
                    }

                    var responseString = await httpClient.GetStringAsync(url);

                    return JsonConvert.DeserializeObject<List<BookingListItem>>(RepairDates(responseString), _jsonSettings);
                }
            }
            catch (TaskCanceledException)
            {
                _useReserveUrl = true;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<List<FunctionListItem>> GetDayFunctions(DateTime date)
        {
            try
            {
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var url = ApiHelper.DayFunctionsUrl(date);

                    if (_useReserveUrl)
                    {
                        url = ApiHelper.MakeReserveUrl(url);
                    }

                    var responseString = await httpClient.GetStringAsync(url);

                    return JsonConvert.DeserializeObject<List<FunctionListItem>>(RepairDates(responseString), _jsonSettings);
                }
            }
            catch (TaskCanceledException)
            {
                _useReserveUrl = true;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<List<FunctionListItem>> GetRangeFunctions(DateTime start, DateTime end)
        {
            try
            {
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var url = ApiHelper.RangeFunctionsUrl(start, end);

                    if (_useReserveUrl)
                    {
                        url = ApiHelper.MakeReserveUrl(url);
                    }

                    var responseString = await httpClient.GetStringAsync(url);

                    return JsonConvert.DeserializeObject<List<FunctionListItem>>(RepairDates(responseString), _jsonSettings);
                }
            }
            catch (TaskCanceledException)
            {
                _useReserveUrl = true;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The keys of the JSON object are converted to DateTime keys, and the values are read as
        /// counts.
        /// </summary>
        public async Task<Dictionary<DateTime, int>> CountBookings(DateTime start, DateTime end)
        {
            try
            {
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var url = ApiHelper.CountBookingsUrl(start, end);

                    if (_useReserveUrl)
                    {
                        url = ApiHelper.MakeReserveUrl(url);
                    }

                    var responseString = await httpClient.GetStringAsync(url);

                    return JsonConvert.DeserializeObject<Dictionary<DateTime, int>>(RepairDates(responseString), _jsonSettings);
                }
            }
            catch (TaskCanceledException)
            {
                _useReserveUrl = true;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// This is a plain text replace over the whole response, so it also changes the text inside
        /// other strings, as in "0000-00-00 12:00:00" becoming "0001-01-01 12:00:00".
        /// </summary>
        private string RepairDates(string json)
        {
            return json.Replace("0000-00-00", _dateFix);
        }
    }
}
