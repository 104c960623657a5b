/*
 * Price-check window: it sets a new CheckPriceViewModel as its data context and keeps the barcode
 * box focused, with its text selected.
 */
using MelbeZa.Model;
using MelbeZa.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for CheckPriceWindow.xaml
    /// </summary>
    public partial class CheckPriceWindow : Window
    {
        public CheckPriceWindow()
        {
            InitializeComponent();

            CheckPriceViewModel vm = new CheckPriceViewModel();

            this.DataContext = vm;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BarcodeTextBox.Focus();
        }

        private void BarcodeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            // Selecting all the text lets the next typed or scanned barcode overwrite the previous
            // one instead of appending to it.
            t.SelectAll();
        }
    }
}
