/*
 * Declares part of the partial PointOfSaleViewModel: the public RelayCommand properties and a few
 * ObservableCollection properties that make up the view model's command surface, plus an
 * EDCManager property. The class derives from ViewModelBase and implements EDCDelegate. Every
 * member here is an auto-property with a public getter, a public setter and no initializer, so
 * each one holds null until other code assigns it. None of these setters raises a change
 * notification, so a reader that fetches a property early sees whatever value it held at that
 * moment, even if the property is reassigned later.
 */
using System.Collections.ObjectModel;
using System.Windows;
using RestSharp;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using Newtonsoft.Json;
using System.Printing;
using System.Media;
using Microsoft.Win32;
using System.Net.Sockets;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        #region Custom Order Item View Command

        /// <summary>
        /// Reading any of these custom order item commands before it is assigned returns null. A
        /// caller that then invokes Execute or CanExecute on it would throw a
        /// NullReferenceException, so the commands have to be assigned before anything uses them.
        /// </summary>
        public RelayCommand ShowOrderItemComboItemsViewCommand { get; set; }
        public RelayCommand ShowOrderItemNotesDialogCommand { get; set; }
        public RelayCommand ShowOrderItemAddOnsViewCommand { get; set; }
        public RelayCommand ShowProductAddOnDialogCommand { get; set; }
        public RelayCommand ShowComboItemReplacementsDialogCommand { get; set; }
        public RelayCommand RemoveOrderItemAddOnCommand { get; set; }
        public RelayCommand UpdateOrderItemNotesCommand { get; set; }
        public RelayCommand UpdateOrderItemCommand { get; set; }
        public RelayCommand AddOrderItemAddOnsCommand { get; set; }
        public RelayCommand AddOrderItemByCustomCommand { get; set; }
        public RelayCommand SelectComboItemProductReplacementCommand { get; set; }

        #endregion
        /// <summary>
        /// Assigning a new RelayCommand to one of these properties later notifies no listener,
        /// because an auto-property contains no PropertyChanged call. Anything that read the
        /// earlier instance keeps using that instance and never sees the replacement.
        /// </summary>
        public RelayCommand NewOrderCommand { get; set; }
        public RelayCommand NewOrderWithResetCommand { get; set; }
        public RelayCommand SaveOrderRemarkCommand { get; set; }
        public RelayCommand SaveOrderCustomRemarkCommand { get; set; }
        public RelayCommand SaveKitchenRemarkCommand { get; set; }
        public RelayCommand SaveTargetOrderRemarkCommand { get; set; }
        public RelayCommand ShowOrderNotesCommand { get; set; }
        public RelayCommand SaveOrderNotesCommand { get; set; }
        public RelayCommand ShowCollectionFormCommand { get; set; }
        public RelayCommand SaveCollectionFormCommand { get; set; }
        public RelayCommand ShowDiscountVoucherDialogCommand { get; set; }
        public RelayCommand ShowItemDiscountVoucherDialogCommand { get; set; }
        public RelayCommand SelectDiscountVoucherCommand { get; set; }
        public RelayCommand SelectItemDiscountVoucherCommand { get; set; }
        public RelayCommand ShowCustomItemDialogCommand { get; set; }
        public RelayCommand ShowVoidOrderDialogCommand { get; set; }
        public RelayCommand ShowVoidOrderItemDialogCommand { get; set; }
        public RelayCommand ShowInAwayOptionDialogCommand { get; set; }
        public RelayCommand SelectCustomItemCommand { get; set; }
        public RelayCommand AddSelectedCustomItemsCommand { get; set; }
        public RelayCommand CancelCustomItemDialogCommand { get; set; }
        /// <summary>
        /// The payment mode, keypad and per-method update commands are independent properties.
        /// Assigning one leaves every other one unchanged, so each must be assigned on its own
        /// before it is read.
        /// </summary>
        public RelayCommand SelectPaymentModeCommand { get; set; }
        public RelayCommand OpenPaymentModesCommand { get; set; }
        public RelayCommand ClosePaymentModesCommand { get; set; }
        public RelayCommand PressNumberKeyPadCommand { get; set; }
        public RelayCommand SetSuggestPaymentAmountCommand { get; set; }
        public RelayCommand UpdatePaymentCashCommand { get; set; }
        public RelayCommand UpdatePaymentCardCommand { get; set; }
        public RelayCommand UpdatePaymentCreditCommand { get; set; }
        public RelayCommand UpdatePaymentDualCommand { get; set; }
        public RelayCommand UpdatePaymentOtherCommand { get; set; }
        public RelayCommand UpdateDiscountCommand { get; set; }
        public RelayCommand UpdateServiceChargeRateCommand { get; set; }
        public RelayCommand ProceedVoidOrderItemCommand { get; set; }
        public RelayCommand ProceedVoidOrderCommand { get; set; }
        public RelayCommand CloseDiscountPadCommand { get; set; }
        public RelayCommand SelectRestoLayoutItemActionCommand { get; set; }
        public RelayCommand ShowHeldOrdersDialogCommand { get; set; }
        public RelayCommand SearchHeldOrdersCommand { get; set; }
        public RelayCommand SelectHeldOrderCommand { get; set; }
        public RelayCommand SelectHeldOrderForChangeTableCommand { get; set; }
        public RelayCommand SelectChangeTableCommand { get; set; }
        public RelayCommand SearchLocalHeldOrdersCommand { get; set; }
        public RelayCommand SelectLocalHeldOrderCommand { get; set; }
        public RelayCommand ShowDualPaymentModeFormCommand { get; set; }
        public RelayCommand LoadDiscountVoucherCommand { get; set; }
        public RelayCommand LoadCustomerPointsCommand { get; set; }
        public RelayCommand CheckCustomerPointWithOptionsCommand { get; set; }
        public RelayCommand UpdateRedeemPointsCommand { get; set; }
        public RelayCommand ViewCustomerCommand { get; set; }
        public RelayCommand NewCustomerCommand { get; set; }
        public RelayCommand EditCustomerCommand { get; set; }
        public RelayCommand SaveCustomerCommand { get; set; }
        public RelayCommand DeleteCustomerCommand { get; set; }
        public RelayCommand ShowShippingCostDialogCommand { get; set; }
        public RelayCommand SaveShippingInfoCommand { get; set; }
        public RelayCommand SelectShippingTariffCommand { get; set; }
        public RelayCommand ShowMasterDepositsCommand { get; set; }
        public RelayCommand SelectMasterDepositCommand { get; set; }
        public RelayCommand SaveShippingCostCommand { get; set; }
        public RelayCommand SelectRedeemOptionCommand { get; set; }
        public RelayCommand UpdateTableNoAndTotalGuestCommand { get; set; }
        public RelayCommand ShowSplitItemsDialogCommand { get; set; }
        public RelayCommand ShowSplitQtyFormDialogCommand { get; set; }        
        public RelayCommand ShowSplitTargetOrderDialogCommand { get; set; }
        public RelayCommand SelectSplitTargetOrderCommand { get; set; }
        public RelayCommand ProceedSplitOrderItemsCommand { get; set; }
        public RelayCommand SelectPayHeldOrdersByTableCommand { get; set; }
        public RelayCommand SendToKitchenCommand { get; set; }
        public RelayCommand RetrySendToKitchenCommand { get; set; }
        public RelayCommand ShowKitchenDisplayWindowCommand { get; set; }
        public RelayCommand ProceedStartShiftCommand { get; set; }
        public RelayCommand ProceedSendReceiptCommand { get; set; }
        public RelayCommand ProceedSendSMSReceiptCommand { get; set; }
        public RelayCommand OpenCustomerHistoryItemViewCommand { get; set; }
        public RelayCommand CloseCustomerHistoryItemViewCommand { get; set; }
        public RelayCommand PrintCheckCommand { get; set; }
        public RelayCommand PrintReceiptCommand { get; set; }
        public RelayCommand PrintCustomReceiptCommand { get; set; }
        public RelayCommand PrintPaymentQRCodeCommand { get; set; }
        public RelayCommand LoadMoreProductsCommand { get; set; }
        public RelayCommand LoadMoreCustomersCommand { get; set; }
        public RelayCommand ProceedEDCPaymentCommand { get; set; }
        /// <summary>
        /// EDCManager is the one member in this part that is neither a command nor a collection. It
        /// is an ordinary settable property that starts as null and can be replaced or set back to
        /// null at any time, so code that reads it has to handle a null value.
        /// </summary>
        public EDCManager EDCManager { get; set; }
        /// <summary>
        /// The payment commands from here on are declared in Proceed and Check pairs for several
        /// providers. Each pair is two separate properties, so assigning the Proceed command of a
        /// pair leaves its Check command null until it is assigned too.
        /// </summary>
        public RelayCommand ProceedOVOPaymentCommand { get; set; }
        public RelayCommand ProceedTCashPaymentCommand { get; set; }
        public RelayCommand CheckTCashPaymentCommand { get; set; }
        public RelayCommand ProceedOvoQrisPaymentCommand { get; set; }
        public RelayCommand CheckOvoQrisPaymentCommand { get; set; }
        public RelayCommand ProceedJakpreneurPaymentCommand { get; set; }
        public RelayCommand CheckJakpreneurPaymentCommand { get; set; }
        public RelayCommand ProceedEldezaQrisPaymentCommand { get; set; }
        public RelayCommand CheckEldezaQrisPaymentCommand { get; set; }
        public RelayCommand ProceedShopeepayPaymentCommand { get; set; }
        public RelayCommand CheckShopeepayPaymentCommand { get; set; }
        public RelayCommand ProceedDanaPaymentCommand { get; set; }
        public RelayCommand CheckDanaPaymentCommand { get; set; }
        public RelayCommand SelectInAwayOptionCommand { get; set; }
        public RelayCommand ShowRemarkInputDialogCommand { get; set; }
        public RelayCommand SelectCustomerByCodeCommand { get; set; }
        public RelayCommand OTPOptionCommand { get; set; }
        public RelayCommand ShowSendReceiptOptionDialogCommand { get; set; }
        public RelayCommand SelectSendReceiptOptionCommand { get; set; }
        public RelayCommand CloseConfirmCustomerCommand { get; set; }
        public RelayCommand MenuLainCommand { get; set; }
        public RelayCommand AddAddOnCommand { get; set; }
        public RelayCommand MinusAddOnCommand { get; set; }
        public RelayCommand PPOBOptionCommand { get; set; }
        public RelayCommand SelectNominalCommand { get; set; }



        #region Customer Order Command
        /// <summary>
        /// ObservableCollection raises CollectionChanged when items are added, removed, moved or
        /// replaced, so a listener on an existing instance sees edits to its contents. Assigning a
        /// new collection through the setter raises nothing. A listener holding the old instance
        /// keeps seeing the old contents. For example, calling Clear and then Add on the current
        /// instance is reported, but assigning a new ObservableCollection is not.
        /// </summary>
        public ObservableCollection<TransactionDTO> SelfOrderTransactionDTOs { get; set; }
        public ObservableCollection<OrderItemDTO> SelfOrderOrderItemDTOs { get; set; }
        /// <summary>
        /// SendReceiptOptions holds plain strings, so each option is identified only by its text.
        /// Two entries with equal text cannot be told apart by a value comparison, and removing by
        /// value removes only the first match.
        /// </summary>
        public ObservableCollection<string> SendReceiptOptions { get; set; }


        /// <summary>
        /// The self-order commands follow the same rules as the others. Each is null until
        /// assigned, and assigning one does not assign any related command.
        /// </summary>
        public RelayCommand ShowSelfOrderTransactionsViewCommand { get; set; }
        public RelayCommand SelfOrderLoadMoreTransactionsCommand { get; set; }
        public RelayCommand SelfOrderSelectStatusOptionsCommand { get; set; }
        public RelayCommand SelfOrderSearchTransactionCommand { get; set; }
        public RelayCommand SelfOrderShowTransactionDetailCommand { get; set; }
        public RelayCommand SelfOrderSelectTransactionOptionsCommand { get; set; }
        public RelayCommand SelfOrderAcceptOrderCommand { get; set; }
        public RelayCommand SelfOrderProceedCancelOrderCommand { get; set; }
        public RelayCommand SelfOrderReceivePaymentCommand { get; set; }
        public RelayCommand SelfOrderSendToKitchenCommand { get; set; }
        public RelayCommand SelfOrderRetrySendToKitchenCommand { get; set; }
        public RelayCommand SelfOrderSetGetDriverCommand { get; set; }
        public RelayCommand SelectGosendTransactionOptionCommand { get; set; }
        public RelayCommand SelectCancelGosendCommand { get; set; }
        public RelayCommand MinusQtyAddonCommand { get; set; }
        public RelayCommand AddQtyAddonCommand { get; set; }
        public RelayCommand CombineOrderCommand { get; set; }
        /// <summary>
        /// SendingStatusLogDTOs follows the same collection rules as the self-order collections
        /// above. It is null until assigned, and only changes made to the contents of the current
        /// instance reach listeners. Swapping in a new instance does not.
        /// </summary>
        public ObservableCollection<SendingStatusLogDTO> SendingStatusLogDTOs { get; set; }

        #endregion
    }
}
