/*
 * Connects to the "accountHub" SignalR hub and raises OnAccountMoved, with null event arguments,
 * each time the server sends "AccountMoved". Connection errors are reported and then rethrown.
 */
using System;
using System.Threading.Tasks;
using TALDEVAN.Tools;
using Microsoft.AspNetCore.SignalR.Client;

namespace TALDEVAN.Services.SignalR
{
	public class AccountHub : BaseHub
	{
		public EventHandler OnAccountMoved { get; set; }


		public AccountHub():base("accountHub")
		{

		}

		public override async Task ConnectAsync()
		{
			try
			{
				await base.InitHubConnection();

				// Listen for SignalR messages
				_hubConnection.On("AccountMoved", () =>
				{
					SignalRDebugMessage("AccountMoved");
					OnAccountMoved?.Invoke(this, null);
				});
			}
			catch (Exception e)
			{
				AsyncErrorHandler.HandleException(e);
				// Rethrown after reporting so the caller of ConnectAsync still sees that the
				// connection failed.
				throw;
			}

		}// End of Connect Async


    }
}
