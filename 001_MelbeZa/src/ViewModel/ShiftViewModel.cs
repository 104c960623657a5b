using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using Microsoft.PointOfService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// View model of the Shift page, the page of stores that work with shifts: this cashier's open
    /// shift with its expected cash and its cash in and out, starting and ending it with the
    /// counted cash, the closing print, and the closed shifts of a day.
    /// </summary>
    public class ShiftViewModel : CashInOutViewModel
    {
        public ObservableCollection<ShiftBalanceListItemDTO> CurrentShiftBalanceItems { get; set; }
        public ObservableCollection<ShiftBalance> ShiftHistories { get; set; }
        public ObservableCollection<ShiftBalanceListItemDTO> ShiftHistoryBalanceItems { get; set; }

        public RelayCommand ProceedStartShiftCommand { get; set; }
        public RelayCommand EndShiftCommand { get; set; }
        public RelayCommand CancelEndShiftCommand { get; set; }
        public RelayCommand ProceedEndShiftCommand { get; set; }
        public RelayCommand PrintClosingSalesCommand { get; set; }

        private ShiftBalance _currentShiftBalance;
        /// <summary>
        /// This cashier's open shift with its details, or null when no shift is started.
        /// </summary>
        public ShiftBalance CurrentShiftBalance
        {
            get { return _currentShiftBalance; }
            set
            {
                this.MutateVerbose(ref _currentShiftBalance, value, RaisePropertyChanged());
                RaisePropertyChanged("IsShiftStarted");
                RaisePropertyChanged("IsShiftNotStarted");
            }
        }

        public bool IsShiftStarted => CurrentShiftBalance != null;
        public bool IsShiftNotStarted => CurrentShiftBalance == null;

        private decimal _startShiftAmount;
        public decimal StartShiftAmount
        {
            get { return _startShiftAmount; }
            set { this.MutateVerbose(ref _startShiftAmount, value, RaisePropertyChanged()); }
        }

        private decimal _endShiftAmount;
        /// <summary>
        /// The cash counted in the drawer at the end of the shift.
        /// </summary>
        public decimal EndShiftAmount
        {
            get { return _endShiftAmount; }
            set { this.MutateVerbose(ref _endShiftAmount, value, RaisePropertyChanged()); }
        }

        private DateTime _shiftHistoryDate = DateTime.Today;
        public DateTime ShiftHistoryDate
        {
            get { return _shiftHistoryDate; }
            set
            {
                this.MutateVerbose(ref _shiftHistoryDate, value, RaisePropertyChanged());
                RefreshHistories();
            }
        }

        private ShiftBalance _selShiftHistory;
        public ShiftBalance SelShiftHistory
        {
            get { return _selShiftHistory; }
            set
            {
                this.MutateVerbose(ref _selShiftHistory, value, RaisePropertyChanged());
                ShowShiftHistoryBalance();
            }
        }

        public ShiftViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
        {
            CurrentShiftBalanceItems = new ObservableCollection<ShiftBalanceListItemDTO>();
            ShiftHistories = new ObservableCollection<ShiftBalance>();
            ShiftHistoryBalanceItems = new ObservableCollection<ShiftBalanceListItemDTO>();

            ProceedStartShiftCommand = new RelayCommand(ProceedStartShift);
            EndShiftCommand = new RelayCommand(EndShift);
            CancelEndShiftCommand = new RelayCommand(CancelEndShift);
            ProceedEndShiftCommand = new RelayCommand(ProceedEndShift);
            PrintClosingSalesCommand = new RelayCommand(PrintClosingSales);
        }

        protected override ShiftBalance InExTransShift => CurrentShiftBalance;

        public override void RefreshData()
        {
            RefreshCurrentShiftBalance();
            RefreshHistories();
        }

        /// <summary>
        /// Reloads the open shift and works out its expected amounts up to now.
        /// </summary>
        public void RefreshCurrentShiftBalance()
        {
            try
            {
                CurrentShiftBalanceItems.Clear();
                InExTransactions.Clear();
                StartShiftAmount = Store.ShiftStartCash;

                ShiftBalance shiftBalance = DataAccess.Instance.GetOpenShift(Store.Id, User.Id, true);
                if (shiftBalance != null)
                {
                    // Cash in and out are summed again from the shift's entries, so an edited
                    // entry counts with its new amount.
                    shiftBalance.CalculatCashPayInAmount();
                    shiftBalance.CalculatCashPayOutAmount();
                    shiftBalance = DataAccess.Instance.RecalculateShiftBalanceExpected(Store, User, shiftBalance, DataAccess.Instance.GetActiveNonCashPaymentModes(Store.Id));
                    foreach (ShiftBalanceListItemDTO item in ClosingSales.FromShift(Store, shiftBalance))
                    {
                        CurrentShiftBalanceItems.Add(item);
                    }
                    foreach (InExTrans inExTrans in shiftBalance.InexTransactionsList)
                    {
                        InExTransactions.Add(inExTrans);
                    }
                }
                CurrentShiftBalance = shiftBalance;
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        public void RefreshHistories()
        {
            try
            {
                ShiftHistories.Clear();
                foreach (ShiftBalance shiftBalance in DataAccess.Instance.GetShiftBalancesByDate(Store.Id, ShiftHistoryDate, User.Id))
                {
                    ShiftHistories.Add(shiftBalance);
                }
                ShiftHistoryBalanceItems.Clear();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void ShowShiftHistoryBalance()
        {
            ShiftHistoryBalanceItems.Clear();
            if (SelShiftHistory == null) return;
            foreach (ShiftBalanceListItemDTO item in ClosingSales.FromShift(Store, DataAccess.Instance.GetShiftBalanceById(SelShiftHistory.Id, true)))
            {
                ShiftHistoryBalanceItems.Add(item);
            }
        }

        private void ProceedStartShift(object parameter)
        {
            try
            {
                DataAccess.Instance.AddOpenShiftBalance(Store, User, MacAddress.GetPCUniqueNo(), StartShiftAmount);
                MainViewModel.IsDialogOpen = false;
                RefreshCurrentShiftBalance();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        /// <summary>
        /// Opens the end-shift pad; the main window can't be closed while it is open.
        /// </summary>
        private void EndShift(object parameter)
        {
            RefreshCurrentShiftBalance();
            if (CurrentShiftBalance == null)
            {
                showError(Resources.error_no_shift_to_proceed);
                return;
            }
            EndShiftAmount = 0;
            MainViewModel.IsEndShiftPadOpen = true;
        }

        private void CancelEndShift(object parameter)
        {
            MainViewModel.IsEndShiftPadOpen = false;
        }

        /// <summary>
        /// Closes the shift with the counted cash, prints its closing sales and lists it with the
        /// day's closed shifts.
        /// </summary>
        private void ProceedEndShift(object parameter)
        {
            try
            {
                RefreshCurrentShiftBalance();
                if (CurrentShiftBalance == null) return;

                ShiftBalance closed = DataAccess.Instance.CloseOpenShiftBalance(Store, User, MacAddress.GetPCUniqueNo(), CurrentShiftBalance, EndShiftAmount);
                MainViewModel.IsEndShiftPadOpen = false;
                PrintClosingSales(ClosingSales.FromShift(Store, closed));

                RefreshCurrentShiftBalance();
                // Setting the day it already shows loads nothing, so the list is loaded again.
                ShiftHistoryDate = closed.ShiftDate;
                RefreshHistories();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        /// <summary>
        /// Prints the rows shown for the chosen closed shift, or the given rows.
        /// </summary>
        private void PrintClosingSales(object parameter)
        {
            List<ShiftBalanceListItemDTO> items = parameter as List<ShiftBalanceListItemDTO> ?? new List<ShiftBalanceListItemDTO>(ShiftHistoryBalanceItems);
            if (items.Count == 0) return;

            // Every active cashier printer prints it, through the printer driver every page uses.
            var posExplorer = new PosExplorer();
            foreach (PrinterSetting printerSetting in DataAccess.Instance.GetActivePrinterSettings(Store.Id))
            {
                if (!printerSetting.ForCashier || printerSetting.IsLabelPrinter) continue;
                PrintJob(posExplorer, printerSetting, "Eldeza - Closing Sales", false,
                    isOPOS => PrintClosingSalesData(printerSetting, items, isOPOS), null);
            }
        }

        /// <summary>
        /// The closing sales as receipt text: headers in two halves, the other rows in a 5:3
        /// split, a blank line before and a rule after each group, and a rule above each summary.
        /// </summary>
        private string PrintClosingSalesData(PrinterSetting printerSetting, List<ShiftBalanceListItemDTO> items, bool isOPOS)
        {
            int cols = printerSetting.NumberCols;
            int headerLeftCols = cols / 2, itemLeftCols = cols * 5 / 8;
            string rule = new string('-', cols) + "\n";
            StringBuilder printString = new StringBuilder();

            // Centred title: OPOS escape sequences unless the printer takes no formatting, raw
            // ESC/POS on a Windows queue.
            if (isOPOS)
            {
                if (!printerSetting.NoFormat) printString.Append("\x1B|N\x1B|cA");
            }
            else
            {
                printString.Append("\x1B!\0\r\u001Bc6\x01\x1BR3\r\n\u001Ba1");
            }
            printString.Append(Store.Name).Append("\n").Append(Resources.closing_sales).Append("\n\n");
            if (isOPOS)
            {
                if (!printerSetting.NoFormat) printString.Append("\x1B|N");
            }
            else
            {
                printString.Append("\u001Ba0");
            }

            printString.Append(Resources.printed.PadRight(headerLeftCols));
            printString.Append(DateTime.Now.ToString("dd MMM yyyy HH:mm").PadLeft(cols - headerLeftCols)).Append("\n\n");

            foreach (ShiftBalanceListItemDTO item in items)
            {
                if (item.IsHeader)
                {
                    printString.Append(item.Title.PadRight(headerLeftCols)).Append(item.Value.PadLeft(cols - headerLeftCols)).Append("\n");
                    continue;
                }
                if (item.IsGroup) printString.Append("\n");
                if (item.IsSummary) printString.Append(rule);
                printString.Append((item.WithSpace ? " " + item.Title : item.Title).PadRight(itemLeftCols));
                printString.Append(item.Value.PadLeft(cols - itemLeftCols)).Append("\n");
                if (item.IsGroup) printString.Append(rule);
            }

            printString.Append("\n\n");
            if (isOPOS) printString.Append("\x1B|fP");
            return printString.ToString();
        }
    }
}
