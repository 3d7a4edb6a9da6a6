using TALDEVAN.Managers;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TALDEVAN.Services.SignalR
{
    public abstract class BaseHub
    {
        private readonly string _hubName;
        private bool _isInitialized = false;
        private string _hubUrl;

        protected HubConnection _hubConnection;
        public bool IsConnected { get; set; }

        public event EventHandler OnConnectionClosed;

        protected BaseHub(string hubName)
        {
            // This way I can use different Hub endpoints
            _hubName = hubName;
        }

        public abstract Task ConnectAsync();

        protected async Task InitHubConnection()
        {
            try
            {
                if (!_isInitialized)
                {
                    var baseUrl = await CommunicationService.Instance.GetBaseUri();
                    _hubUrl = $"{baseUrl}/mobile/{_hubName}";

                    _hubConnection = new HubConnectionBuilder().WithUrl(_hubUrl, options =>
                    {
                        // Sending Bearer token when connecting
                        options.AccessTokenProvider = () => Task.FromResult(CommunicationService.Instance.BearerToken.access_token);
                    }).Build();

                    _hubConnection.Closed += async error => await OnConnectionClose(error);

                    await _hubConnection.StartAsync();
                    IsConnected = true;

                    SignalRDebugMessage($"Connected to {_hubUrl}");

                    _isInitialized = true;
                }
            }
            catch (Exception ex)
            {
                AppCenterManager.Report(ex, AppCenterManager.Severity.Warning);
            }
        }

        public virtual async Task DisconnectAsync()
        {

            if (_hubConnection == null)
            {
                return;
            }

            try
            {
                _isInitialized = false;
                await _hubConnection.DisposeAsync();
            }
            catch (Exception)
            {
                // ignored
            }

            IsConnected = false;
            SignalRDebugMessage("Disconnected");
        }

        private async Task OnConnectionClose(Exception error)
        {
            OnConnectionClosed?.Invoke(this, null);
            IsConnected = false;

            if (!_isInitialized)
            {
                return;
            }

            try
            {
                SignalRDebugMessage($"Reconnect to {_hubUrl} failed... Retry in 5 seconds");

                // Retry to connect in 5 seconds
                await Task.Delay(5000);

                if (!_isInitialized)
                {
                    return;
                }

                await _hubConnection.StartAsync();
                IsConnected = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        protected void SignalRDebugMessage(string message)
        {
#if DEBUG
            Debug.WriteLine($"SIGNALR -> {message}");
#endif
        }
    }
}
