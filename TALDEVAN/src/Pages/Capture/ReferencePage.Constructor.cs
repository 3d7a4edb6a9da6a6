/*
 * Builds the capture reference page on construction; the XAML for this partial class is compiled
 * ahead of time rather than parsed at run time.
 */
using TALDEVAN.Models;
using TALDEVAN.Models.CacheableCollection;
using TALDEVAN.Services;
using TALDEVAN.Services.Rest;
using TALDEVAN.Services.Rest.Requests;
using TALDEVAN.SitePowerApi.Models;
using TALDEVAN.Utilities;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferencePage : ReferencePageXaml
    {
        public ReferencePage()
        {
            // Loads the layout declared in XAML, so elements named in markup stay unset until this
            // call returns.
            InitializeComponent();
        }
    }
}
