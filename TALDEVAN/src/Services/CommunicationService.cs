/*
 * Sends JSON requests to the server's /api routes and returns the response body. Both request
 * methods build the same URI from Constants.BaseURL and the route. Both attach JSON accept,
 * English language, app version and OS headers. Both use GET when no payload is given and POST
 * with a UTF-8 JSON body otherwise. They differ only in how they report the status: Request2
 * returns the body with a success flag, and Request returns the body or null. Each returns an
 * unstarted task, so the work runs only once a caller starts it.
 */
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using ModernHttpClient;
using TALDEVAN.Models;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;

namespace TALDEVAN.Services
{
    public class CommunicationService
    {
        private static CommunicationService _instance;

        private HttpClient _client;

        public static CommunicationService Instance => _instance ?? (_instance = new CommunicationService());

        public CommunicationService()
        {
            _baseUri = Constants.BaseURL;
        }

        private string _baseUri
        {
            get;
            set;
        }
        public WebApiError ApiError
        {
            get;
            set;
        }

        public bool isOnline { get; private set; }

        public HttpClient Client
        {
            get
            {
                if (_client == null)
                {
                    _client = new HttpClient();
                }

                return _client;
            }
        }

        public class RequestResult
        {
            public string Message { get; set; }
            public bool IsSuccess { get; set; }
        }

        /// <summary>
        /// Returns the body even for non-success status codes and leaves the decision to the caller
        /// through IsSuccess; ActivateDevice and EventValidationService.Submit rely on this.
        /// </summary>
        public Task<RequestResult> Request2(string route, string jsonLoad = null)
        {
            // A task built with new is cold: awaiting it without calling Start never completes.
            return new Task<RequestResult>(() =>
            {
                try
                {
                    // A fresh client is created per call and disposed with it, so the headers
                    // added below never pile up across calls.
                    using (HttpClient client = new HttpClient(new NativeMessageHandler()))
                    {
                        // The route is joined to the format string before formatting, so a route
                        // must not contain braces; for a base X, the route ESPvalidate/Activate
                        // gives X/api/ESPvalidate/Activate.
                        var uri = new Uri(string.Format("{0}/api/" + route, _baseUri)).ToString();

                        //Headers, serialization
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.2));
                        // Reading AuthenticationService.Instance here creates that singleton on
                        // first use, which also starts its stored-flag load.
                        client.DefaultRequestHeaders.Add("AppVersion", AuthenticationService.Instance.AppVersion);
                        client.DefaultRequestHeaders.Add("Os", Device.OS.ToString());

                        //Do actual request
                        var taskResponse = jsonLoad == null ? client.GetAsync(uri) : client.PostAsync(uri, new StringContent(jsonLoad, Encoding.UTF8, "application/json"));
                        var response = taskResponse.Result;

                        string retVal;
                        using (Stream responseStream = response.Content.ReadAsStreamAsync().Result)
                        {
                            retVal = new StreamReader(responseStream).ReadToEnd();
                        }

                        return new RequestResult
                        {
                            Message = retVal,
                            IsSuccess = response.IsSuccessStatusCode
                        };
                    }
                }
                catch (MemberAccessException)
                {
                    // MemberAccessException reaches the caller unwrapped.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other failure, including HTTP, URI and format errors, faults the task
                    // with an InvalidOperationException whose InnerException carries the original
                    // failure.
                    throw new InvalidOperationException("Error", e);
                }
            });
        }

        public Task<string> Request(string route, string jsonLoad = null, bool returnErrorMessage = false)
        {
            return new Task<string>(() =>
            {
                try
                {
                    using (HttpClient client = new HttpClient(new NativeMessageHandler()))
                    {
                        var uri = new Uri(string.Format("{0}/api/" + route, _baseUri)).ToString();

                        //Headers, serialization
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.2));
                        client.DefaultRequestHeaders.Add("AppVersion", AuthenticationService.Instance.AppVersion);
                        client.DefaultRequestHeaders.Add("Os", Device.OS.ToString());

                        //Do actual request
                        var taskResponse = jsonLoad == null ? client.GetAsync(uri) : client.PostAsync(uri, new StringContent(jsonLoad, Encoding.UTF8, "application/json"));
                        var response = taskResponse.Result;

                        string retVal;
                        using (Stream responseStream = response.Content.ReadAsStreamAsync().Result)
                        {
                            retVal = new StreamReader(responseStream).ReadToEnd();
                        }

                        //Return the response body if valid or if the error message is requested, else Null
                       if (response.IsSuccessStatusCode)
                        {
                            return retVal;
                        }
                        else
                        {
                            // On a non-success status, the body is returned only when
                            // returnErrorMessage is set; otherwise the caller gets null.
                            if (returnErrorMessage)
                            {
                                return retVal;
                            }
                        }
                       
                        return null;
                    }
                }
                catch (MemberAccessException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("Error", e);
                }
            });
        }
    }
}
