using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// View model of the Cash In/Out page, the page of stores that work without shifts: today's
    /// cash in and out of this cashier, each with its type, notes and attached files, and the
    /// history of another day. ShiftViewModel keeps a shift's cash in and out through it.
    /// </summary>
    public class CashInOutViewModel : ViewModelBase
    {
        public ObservableCollection<InExTrans> InExTransactions { get; set; }
        public ObservableCollection<InExTrans> InExTransHistories { get; set; }
        public ObservableCollection<InExTransType> InExTransTypes { get; set; }
        public ObservableCollection<FileUploadDTO> Attachments { get; set; }

        public RelayCommand ShowInExTransFormCommand { get; set; }
        public RelayCommand EditInExTransCommand { get; set; }
        public RelayCommand SaveInExTransCommand { get; set; }
        public RelayCommand RemoveInExTransCommand { get; set; }
        public RelayCommand AddAttachmentCommand { get; set; }
        public RelayCommand RemoveAttachmentCommand { get; set; }
        public RelayCommand ShowHistoryInExTransCommand { get; set; }

        private InExTrans _selInExTrans;
        /// <summary>
        /// The entry the form edits; null while it adds a new one.
        /// </summary>
        public InExTrans SelInExTrans
        {
            get { return _selInExTrans; }
            set { this.MutateVerbose(ref _selInExTrans, value, RaisePropertyChanged()); }
        }

        private InExTransType _selInExTransType;
        public InExTransType SelInExTransType
        {
            get { return _selInExTransType; }
            set { this.MutateVerbose(ref _selInExTransType, value, RaisePropertyChanged()); }
        }

        private decimal _inExTransAmount;
        public decimal InExTransAmount
        {
            get { return _inExTransAmount; }
            set { this.MutateVerbose(ref _inExTransAmount, value, RaisePropertyChanged()); }
        }

        private string _inExTransNotes;
        public string InExTransNotes
        {
            get { return _inExTransNotes; }
            set { this.MutateVerbose(ref _inExTransNotes, value, RaisePropertyChanged()); }
        }

        private DateTime _historyDate = DateTime.Today;
        /// <summary>
        /// The day the history dialog lists; choosing another day lists that one.
        /// </summary>
        public DateTime HistoryDate
        {
            get { return _historyDate; }
            set
            {
                this.MutateVerbose(ref _historyDate, value, RaisePropertyChanged());
                LoadHistories();
            }
        }

        public CashInOutViewModel(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            MessageQueue = mainViewModel.MessageQueue;

            InExTransactions = new ObservableCollection<InExTrans>();
            InExTransHistories = new ObservableCollection<InExTrans>();
            InExTransTypes = new ObservableCollection<InExTransType>();
            Attachments = new ObservableCollection<FileUploadDTO>();

            ShowInExTransFormCommand = new RelayCommand(ShowInExTransForm);
            EditInExTransCommand = new RelayCommand(EditInExTrans);
            SaveInExTransCommand = new RelayCommand(SaveInExTrans);
            RemoveInExTransCommand = new RelayCommand(RemoveInExTrans);
            AddAttachmentCommand = new RelayCommand(AddAttachment);
            RemoveAttachmentCommand = new RelayCommand(RemoveAttachment);
            ShowHistoryInExTransCommand = new RelayCommand(ShowHistoryInExTrans);
        }

        /// <summary>
        /// The shift that cash in and out go to; the Cash In/Out page has none.
        /// </summary>
        protected virtual ShiftBalance InExTransShift => null;

        public void OnResume()
        {
            RefreshData();
        }

        public virtual void RefreshData()
        {
            try
            {
                InExTransactions.Clear();
                foreach (InExTrans inExTrans in DataAccess.Instance.GetInExTransactionsByDate(Store.Id, User.Id, DateTime.Today))
                {
                    InExTransactions.Add(inExTrans);
                }
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        /// <summary>
        /// Opens the form for a new cash in ("I") or cash out ("E"), with that kind's types.
        /// </summary>
        private void ShowInExTransForm(object parameter)
        {
            SelInExTrans = null;
            InExTransAmount = 0;
            InExTransNotes = null;
            Attachments.Clear();
            OpenInExTransForm((string)parameter, null);
        }

        private void EditInExTrans(object parameter)
        {
            if (!(parameter is InExTrans inExTrans)) return;
            SelInExTrans = inExTrans;
            InExTransAmount = inExTrans.Amount;
            InExTransNotes = inExTrans.Notes;
            Attachments.Clear();
            // An entry saved without extra has no attachment.
            if (!string.IsNullOrEmpty(inExTrans.Extra))
            {
                foreach (FileUploadDTO attachment in inExTrans.FLsImageSourde)
                {
                    Attachments.Add(attachment);
                }
            }
            OpenInExTransForm(inExTrans.TransTypeType, inExTrans);
        }

        private void OpenInExTransForm(string type, InExTrans inExTrans)
        {
            InExTransTypes.Clear();
            foreach (InExTransType transType in DataAccess.Instance.GetActiveInExTransTypes(Store.Id, type))
            {
                InExTransTypes.Add(transType);
            }
            SelInExTransType = InExTransTypes.FirstOrDefault(t => inExTrans == null || t.Id == inExTrans.TransTypeId);

            DialogTitle = "I".Equals(type) ? Resources.cash_in : Resources.cash_out;
            MainViewModel.DialogView = new InExTransFormDialogView(inExTrans) { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void SaveInExTrans(object parameter)
        {
            try
            {
                if (SelInExTransType == null)
                {
                    showError(Resources.transaction_type + " " + Resources.required);
                    return;
                }
                if (InExTransAmount <= 0)
                {
                    showError(Resources.amount + " " + Resources.required);
                    return;
                }

                DataAccess.Instance.AddInExTrans(Store, User, MacAddress.GetPCUniqueNo(), InExTransShift, SelInExTransType,
                    InExTransAmount, InExTransNotes, SelInExTrans, null, Attachments.ToList());
                MainViewModel.IsDialogOpen = false;
                RefreshData();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        private void RemoveInExTrans(object parameter)
        {
            try
            {
                if (!(parameter is InExTrans inExTrans)) return;
                DataAccess.Instance.RemoveInExTrans(Store, User, MacAddress.GetPCUniqueNo(), InExTransShift, inExTrans);
                RefreshData();
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }

        /// <summary>
        /// Attaches pdf, png or jpg files of at most 4 MB each, 7 at most in all. Each is kept by
        /// its path on this computer.
        /// </summary>
        private void AddAttachment(object parameter)
        {
            string[] files = CashflowFiledialog.SelectFilesCashFlow(true);
            if (files == null) return;

            string error = CashflowFiledialog.ValidateFilesCashFlow(files, Attachments.Count);
            if (error != null)
            {
                showError(error);
                return;
            }
            foreach (string file in files)
            {
                Attachments.Add(new FileUploadDTO { url = file });
            }
        }

        private void RemoveAttachment(object parameter)
        {
            if (parameter is FileUploadDTO attachment) Attachments.Remove(attachment);
        }

        private void ShowHistoryInExTrans(object parameter)
        {
            LoadHistories();
            DialogTitle = Resources.cash_in_out;
            MainViewModel.DialogView = new HistoryInExTransListDialogView { DataContext = this };
            MainViewModel.IsDialogCloseOnClickAway = true;
            MainViewModel.IsDialogOpen = true;
        }

        private void LoadHistories()
        {
            try
            {
                InExTransHistories.Clear();
                foreach (InExTrans inExTrans in DataAccess.Instance.GetInExTransactionsByDate(Store.Id, User.Id, HistoryDate))
                {
                    InExTransHistories.Add(inExTrans);
                }
            }
            catch (Exception ex)
            {
                showError(ex);
            }
        }
    }
}
