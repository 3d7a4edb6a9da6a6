/*
 * Handles the hardware back button on the scanner page, then lets the default back handling run.
 */
using System;
using Xamarin.Forms;
using TALDEVAN.Framework;
using TALDEVAN.Managers;

namespace TALDEVAN.Pages
{
    public partial class ScannerPage
    {
        public event Action BackPressed;

        public ScannerPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // If anything has subscribed to BackPressed, it handles the back press; scanning is
            // stopped only when nothing has subscribed.
            if(BackPressed != null)
            {
                BackPressed?.Invoke();
            }
            else
            {
                ScanManager.Instance.StopScanning();
            }

            return base.OnBackButtonPressed();
        }
    }
}
