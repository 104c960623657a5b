/*
 * Runs a BCA QRIS payment screen. The pay button asks the view model for a payment, shows the
 * returned QR code and starts a background countdown thread that writes the remaining time into
 * the view model's check label. The worker and the UI thread share OnQrisPay, StartTime and
 * countTime, and clearing the flag through BCAStopCountDown ends the loop: on a successful check,
 * when a new QR is requested, and on unload. When the countdown runs out, the QR is greyed and a
 * new-payment button replaces the check and print buttons.
 */
using MelbeZa.Model;
using MelbeZa.Properties;
using MelbeZa.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using Bugsnag.Models;
using MelbeZa.Helper;
using System.Web;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for PaymentBCAQrisView.xaml
    /// </summary>
    public partial class PaymentBCAQrisView : UserControl
    {
        /// <summary>
        /// Lifetime of the current QR in seconds, taken from ExpiredIn or 3600.
        /// </summary>
        double countTime;
        DateTime StartTime;
        /// <summary>
        /// Read by the countdown thread on every loop pass and cleared from the UI thread to stop
        /// it.
        /// </summary>
        bool OnQrisPay = false;
        JakpreneurPaymentResult Data = null;
        PointOfSaleViewModel context = null; 
        /// <summary>
        /// The data context must be a PointOfSaleViewModel, because the cast throws otherwise; the
        /// view starts with only the payment-mode panel showing.
        /// </summary>
        public PaymentBCAQrisView(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
            context = (PointOfSaleViewModel)dataContext;
            PaymentModeBCAQris.Visibility = Visibility.Visible;
            PaymentModeBCAQrisQRCode.Visibility = Visibility.Hidden;
            imgQRcontect.Visibility = Visibility.Hidden;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            context.QrisbcaSocketConnection = false;
            BCAStopCountDown();
        }

        void BCACountDown()
        {
            try
            {
                
                var IntervalTime = TimeSpan.FromSeconds(countTime);
                var ZeroTime = TimeSpan.FromSeconds(0);
                TimeSpan TimeElapsed = DateTime.Now - StartTime;
                TimeSpan RemainingTime = IntervalTime - TimeElapsed;
                // Set before the loop, so each newly started thread runs until it is stopped or
                // the time expires.
                OnQrisPay = true;
                // The loop does not wait between passes, so the label is rewritten continuously.
                // For example, countTime 300 with 75 s elapsed leaves 225 s, shown as (03:45).
                while(RemainingTime >= ZeroTime && OnQrisPay)
                {
                    context.BCAQrisCheckstr = string.Format("{0} ({1}:{2})", Properties.Resources.check_payment, RemainingTime.Minutes.ToString("00"), RemainingTime.Seconds.ToString("00"));
                    TimeElapsed = DateTime.Now - StartTime;
                    RemainingTime = IntervalTime - TimeElapsed;
                }
                // Only expiry greys out the QR; a stop through the flag leaves the QR as it is.
                if(RemainingTime < ZeroTime)
                {
                    EnableQR(false);
                }                
                BCAStopCountDown();
            }
            catch (Exception err)
            {
                context.showError(err);
            }
        }

        /// <summary>
        /// Marshals to the UI thread with Dispatcher.Invoke because BCACountDown calls this from
        /// its worker thread. False shows the grey image and the new-payment button; true shows the
        /// QR, check and print buttons.
        /// </summary>
        private void EnableQR(bool set)
        {
            Dispatcher.Invoke(() =>
            {
                if (set == false)
                {
                    imgGray.Visibility = Visibility.Visible;
                    imgQR.Visibility = Visibility.Hidden;
                    NewBCAQrisPayment.Visibility = Visibility.Visible;
                    CheckBCAQrisPayment.Visibility = Visibility.Hidden;
                    BtnPrint.Visibility = Visibility.Hidden;
                }
                else
                {
                    imgGray.Visibility = Visibility.Hidden;
                    imgQR.Visibility = Visibility.Visible;
                    NewBCAQrisPayment.Visibility = Visibility.Hidden;
                    CheckBCAQrisPayment.Visibility = Visibility.Visible;
                    BtnPrint.Visibility = Visibility.Visible;
                }
            });
            
        }

        void BCAStopCountDown()
        {
            OnQrisPay= false;
        }

        private async void BtnPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set before the request; a null result returns without starting a
                // countdown, leaving the payment-mode panel in view.
                context.QrisbcaSocketConnection = true;
                Data = await context.PayBCAQris();
                if (Data == null)
                    return;
                imgQR.Source = context.NewPaymentQRCode;
                StartTime = DateTime.Now;
                // Data is already non-null here, so the 3600 fallback only matters if ExpiredIn is
                // itself null.
                countTime = Data?.ExpiredIn ?? 3600;
                // A background thread, so it does not keep the process alive after the window
                // closes.
                Thread t = new Thread(BCACountDown);
                t.IsBackground = true;
                t.Start();
                PaymentModeBCAQris.Visibility = Visibility.Hidden;
                PaymentModeBCAQrisQRCode.Visibility = Visibility.Visible;
                EnableQR(true);                
            }
            catch (Exception err)
            {
                context.showError(err);
            }
        }

        private async void BtnCheckBCAQrisPayment_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                string result = await context.CheckBCAQris(true);
                // A non-null result ends the countdown; null leaves it running so the user can
                // check again.
                if (result != null)
                {
                    BCAStopCountDown();
                }
            }
            catch (Exception err)
            {
                context.showError(err);
            }
        }

        private async void BtnNewBCAQrisPayment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops the running countdown before asking for another QR; the thread started
                // below sets the flag again.
                BCAStopCountDown();
                Data = await context.PayBCAQris();
                if (Data == null)
                    return;
                StartTime = DateTime.Now;
                countTime = Data?.ExpiredIn ?? 3600;
                imgQR.Source = context.NewPaymentQRCode;
                EnableQR(true);
                Thread t = new Thread(BCACountDown);
                t.IsBackground = true;
                t.Start();
            }
            catch (Exception err)
            {
                context.showError(err);
            }
        }

        private void CopyImage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies only when the QR source is a BitmapSource; otherwise nothing happens.
                if (imgQR.Source is BitmapSource bs) {
                    Clipboard.SetImage(bs);
                }
            }
            catch (Exception err) {
                context.showError(err);
            }            
        }
    }
}
