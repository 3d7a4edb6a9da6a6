/*
 * Declares a shipment details page tied to ShipmentDetailsViewModel through BaseContentPage, with
 * an empty constructor and no behavior of its own.
 */
using System.Reactive;
using TALDEVAN.Controls;
using TALDEVAN.Framework;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.ViewModels.Scanning;
using Xamarin.Forms;

namespace TALDEVAN.Pages
{
    public class ShipmentDetailsXaml : BaseContentPage<ShipmentDetailsViewModel>
    {
        public ShipmentDetailsXaml()
        {
        }
    }
}
