/*
 * Fetches customers by name, or all customers, with a GET request, and reads the reply as JSON. It
 * catches no exceptions, so network, status and parse errors reach the caller, and it uses no
 * custom date settings.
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
    public class CustomerService
    {
        public async Task<IEnumerable<Customer>> FindCustomer(string name)
        {
            // A null, empty or whitespace-only name falls back to the unfiltered list.
            if (string.IsNullOrWhiteSpace(name))
            {
                return await GetAllCustomers();
            }

            using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                // Escaping keeps spaces and symbols from breaking the query string: "A & B"
                // becomes "A%20%26%20B".
                name = Uri.EscapeDataString(name);
                // The page name is appended directly, so CustomersUrl is used as a prefix.
                var url = $"{ApiHelper.CustomersUrl}CustomerSearch.php?NoFilter=1&CustName={name}";
                var responseString = await httpClient.GetStringAsync(url);

                return JsonConvert.DeserializeObject<IEnumerable<Customer>>(responseString);
            }
        }

        public async Task<IEnumerable<Customer>> GetAllCustomers()
        {
            using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
            {
                // This is the same request without CustName, which returns the unfiltered result.
                var url = $"{ApiHelper.CustomersUrl}CustomerSearch.php?NoFilter=1";
                var responseString = await httpClient.GetStringAsync(url);

                return JsonConvert.DeserializeObject<IEnumerable<Customer>>(responseString);
            }
        }
    }
}
