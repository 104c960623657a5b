/*
 * Lets the user pick a country code and phone number, either typed in or taken from a customer
 * picked from a searchable list, and hands that number to the view model's share call. The view
 * model in DataContext holds all shared state: the phone, customer name, country codes, customer
 * list and message validity. Each text or selection handler rebuilds CTX.PhoneWSO through
 * PhoneValidation. The Send button is enabled only when that number is long enough and
 * CTX.MessageValid is true.
 */
using Newtonsoft.Json.Linq;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using MelbeZa.ViewModel;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MelbeZa.Helper.Utility;

namespace MelbeZa
{
    /// <summary>
    /// Interaction logic for WhatsappshareView.xaml
    /// </summary>
    public partial class WhatsappshareView : UserControl
    {
        // #Declaration Variabel DataContext
        private PointOfSaleViewModel CTX { get { return (PointOfSaleViewModel)DataContext; } }
        private enum Tab { Phone, Customer }
        /// <summary>
        /// Write-only switch between the two tabs: it restyles the headers, shows one panel, resets
        /// that tab's fields and re-evaluates the Send button.
        /// </summary>
        private Tab TabClick
        {
            set
            {
                if (value == Tab.Phone)
                {
                    PhoneText.Foreground = Utility.BrushString("#0078CE");
                    PhoneIndicator.Visibility = Visibility.Visible;
                    PhoneMain.Visibility = Visibility.Visible;

                    CustomerText.Foreground = Utility.BrushString("#272727");
                    CustomerIndicator.Visibility = Visibility.Hidden;
                    CustomerMain.Visibility = Visibility.Collapsed;
                    CustomerContent.Visibility = Visibility.Collapsed;

                    // Clearing the text fires PhoneTextbox_TextChanged, so the next line then
                    // leaves PhoneWSO holding only the country code.
                    PhoneTextbox.Text = "";
                    CTX.PhoneWSO = CodeTextbox.Text;
                    Keyboard.Focus(PhoneTextbox);
                    CustomerListBox.SelectedIndex = -1;
                }
                if (value == Tab.Customer)
                {
                    PhoneText.Foreground = Utility.BrushString("#272727");
                    PhoneIndicator.Visibility = Visibility.Hidden;
                    PhoneMain.Visibility = Visibility.Collapsed;

                    CustomerText.Foreground = Utility.BrushString("#0078CE");
                    CustomerIndicator.Visibility = Visibility.Visible;
                    CustomerMain.Visibility = Visibility.Visible;
                    CustomerContent.Visibility = Visibility.Visible;

                    // The customer tab starts from resource placeholder texts until a customer is
                    // chosen.
                    CTX.CustomerWSO = Properties.Resources.wso_customer_name;
                    CTX.PhoneWSO = Properties.Resources.wso_customer_number;
                }
                // Here the threshold is more than 10 characters, while typing in PhoneTextbox uses
                // more than 4.
                ButtonSend.IsEnabled = CTX.PhoneWSO.Length > 10 && CTX.MessageValid;
            }
        }

        // #Function
        public WhatsappshareView()
        {
            InitializeComponent();
            Utility.HandCursor(IconClose);
            Utility.HandCursor(PhoneTab);
            Utility.HandCursor(CustomerTab);
            Utility.HandCursor(CustomerButton);
        }
        // #run when shows in display
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility can change before DataContext or the country list is set, so both are
            // checked first.
            if (CTX == null)
                return;

            if (CTX.CountryCode == null)
                return;

            // When hidden, the country list is reloaded if it holds two or fewer entries, so it is
            // ready for the next showing.
            if (!(bool)e.NewValue)
            {
                if (CTX.CountryCode.Count <= 2)
                    CTX.GetCountryCode();
                return;
            }

            TabClick = Tab.Phone;
            // Each showing resets to the phone tab and rebuilds the message preview.
            PreviewTextBlock = CTX.PreviewWAShare(PreviewTextBlock, CTX.MessageWSO);

            // The entry with Id "ID" is the default; without it index 1 is used, because index 0
            // is the entry chosen when a code is typed by hand.
            CountryCode defaultCode = CTX.CountryCode.Where(x => x.Id == "ID").FirstOrDefault();
            if (defaultCode == null)
                CTX.CountryCodeSelected = CTX.CountryCode[1];
            else
                CTX.CountryCodeSelected = defaultCode;

