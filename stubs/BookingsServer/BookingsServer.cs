// Stand-in for the bookings back office's server (not reachable here): the calls the app makes,
// answered from one data file whose dates are given as days from today (the server's start day).
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace BookingsServer
{
    public static class BookingsServer
    {
        static readonly string[] DateKeys = { "EvtStart", "EvtEnd", "ConfDate", "startdate", "functinitdate", "functconfdate" };

        /// <summary>Starts serving at the url ("http://127.0.0.1:0" picks a free port); app.Urls tells where.</summary>
        public static WebApplication Start(string url, string dataFile = null)
        {
            var data = JObject.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "bookings.json")));
            foreach (var date in data.Descendants().OfType<JProperty>().Where(p => DateKeys.Contains(p.Name) && p.Value.Type == JTokenType.Integer).ToList())
            {
                date.Value = Day(DateTime.Today.AddDays((int)date.Value));
            }
            var bookings = data["bookings"].Children<JObject>().ToList();
            foreach (var booking in bookings)
            {
                foreach (var function in booking["functions"])
                {
                    function["evtid"] = booking["EvtID"];
                }
            }
            var functions = bookings.SelectMany(b => b["functions"].Children<JObject>()).ToList();
            var contacts = data["customers"].SelectMany(c => c["Contacts"]).ToList();

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            app.MapGet("/mobile_api/api_signIn.php", (HttpRequest r) =>
            {
                var user = data["users"].FirstOrDefault(u => string.Equals((string)u["company"], r.Query["cname"], StringComparison.OrdinalIgnoreCase)
                    && (string)u["login"] == r.Query["uname"] && (string)u["password"] == r.Query["pass"]);
                return Json(user == null
                    ? new JObject { ["status"] = "401", ["message"] = "Wrong company, user or password.", ["data"] = null }
                    : new JObject { ["status"] = "200", ["message"] = "Signed in.", ["data"] = user["data"] });
            });
            app.MapGet("/api/bookings", (int id) => Found(bookings.FirstOrDefault(b => (int)b["EvtID"] == id), b => Booking(data, b, true)));
            app.MapGet("/api/bookings/{bookingId}/function/{functionId}", (int bookingId, int functionId) =>
                Found(functions.FirstOrDefault(f => (int)f["evtid"] == bookingId && (int)f["functid"] == functionId), f =>
                {
                    var booking = bookings.First(b => (int)b["EvtID"] == bookingId);
                    var function = (JObject)f.DeepClone();
                    function["SalesPerson"] = SalesPerson(data, f["spid"]);
                    function["Contact"] = contacts.FirstOrDefault(c => (int)c["ContactID"] == (int)f["onsitecontact"]);
                    function["Booking"] = Booking(data, booking, false);
                    return function;
                }));
            app.MapGet("/api/bookings/list/bookings", (DateTime day) =>
                Json(new JArray(bookings.Where(b => Covers(b, day)).Select(b => Pick(b, "EvtID", "EvtName", "EvtStart", "EvtEnd", "ConfDate", "EvtStatus")))));
            app.MapGet("/api/bookings/list/functions", (DateTime day) => FunctionList(functions, day, day));
            app.MapGet("/api/bookings/list/functions/daterange", (DateTime start, DateTime end) => FunctionList(functions, start, end));
            app.MapGet("/api/bookings/count/daterange", (DateTime start, DateTime end) =>
            {
                var counts = new JObject();
                for (var day = start; day <= end; day = day.AddDays(1))
                {
                    counts[Day(day)] = bookings.Count(b => Covers(b, day));
                }
                return Json(counts);
            });
            app.MapGet("/api/CustomerSearch.php", (HttpRequest r) => Json(new JArray(data["customers"].Where(c =>
                ((string)c["CustName"]).Contains(r.Query["CustName"].ToString(), StringComparison.OrdinalIgnoreCase)))));

            app.Start();
            return app;
        }

        static JToken SalesPerson(JToken data, JToken id) => data["salesPersons"].FirstOrDefault(s => (int)s["SalesID"] == (int)id);

        static string Day(DateTime day) => day.ToString("yyyy-MM-dd");

        static DateTime Date(JToken date) => DateTime.Parse((string)date);

        static bool Covers(JToken booking, DateTime day) => Date(booking["EvtStart"]) <= day && day <= Date(booking["EvtEnd"]);

        static JObject Pick(JToken item, params string[] keys) => new JObject(keys.Select(k => new JProperty(k, item[k])));

        static IResult Json(JToken json) => Results.Content(json.ToString(), "application/json");

        static IResult Found(JObject item, Func<JObject, JObject> answer) => item == null ? Results.NotFound() : Json(answer(item));

        static IResult FunctionList(System.Collections.Generic.List<JObject> functions, DateTime start, DateTime end) =>
            Json(new JArray(functions.Where(f => start <= Date(f["startdate"]) && Date(f["startdate"]) <= end)
                .Select(f => Pick(f, "functid", "evtid", "functname", "startdate", "starttime", "endtime"))));

        /// <summary>The booking with its customer, contact and sales person, and its functions when asked.</summary>
        static JObject Booking(JToken data, JObject booking, bool withFunctions)
        {
            var answer = (JObject)booking.DeepClone();
            answer.Remove("functions");
            var customer = data["customers"].First(c => (int)c["CustID"] == (int)booking["CustID"]);
            answer["Customer"] = customer;
            answer["Contact"] = customer["Contacts"].FirstOrDefault(c => (int)c["ContactID"] == (int)booking["ContactID"]);
            answer["SalesPerson"] = SalesPerson(data, booking["SPID"]);
            if (withFunctions)
            {
                answer["Functions"] = booking["functions"];
            }
            return answer;
        }
    }
}
