/*
 * Checks the booking list model and the enum helper without a server. JSON with the server's field
 * names is read into a list item, whose status text and day count are then derived, and booking
 * statuses are parsed, listed and tested as flags.
 */
using System;
using Newtonsoft.Json;
using TALDEVAN.Logic.Enums;
using TALDEVAN.Logic.Helpers;
using TALDEVAN.Logic.Models;
using Xunit;

namespace TALDEVAN.Tests.Bookings
{
    public class BookingModelTests
    {
        [Fact]
        public void ListItemReadsTheServerKeysAndHumanizesItsStatus()
        {
            // Status 4 comes out as "Lost business", and a start on the 5th with an end on the 7th
            // gives a DaysAmount of 2.
            var item = JsonConvert.DeserializeObject<BookingListItem>(
                "{\"EvtID\":7,\"EvtName\":\"Gala\",\"EvtStart\":\"2024-05-05\",\"EvtEnd\":\"2024-05-07\",\"EvtStatus\":4}");

            Assert.Equal(7, item.BookingId);
            Assert.Equal("Lost business", item.StatusString);
            Assert.Equal(2, item.DaysAmount);
        }

        [Fact]
        public void ASameDayBookingCountsOneDay()
        {
            var day = new DateTime(2024, 5, 5);
            // A booking whose start equals its end still counts as one day, not zero.
            Assert.Equal(1, new BookingListItem { StartDate = day, EndDate = day }.DaysAmount);
        }

        [Fact]
        public void EnumHelperParsesNamesAndFallsBackToDefault()
        {
            Assert.Equal(BookingStatus.Tentative, EnumHelper.Parse<BookingStatus>("Tentative"));
            Assert.Equal(BookingStatus.Inquiry, EnumHelper.Parse<BookingStatus>(3));
            // An unknown name and null both give the enum's default instead of throwing.
            Assert.Equal(default(BookingStatus), EnumHelper.Parse<BookingStatus>("Nope"));
            Assert.Equal(default(BookingStatus), EnumHelper.Parse<BookingStatus>(null));
        }

        [Fact]
        public void EnumHelperListsValuesAndTestsFlags()
        {
            Assert.Equal(new[] { BookingStatus.Confirmed, BookingStatus.Tentative, BookingStatus.Inquiry,
                BookingStatus.LostBusiness, BookingStatus.ShoppingCart }, EnumHelper.GetValues<BookingStatus>());
            Assert.True(EnumHelper.ContainsFlag(BookingStatus.ShoppingCart, BookingStatus.Confirmed)); // 5 & 1
            Assert.False(EnumHelper.ContainsFlag(BookingStatus.Tentative, BookingStatus.Confirmed));   // 2 & 1
            // Plain ints, which are not enum values, are refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => EnumHelper.ContainsFlag(1, 1));
        }
    }
}