            // Customers are loaded only when the list is empty.
            if (CTX.Customers.Count <= 0)
                CTX.LoadCustomers(true, false);
        }

        private void IconClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CTX.VisibilityWSO = false;
        }
        private void PhoneTab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabClick = Tab.Phone;
        }
        private void CustomerTab_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TabClick = Tab.Customer;
        }
        private void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            CTX.SendWAShare(CTX.PhoneWSO);
        }

        // #Customer by Phone
        private void PhoneFlag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CountryCode item = (CountryCode)((ComboBox)sender).SelectedItem;
            if (item == null)
                return;

            // client can input country code manually
            CodeTextbox.IsEnabled = CTX.CountryCodeSelected.Id == "";
            // Setting the text fires CodeTextbox_TextChanged, which also recomputes PhoneWSO
            // before the next line does it again.
            CodeTextbox.Text = item.Code;
            CTX.PhoneWSO = PhoneValidation(CodeTextbox.Text, PhoneTextbox.Text);
        }

        private void CodeTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CodeTextblock.Visibility = CodeTextbox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            CTX.PhoneWSO = PhoneValidation(CodeTextbox.Text, PhoneTextbox.Text);
        }
        private void CodeTextbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits reach the box.
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");

            // Typing into the code box switches the selection to entry 0, the hand-entry item,
            // whether or not the typed character was accepted.
            if (CTX.CountryCodeSelected.Id == "")
                return;
            CTX.CountryCodeSelected = CTX.CountryCode[0];
        }

        private void PhoneTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Letters are removed before the number is rebuilt.
            PhoneTextbox.Text = Utility.RemoveLetters(PhoneTextbox.Text);

            PhoneTextblock.Visibility = PhoneTextbox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            CTX.PhoneWSO = PhoneValidation(CodeTextbox.Text, PhoneTextbox.Text);
            ButtonSend.IsEnabled = CTX.PhoneWSO.Length > 4 && CTX.MessageValid;
        }


        // #Customer by Data
        private void CustomerListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The item is null when the selection is cleared, for example by the phone tab setting
            // SelectedIndex to -1.
            Customer item = (Customer)((ListView)sender).SelectedItem;
            if (item == null)
                return;

            CTX.CustomerWSO = item.Name;
            // Filling the phone box runs PhoneTextbox_TextChanged, which rebuilds PhoneWSO from
            // it.
            PhoneTextbox.Text = item.Phone;
        }

        private void CustomerTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomerTextblock.Visibility = CustomerTextbox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void CustomerTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Search runs only on Enter, with the same steps as the search button.
            if (e.Key != Key.Return)
                return;

            CTX.SearchCustomerText = CustomerTextbox.Text;
            CTX.LoadCustomers(true, false);
        }

        private void CustomerButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CTX.SearchCustomerText = CustomerTextbox.Text;
            CTX.LoadCustomers(true, false);
        }

        /// <summary>
        /// Fixing validation for International Phone numbers
        /// </summary>
        public string PhoneValidation(string _area, string _phone)
        {
            // With no phone, the area is returned as it stands, unprefixed.
            if (string.IsNullOrEmpty(_phone))
                return _area + _phone;

            // A number longer than 10 characters may already carry the country code; for example,
            // area "+62" and phone "628123456789" match on "62", leaving "8123456789".
            if (_phone.Length > 10)
            {
                string _code = _area.Replace("+", "");
                string _panjang = _phone.Substring(0, _code.Length);
                if (_code == _panjang)
                    _phone = _phone.Substring(_code.Length);
            }

            bool _area_null = string.IsNullOrEmpty(_area);

            // The area always gets a leading "+": "62" becomes "+62", and an empty area becomes
            // "+".
            if (!_area_null && !_area.Contains('+'))
                _area = $"+{_area}";
            else if (_area_null)
                _area = $"+";

            // One leading zero is dropped, so area "62" and phone "08123" give "+628123".
            if (_phone.Substring(0, 1) == "0")
                _phone = _phone.Substring(1);

            return _area + _phone;
        }
    }
}
