/*
 * Plain types with no JSON attributes. A FoodBooking gathers one dated time slot, with its status,
 * head counts, room names and ordered food lines; FoodItem is one of those lines.
 */
using System;
using System.Collections.Generic;
using TALDEVAN.Logic.Enums;

namespace TALDEVAN.Logic.Models
{
    public class FoodBooking
    {
        public DateTime Date { get; set; } // startdate
        /// <summary>
        /// Start and End are times of day kept apart from Date; combine them with Date to get full
        /// timestamps.
        /// </summary>
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }

        public string PostAs { get; set; }
        public BookingFunction Function { get; set; }

        public BookingStatus Status { get; set; }

        public int Exp { get; set; } // Expectation - PeopleExpected
        public int Gtd { get; set; } // GTD - PeopleGuaranteed

        /// <summary>
        /// Rooms and FoodItems are not initialised, so they are null until a caller assigns them.
        /// </summary>
        public List<string> Rooms { get; set; }

        public List<FoodItem> FoodItems { get; set; }
    }

    public class FoodItem
    {
        public int Quantity { get; set; }
        /// <summary>
        /// Cost is a decimal, while ServiceItem.Charge is a double, so mixing the two needs an
        /// explicit conversion.
        /// </summary>
        public decimal Cost { get; set; }
        public string Description { get; set; }
    }
}
