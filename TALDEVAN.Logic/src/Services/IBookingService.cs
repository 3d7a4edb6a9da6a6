/*
 * Contract for reading bookings and functions. Each method has a same-purpose URL builder in
 * ApiHelper. CountBookings returns a booking count for each date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALDEVAN.Logic.Models;

namespace TALDEVAN.Logic.Services
{
    public interface IBookingService
    {
        Task<Booking> GetBooking(int id);

        Task<Function> GetFunction(int bookingId, int functionId);
        Task<List<BookingListItem>> GetDayBookings(DateTime date);
        Task<List<FunctionListItem>> GetDayFunctions(DateTime date);
        Task<List<FunctionListItem>> GetRangeFunctions(DateTime start, DateTime end);
        Task<Dictionary<DateTime, int>> CountBookings(DateTime start, DateTime end);
    }
}
