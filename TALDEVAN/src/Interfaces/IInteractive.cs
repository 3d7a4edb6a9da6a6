/*
 * Contract that returns an interactive event model for a shipment looked up by reference number.
 */
using TALDEVAN.Models;

namespace TALDEVAN.Interfaces
{
	public interface IInteractive
	{
		EventModel.InteractiveModel GetDHLiShipment(string referenceNumber);
	}
}
