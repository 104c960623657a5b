using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.ObjectModel;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// View model of the Reports page: the sales of each day of a period as a chart, the days and
    /// their closed shifts, and for the chosen day or shift its closing sales and its transaction
    /// log. Only a supervisor looks back; other staff see today alone.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {
        public ObservableCollection<ChartData> SalesByDate { get; set; }
        public ObservableCollection<ShiftDateDTO> ShiftDates { get; set; }
        public ObservableCollection<ShiftBalanceListItemDTO> ClosingSalesItems { get; set; }
        public ObservableCollection<TransLog> TransLogs { get; set; }

        public RelayCommand SelectPeriodCommand { get; set; }

        private string _selPeriod;
        /// <summary>
        /// The period shown, by its name: today, yesterday, last_week, this_month or last_month.
        /// </summary>
        public string SelPeriod
        {
            get { return _selPeriod; }
            set { this.MutateVerbose(ref _selPeriod, value, RaisePropertyChanged()); }
        }

        private ShiftDateDTO _selShiftDate;
        public ShiftDateDTO SelShiftDate
        {
            get { return _selShiftDate; }
            set
            {
                this.MutateVerbose(ref _selShiftDate, value, RaisePropertyChanged());
                LoadDetails();
            }
        }

        public DashboardViewModel(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            MessageQueue = mainViewModel.MessageQueue;

            SalesByDate = new ObservableCollection<ChartData>();
            ShiftDates = new ObservableCollection<ShiftDateDTO>();
            ClosingSalesItems = new ObservableCollection<ShiftBalanceListItemDTO>();
            TransLogs = new ObservableCollection<TransLog>();

            SelectPeriodCommand = new RelayCommand(SelectPeriod);
            SelPeriod = "today";
        }

        public void OnResume()
        {
            LoadReports();
        }

        private void SelectPeriod(object parameter)
        {
            if (!"today".Equals(parameter) && !DataAccess.Instance.IsSupervisor())
            {
                showError(Resources.staff_only_today_report);
                return;
            }
            SelPeriod = (string)parameter;
            LoadReports();
        }

        /// <summary>
        /// The first and last day of the period, both included.
        /// </summary>
        private static void GetPeriod(string period, DateTime today, out DateTime startDate, out DateTime endDate)
        {
            DateTime firstOfMonth = new DateTime(today.Year, today.Month, 1);
            switch (period)
            {
                case "yesterday":
                    startDate = endDate = today.AddDays(-1);
                    break;
                case "last_week":
                    startDate = today.AddDays(-6);
                    endDate = today;
                    break;
                case "this_month":
                    startDate = firstOfMonth;
                    endDate = today;
                    break;
                case "last_month":
                    startDate = firstOfMonth.AddMonths(-1);
                    endDate = firstOfMonth.AddDays(-1);
                    break;
                default:
                    startDate = endDate = today;
                    break;
            }
        }

        private void LoadReports()
        {
            try
            {
                SalesByDate.Clear();
                ShiftDates.Clear();
                GetPeriod(SelPeriod, DateTime.Today, out DateTime startDate, out DateTime endDate);

                // Each day is listed with its sales, then its closed shifts of every cashier.
                for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                {
                    decimal sales = DataAccess.Instance.GetTotalSalesByDate(Store.Id, date);
                    SalesByDate.Add(new ChartData { Label = date.ToString("dd MMM"), Value = sales });
                    ShiftDates.Add(new ShiftDateDTO { Date = date, StartTime = date, EndTime = date.AddDays(1).AddSeconds(-1), Amount = sales, WithAmount = true });
                    foreach (ShiftBalance shiftBalance in DataAccess.Instance.GetShiftBalancesByDate(Store.Id, date, 0))
                    {
                        ShiftDates.Add(new ShiftDateDTO { Date = date, StartTime = shiftBalance.StartTime, EndTime = shiftBalance.EndTime, ShiftBalance = shiftBalance });
                    }
                }
                SelShiftDate = ShiftDates.Count > 0 ? ShiftDates[0] : null;
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void LoadDetails()
        {
            try
            {
                ClosingSalesItems.Clear();
                TransLogs.Clear();
                if (SelShiftDate == null) return;

                ShiftBalance shiftBalance = SelShiftDate.ShiftBalance;
                var items = shiftBalance != null
                    ? ClosingSales.FromShift(Store, DataAccess.Instance.GetShiftBalanceById(shiftBalance.Id, true))
                    : ClosingSales.FromDates(Store, SelShiftDate.StartTime, SelShiftDate.EndTime);
                foreach (ShiftBalanceListItemDTO item in items)
                {
                    ClosingSalesItems.Add(item);
                }

                // A shift's log is its cashier's; a day's is the whole store's.
                var transLogs = shiftBalance != null
                    ? DataAccess.Instance.GetTransLogsByUserDates(Store.Id, shiftBalance.CashierId, null, SelShiftDate.StartTime, SelShiftDate.EndTime)
                    : DataAccess.Instance.GetTransLogsByDates(Store.Id, null, SelShiftDate.StartTime, SelShiftDate.EndTime);
                foreach (TransLog transLog in transLogs)
                {
                    TransLogs.Add(transLog);
                }
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }
    }
}
