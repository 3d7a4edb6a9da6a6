// Stand-in for the bookings back office's server: serves at the url given (default
// http://127.0.0.1:5080) until stopped; a second argument names another data file.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

var app = BookingsServer.BookingsServer.Start(args.FirstOrDefault() ?? "http://127.0.0.1:5080", args.ElementAtOrDefault(1));
Console.WriteLine($"Bookings server at {app.Urls.First()}");
app.WaitForShutdown();
