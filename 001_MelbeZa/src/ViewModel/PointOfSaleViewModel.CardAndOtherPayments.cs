/*
 * Handles the payment step of the point-of-sale screen: sending card charges to a BCA EDC
 * terminal, recording card, credit, split and other payments, then preparing the completed-payment
 * view. Each payment method first rejects a missing order, checks the on-hold deposit rule for
 * deposit orders and awaits BlockPaymentByTime. It then either stores the payment through
 * DataAccess.Instance and calls ShowPaymentCompleted, or opens a loading dialog and starts a
 * background thread that hands the amount to EDCManager with this instance as its EDCDelegate.
 * ShowPaymentCompleted fills the receipt contacts and totals, prints, posts to the customer
 * display and kitchen, and starts the two-stage paged stock sync. The file ends with the
 * supervisor PIN and OTP dialogs, which share SupervisorPINTag and PassKeyPadText.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using PrinterLibrary;
using RestSharp;
using Microsoft.PointOfService;
using MaterialDesignThemes.Wpf;
using System.Text;
using MelbeZa.RestResult;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Threading;
using System.Windows.Threading;
using MessagingToolkit.QRCode.Codec;
using Microsoft.Win32;
using System.Printing;
using System.Linq.Expressions;
using Newtonsoft.Json;
using MelbeZa.Properties;

namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Starts a card charge on the BCA EDC terminal for the confirmed payment mode, including
        /// its extra charge. It only validates and launches the request; nothing is stored here,
        /// and the outcome comes back through the EDCDelegate interface this class implements.
        /// </summary>
        private void ProceedEDCPayment(object parameter)
        {
            // The catch only covers the checks and dialog setup on the calling thread; exceptions
            // raised inside the background thread started below do not reach it.
            try
            {
                if (SalesOrder == null)
                    return;

                // Extra holds JSON; a null or empty string means no extra data, and the deposit
                // rule below is skipped.
                SalesOrderExtra extra = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                // On-hold deposit rule, repeated in each payment method: for a deposit order, the
                // customer's on-hold deposit plus the EarnedAmount of the order item with
                // ProductId 1 must reach Store.OnHoldDepositRate. For example, 20,000 on hold plus
                // 30,000 earned is 50,000, below a rate of 100,000, so the payment is refused.
                if (extra != null && extra.IsDeposit && SelCustomerDetail != null)
                {
                    // Only the first item with ProductId 1 is used; if there is none, the check
                    // passes.
                    SalesOrderItem item = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (item != null)
                    {
                        SalesOrderItemExtra itemExtra = item.Extra != null && item.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra) : null;
                        if (itemExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + itemExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return;
                            }
                        }
                    }
                }

                // Stops a second request while an earlier terminal call is still running, so two
                // sale requests are not sent to the port at once.
                if (IsEDCProcessing)
                {
                    showError(Resources.edc_still_processing_);
                    return;
                }

                if (ConfirmedPaymentMode == null)
                {
                    showError(String.Format(Resources.field_required, Resources.payment_mode));
                    return;
                }

                // An empty port name is treated the same as null: no terminal is configured for
                // this mode.
                if (EDCBCAPortName == null || EDCBCAPortName.Length == 0)
                {
                    showError(Resources.error_edc_not_activated);
                    return;
                }

                // IsEDCProcessing is set before the thread starts, so a repeat click during the
                // request is caught by the check above.
                IsEDCProcessing = true;
                LoadingText = Resources.edc_processing_;

                // The loading dialog cannot be closed by clicking away, which keeps the cashier on
                // this screen until the terminal flow closes it.
                MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                MainViewModel.IsDialogCloseOnClickAway = false;
                MainViewModel.IsDialogOpen = true;

                new Thread(() =>
                {
                    // A background thread does not keep the process alive if the application exits
                    // during a terminal request.
                    Thread.CurrentThread.IsBackground = true;

                    // Clears the split and credit selections and keeps ConfirmedPaymentMode, so
                    // only this flow's mode stays set while the terminal answers.
                    SelPaymentMode1 = null;
                    SelPaymentMode2 = null;
                    SelPrepaymentMode = null;

                    // The port, the delegate and the open call must come before the sale request
                    // so the reply reaches this instance.
                    EDCManager.PortName = EDCBCAPortName;
                    EDCManager.EDCDelegate = this;
                    EDCManager.OpenPort();

                    // The extra charge is rounded down to a whole unit: a rate of 0.025 on a total
                    // of 10,050 gives 251.25, floored to 251, and 10,301 is sent to the terminal.
                    decimal edcCharge = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                    decimal totalAmountPayment = SalesOrder.TotalAmount + edcCharge;
                    EDCManager.SendSaleRequestToEDCBCA(totalAmountPayment);
                }).Start();
            }
            catch (Exception ex)
            {
                // Closes the loading dialog if it was already opened before the failure.
                MainViewModel.IsDialogOpen = false;
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Records a card payment against the confirmed mode without using the terminal, with the
        /// same floored extra charge as ProceedEDCPayment, the typed PaymentRef and the order
        /// notes.
        /// </summary>
        private async void UpdatePaymentCard(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;

                SalesOrderExtra extra = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (extra != null && extra.IsDeposit && SelCustomerDetail != null)
                {
                    SalesOrderItem item = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (item != null)
                    {
                        SalesOrderItemExtra itemExtra = item.Extra != null && item.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra) : null;
                        if (itemExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + itemExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return;
                            }
                        }
                    }
                }

                // BlockPaymentByTime decides itself whether payment is blocked and is expected to
                // tell the user; here a true result just ends the method.
                bool isBlock = await BlockPaymentByTime();
                if (isBlock)
                    return;


                // The stored total is TotalAmount plus the floored charge, matching what
                // ProceedEDCPayment sends to the terminal for the same rate and total.
                decimal edcCharge = Math.Floor(ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount);
                // UpdatePayment returns the stored order, which replaces SalesOrder so
                // ShowPaymentCompleted reads the saved amounts.
                SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, edcCharge, SalesOrder.TotalAmount + edcCharge, PaymentRef, SalesOrder.Notes);

                ShowPaymentCompleted();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Records a credit sale where PrepaymentAmount is paid now through SelPrepaymentMode and
        /// the rest is left on credit under SelPaymentMode and SelPaymentCreditTerm. A null
        /// parameter marks the first attempt, which may route the prepayment to the EDC terminal;
        /// any non-null parameter skips terminal detection and records directly.
        /// </summary>
        private async void UpdatePaymentCredit(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;

                SalesOrderExtra extra = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (extra != null && extra.IsDeposit && SelCustomerDetail != null)
                {
                    SalesOrderItem item = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (item != null)
                    {
                        SalesOrderItemExtra itemExtra = item.Extra != null && item.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra) : null;
                        if (itemExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + itemExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return;
                            }
                        }
                    }
                }


                // The prepayment may equal but not exceed the order total; a zero prepayment
                // passes this check.
                if (PrepaymentAmount > SalesOrder.TotalAmount)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }

                bool isBlock = await BlockPaymentByTime();
                if (isBlock)
                    return;

                if (parameter == null)
                {
                    // Reset so a port left over from an earlier mode cannot trigger the terminal
                    // for this one.
                    EDCBCAPortName = null;
                    if (SelPrepaymentMode.Extra != null && SelPrepaymentMode.Extra.Length > 0)
                    {
                        PaymentModeExtra paymentModeExtra = JsonConvert.DeserializeObject<PaymentModeExtra>(SelPrepaymentMode.Extra);
                        if (paymentModeExtra.EDC != null && paymentModeExtra.EDC.Length > 0)
                        {
                            // The EDC setting is pipe-separated: an entry "BCA|X" uses terminal
                            // type BCA on port X. Only the BCA type is recognised here.
                            string[] edcparam = paymentModeExtra.EDC.Split(new Char[] { '|' });
                            if (edcparam[0].Equals("BCA"))
                                EDCBCAPortName = edcparam[1];
                        }
                    }

                    // Unlike the split payment flow, no activation flag is checked here: any BCA
                    // port sends the prepayment to the terminal.
                    if (EDCBCAPortName != null)
                    {
                        IsEDCProcessing = true;
                        LoadingText = Resources.edc_processing_;

                        MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                        MainViewModel.IsDialogCloseOnClickAway = false;
                        MainViewModel.IsDialogOpen = true;

                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;

                            // Keeps only SelPrepaymentMode set, so the terminal reply can be
                            // matched to the credit flow; the terminal is charged PrepaymentAmount
                            // only, with no extra charge.
                            ConfirmedPaymentMode = null;
                            SelPaymentMode1 = null;
                            SelPaymentMode2 = null;

                            EDCManager.PortName = EDCBCAPortName;
                            EDCManager.EDCDelegate = this;
                            EDCManager.OpenPort();
                            EDCManager.SendSaleRequestToEDCBCA(PrepaymentAmount);
                        }).Start();

                        // Recording is left to the terminal flow; the direct recording below is
                        // not reached on this path.
                        return;
                    }
                }

                // Deposit prepayment, type "DE", is checked against the customer's balance fetched
                // for the order's customer id, and only when deposits are enabled for the store.
                if (Store.DepositActivated && SelPrepaymentMode.PaymentTypeId == "DE")
                {
                    decimal total_deposit_balance = await (customerBalanceDeposit(SalesOrder.CustomerId.ToString()));
                    if (PrepaymentAmount > total_deposit_balance)
                    {
                        showError(Resources.error_deposit_balance_zero);
                        return;
                    }
                }

                // With balance checking on, the whole validation and recording are handed to
                // ValidateAndProcessCreditPayment, and ShowPaymentCompleted is not called from
                // here.
                if (Store.CreditPaymentCheckBalance)
                {
                    ValidateAndProcessCreditPayment();
                }
                else
                {
                    // Stores the prepayment part and the credit part together with the credit
                    // term's day count and due date; the returned order replaces SalesOrder.
                    SalesOrder = DataAccess.Instance.UpdateCreditPayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SelPrepaymentMode.Id, SelPrepaymentMode.Name, PrepaymentAmount, PaymentRef, SelPaymentMode.Id, SelPaymentMode.Name, SalesOrder.TotalAmount, SelPaymentCreditTerm.Days, SelPaymentCreditTerm.DueDate, PaymentNotes);

                    ShowPaymentCompleted();
                }
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the text is null, empty or not a number under the
        /// current culture, so callers can report a bad amount with HasValue.
        /// </summary>
        private Nullable<decimal> CekInput(string str)
        {
            try
            {
                return decimal.Parse(str);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Records a payment split across SelPaymentMode1 and SelPaymentMode2, whose two amounts
        /// must add up exactly to the order total. If either mode is a BCA EDC mode on the first
        /// attempt, where the parameter is null, that part is sent to the terminal instead of being
        /// recorded here.
        /// </summary>
        private async void UpdatePaymentDual(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;

                // Only the first amount is parsed from text; PaymentAmount2 is already a number,
                // and an invalid first entry leaves PaymentAmount1 at its previous value.
                Nullable<decimal> amount1 = CekInput(PaymentAmount1Text);
                if (!amount1.HasValue)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }
                PaymentAmount1 = amount1.Value;

                if (PaymentAmount1 < 0)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }

                if (PaymentAmount2 < 0)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }

                // Exact match is required: with a total of 100,000, amounts of 60,000 and 40,000
                // pass, while 60,000 and 50,000 are refused as overpayment instead of producing
                // change.
                decimal amountAllPayment = PaymentAmount1 + PaymentAmount2;
                if (SalesOrder.TotalAmount != amountAllPayment)
                {
                    showError(Resources.incorrect_payment_amount);
                    return;
                }

                SalesOrderExtra extra = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (extra != null && extra.IsDeposit && SelCustomerDetail != null)
                {
                    SalesOrderItem item = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (item != null)
                    {
                        SalesOrderItemExtra itemExtra = item.Extra != null && item.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra) : null;
                        if (itemExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + itemExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return;
                            }
                        }
                    }
                }

                bool isBlock = await BlockPaymentByTime();
                if (isBlock)
                    return;

                if (parameter == null)
                {
                    decimal edcPaymentAmount = 0;

                    EDCBCAPortName = null;
                    // The first mode is checked first, so when both modes are BCA EDC modes, only
                    // the first amount goes to the terminal.
                    if (SelPaymentMode1.Extra != null && SelPaymentMode1.Extra.Length > 0)
                    {
                        PaymentModeExtra paymentModeExtra = JsonConvert.DeserializeObject<PaymentModeExtra>(SelPaymentMode1.Extra);
                        if (paymentModeExtra.EDC != null && paymentModeExtra.EDC.Length > 0)
                        {
                            string[] edcparam = paymentModeExtra.EDC.Split(new Char[] { '|' });
                            if (edcparam[0].Equals("BCA"))
                            {
                                EDCBCAPortName = edcparam[1];
                                edcPaymentAmount = PaymentAmount1;
                                // DualPaymentEDCBCAIndex records which of the two parts the
                                // terminal is charging.
                                DualPaymentEDCBCAIndex = 1;
                            }
                        }
                    }

                    if (EDCBCAPortName == null)
                    {
                        if (SelPaymentMode2.Extra != null && SelPaymentMode2.Extra.Length > 0)
                        {
                            PaymentModeExtra paymentModeExtra = JsonConvert.DeserializeObject<PaymentModeExtra>(SelPaymentMode2.Extra);
                            if (paymentModeExtra.EDC != null && paymentModeExtra.EDC.Length > 0)
                            {
                                string[] edcparam = paymentModeExtra.EDC.Split(new Char[] { '|' });
                                if (edcparam[0].Equals("BCA"))
                                {
                                    EDCBCAPortName = edcparam[1];
                                    edcPaymentAmount = PaymentAmount2;
                                    DualPaymentEDCBCAIndex = 2;
                                    // Only the second-mode branch sets EDCActivated from the third
                                    // field, so "BCA|X|1" activates it. For the first mode,
                                    // whatever value EDCActivated already holds decides, and a
                                    // second-mode entry with only two fields would throw when the
                                    // third field is read.
                                    EDCActivated = edcparam[2] == "1";
                                }
                            }
                        }
                    }

                    // When a port is found but EDCActivated is false, the method falls through and
                    // records both parts directly without the terminal.
                    if (EDCBCAPortName != null && EDCActivated)
                    {
                        IsEDCProcessing = true;
                        LoadingText = Resources.edc_processing_;

                        MainViewModel.DialogView = new LoadingDialogView { DataContext = this };
                        MainViewModel.IsDialogCloseOnClickAway = false;
                        MainViewModel.IsDialogOpen = true;

                        new Thread(() =>
                        {
                            Thread.CurrentThread.IsBackground = true;

                            // Keeps only SelPaymentMode1 and SelPaymentMode2 set for the terminal
                            // reply; only the EDC part of the split is sent.
                            ConfirmedPaymentMode = null;
                            SelPrepaymentMode = null;

                            EDCManager.PortName = EDCBCAPortName;
                            EDCManager.EDCDelegate = this;
                            EDCManager.OpenPort();
                            EDCManager.SendSaleRequestToEDCBCA(edcPaymentAmount);
                        }).Start();

                        return;
                    }
                }

                // When either part is paid from deposit, the balance use is written into the
                // order's extra JSON before saving. If both modes are deposit, only the first
                // branch runs.
                if (SelPaymentMode1.PaymentTypeId.Equals("DE"))
                {
                    if (PaymentAmount1 > SalesOrder.TotalAmount)
                    {
                        showError(Resources.error_deposit_payment_exceed);
                        return;
                    }

                    // Reads CustomerDepositBalance as already loaded; no fresh balance is fetched
                    // in this method.
                    if (PaymentAmount1 > CustomerDepositBalance)
                    {
                        showError(Resources.error_deposit_balance_zero);
                        return;
                    }

                    // This deserializes SalesOrder.Extra without a null check, so a deposit split
                    // on an order with no extra JSON fails here and is reported by the catch.
                    SalesOrderExtra salesorderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra);
                    salesorderExtra.IsDeposit = true;
                    // The summary keeps the balance before, the amount used and the remainder: a
                    // balance of 75,000 with 60,000 used leaves 15,000.
                    salesorderExtra.DepositSummaryConverter = salesorderExtra.DepositSummaryAdd(CustomerDepositBalance, PaymentAmount1, (CustomerDepositBalance - PaymentAmount1));
                    // Written back into SalesOrder.Extra so UpdateDualPayment stores the deposit
                    // details with the order.
                    SalesOrder.Extra = JsonConvert.SerializeObject(salesorderExtra, Newtonsoft.Json.Formatting.None);
                }
                else if (SelPaymentMode2.PaymentTypeId.Equals("DE"))
                {
                    if (PaymentAmount1 > SalesOrder.TotalAmount)
                    {
                        showError(Resources.error_deposit_payment_exceed);
                        return;
                    }

                    if (PaymentAmount2 > CustomerDepositBalance)
                    {
                        showError(Resources.error_deposit_balance_zero);
                        return;
                    }

                    SalesOrderExtra salesorderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra);
                    salesorderExtra.IsDeposit = true;
                    salesorderExtra.DepositSummaryConverter = salesorderExtra.DepositSummaryAdd(CustomerDepositBalance, PaymentAmount2, (CustomerDepositBalance - PaymentAmount2));
                    SalesOrder.Extra = JsonConvert.SerializeObject(salesorderExtra, Newtonsoft.Json.Formatting.None);
                }

                // The second amount is passed as total minus the first amount rather than
                // PaymentAmount2; the two are equal after the sum check above.
                SalesOrder = DataAccess.Instance.UpdateDualPayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, SelPaymentMode1.Id, SelPaymentMode1.Name, PaymentAmount1, PaymentRef1, SelPaymentMode2.Id, SelPaymentMode2.Name, (SalesOrder.TotalAmount - PaymentAmount1), PaymentRef2, SalesOrder.Notes);

                ShowPaymentCompleted();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Records a payment with the confirmed non-card mode, with no payment reference and with
        /// PaymentNotes as the notes.
        /// </summary>
        private async void UpdatePaymentOther(object parameter)
        {
            try
            {
                if (SalesOrder == null)
                    return;
                SalesOrderExtra extra = SalesOrder.Extra != null && SalesOrder.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderExtra>(SalesOrder.Extra) : null;
                if (extra != null && extra.IsDeposit && SelCustomerDetail != null)
                {
                    SalesOrderItem item = SalesOrder.OrderItems.Where(x => x.ProductId == 1).FirstOrDefault();
                    if (item != null)
                    {
                        SalesOrderItemExtra itemExtra = item.Extra != null && item.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra) : null;
                        if (itemExtra != null)
                        {
                            if (SelCustomerDetail.OnHoldDeposit + itemExtra.EarnedAmount < Store.OnHoldDepositRate)
                            {
                                showError(String.Format(Resources.on_hold_deposit_error, NumberFormat.ToString3(Store.OnHoldDepositRate)));
                                return;
                            }
                        }
                    }
                }

                bool isBlock = await BlockPaymentByTime();
                if (isBlock)
                    return;

                // Unlike the card methods, the charge here is not floored, so a rate of 0.025 on
                // 10,050 stores 251.25.
                decimal edcCharge = ConfirmedPaymentMode.ExtraChargeRate * SalesOrder.TotalAmount;
                SalesOrder = DataAccess.Instance.UpdatePayment(Store, User, MacAddress.GetPCUniqueNo(), SalesOrder, ConfirmedPaymentMode.Id, ConfirmedPaymentMode.Name, ConfirmedPaymentMode.ExtraChargeRate, edcCharge, SalesOrder.TotalAmount + edcCharge, "", PaymentNotes);

                ShowPaymentCompleted();
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Moves the screen to the completed-payment state for the just-stored SalesOrder and
        /// starts all work that follows a payment: receipt contacts, totals, printing, customer
        /// display, kitchen posting and stock sync. Every payment path that records directly ends
        /// here.
        /// </summary>
        private void ShowPaymentCompleted()
        {
            try
            {
                // Stops the countdown and drops the payment QR text so neither stays active for
                // the finished order.
                StopCountDown();

                PaymentQRString = null;

                // Exactly one panel is left open: the completed view. The others are closed so
                // they do not stay above it.
                IsOpenPaymentCompletedView = true;
                IsOpenPaymentModesView = false;
                IsOpenDiscountPadView = false;
                IsOpenOrderItemView = false;
                IsOpenCustomerView = false;

                LoadProducts(true, true);

                // Cleared first so contacts from the previous order never carry over when this
                // order has no customer or the lookup finds nothing.
                ReceiptEmail = null;
                ReceiptMobile = null;

                IsViewPrinting = true;
                IsViewCustomPrinting = true;

                if (SalesOrder.CustomerId > 0)
                {
                    Customer customer = DataAccess.Instance.GetCustomerById(SalesOrder.CustomerId);
                    if (customer != null)
                    {
                        ReceiptEmail = customer.Email;
                        ReceiptMobile = customer.Phone;
                    }

                    // The shipping phone is used only when the customer record cannot be found; a
                    // found customer with no phone still leaves ReceiptMobile from that record.
                    bool isShippingPhone = !string.IsNullOrEmpty(SalesOrder.ShippingPhone);

                    if (customer == null && isShippingPhone)
                    {
                        ReceiptMobile = SalesOrder.ShippingPhone;
                    }
                }

                // A due date on or after the order date marks a credit sale. The view then shows
                // the amount paid now and the credit part: a total of 500,000 with a credit amount
                // of 300,000 shows 200,000 under the mode name and 300,000 under the prepayment
                // title.
                if (SalesOrder.PaymentDueDate >= SalesOrder.OrderDate)
                {
                    PaymentCompletedTotalPaidTitle = SalesOrder.PaymentModeName;
                    PaymentCompletedChangeDueTitle = Resources.prepayment;
                    PaymentCompletedTotalPaidAmount = NumberFormat.ToString(SalesOrder.TotalAmount - SalesOrder.CreditPaymentAmount);
                    PaymentCompletedChangeDueAmount = NumberFormat.ToString(SalesOrder.CreditPaymentAmount);
                }
                else
                {
                    // For a sale paid in full, the tendered amount and the change are shown
                    // instead.
                    PaymentCompletedTotalPaidTitle = Resources.total_paid;
                    PaymentCompletedChangeDueTitle = Resources.change_due;
                    PaymentCompletedTotalPaidAmount = NumberFormat.ToString(SalesOrder.TenderedAmount);
                    PaymentCompletedChangeDueAmount = NumberFormat.ToString(SalesOrder.ChangeAmount);
                }

                PrinterSetting printer = Utility.GetLabelPrinter(ActivePrinters);
                if (printer != null)
                {
                    // A label printer, if any, gets a print queue entry saved for it; only the
                    // cashier printer is printed to directly.
                    DataAccess.Instance.SavePrinterSettingExtraQueue(printer);
                }

                PrinterSetting cashierPrinter = Utility.GetAutoCashierPrinter(ActivePrinters);
                if (cashierPrinter != null)
                {
                    // Markers in the printer name control the view: "[1PR]" hides the normal print
                    // option, and "[1PRC]" or ReceiptCustomWin being off hides the custom print
                    // option.
                    if (cashierPrinter.Name.Contains("[1PR]"))
                    {
                        IsViewPrinting = false;
                    }

                    if (cashierPrinter.Name.Contains("[1PRC]") || !Store.ReceiptCustomWin)
                    {
                        IsViewCustomPrinting = false;
                    }
                    else
                    {
                        IsViewCustomPrinting = true;
                    }

                    // The receipt is printed automatically only when an auto cashier printer is
                    // active; otherwise the print flags set above stay true.
                    PrintReceipt(cashierPrinter);
                }

                // Cleared after the totals and receipt have used it, so the next order starts
                // without a confirmed mode.
                ConfirmedPaymentMode = null;

                PostingToCustDisplay();

                // Orders with an OrderFrom source go to the kitchen only through the local server
                // and never use the kitchen printers below.
                if (!string.IsNullOrEmpty(SalesOrder?.ExtraDeserialize?.OrderFrom))
                {
                    // Dispatcher.Invoke runs the posting on the UI thread and waits for it to
                    // finish.
                    if (StoreInfo.LocalServerActivated)
                        App.Current.Dispatcher.Invoke(() => { PostingToKitchen(); });
                }
                else if (Store.RestoMode)
                {
                    // In bill-before-meal mode the kitchen ticket is printed now, on every kitchen
                    // printer, because the bill is settled before the food is made.
                    if (Store.BillBeforeMeal)
                    {
                        // IsPrinting is reset before sending so the kitchen send is not blocked by
                        // an earlier print flag.
                        IsPrinting = false;
                        foreach (PrinterSetting printerSetting in KitchenPrinters)
                        {
                            printerSetting.IsSelected = true;
                        }
                        SendToKitchen("1");
                    }
                    else if (StoreInfo.LocalServerActivated)
                        App.Current.Dispatcher.Invoke(() => { PostingToKitchen(); });
                }

                // Stock is refreshed only when the store has at least one product with inventory
                // tracking; the sync starts from page 1 with the stored sync time.
                if (Store != null && DataAccess.Instance.HasProductTrackInventory(Store.Id))
                    SyncProductStock(1, null);

                // UPDATE SEARCH CUSTOMER
                if (IsSearchCustomerOnline)
                    SearchCustomer(SalesOrder.CustomerName, 1);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Downloads product stock changes page by page and stores each page locally, then starts
        /// the variant stock sync once the last page is done. Every exception is swallowed, so a
        /// failed sync just stops quietly.
        /// </summary>
        private async void SyncProductStock(int page, string lastSyncTime)
        {
            try
            {
                if (Store == null)
                    return;

                string lsync = lastSyncTime;
                // A null time means the first page: it loads the stored sync time, and later pages
                // receive that same value so all pages use one baseline.
                if (lsync == null)
                {
                    lsync = DataAccess.Instance.GetProductStockSyncTime(Store.Id);
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("product/stock/sync"), Method.POST);

                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());
                // The request is awaited, but the recursive calls below are not, so this method
                // returns before the next page or the variant sync has finished.
                IRestResponse response = await client.ExecuteTaskAsync(request);
                SyncResult<StockSyncDTO> result = JsonConvert.DeserializeObject<SyncResult<StockSyncDTO>>(response.Content);
                // An empty or unreadable body gives null and ends the sync, without the variant
                // stage.
                if (result == null)
                    return;

                if (result.Data != null)
                {
                    // Each page is saved with the server's LastSync, which becomes the stored time
                    // for the next sync.
                    DataAccess.Instance.SaveProductStocks(Store.Id, result.Data, result.LastSync);
                }

                // Pages are numbered from 1: with CurrentPage 2 and LastPage 3 one more page is
                // fetched, and at 3 of 3 the variant sync begins.
                if (result.CurrentPage < result.LastPage)
                {
                    SyncProductStock(page + 1, lsync);
                    return;
                }

                SyncProductVariantStock(1, null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Second stage of the stock sync, with the same paging and sync time handling as
        /// SyncProductStock but for product variants; it starts nothing after its last page.
        /// </summary>
        private async void SyncProductVariantStock(int page, string lastSyncTime)
        {
            try
            {
                if (Store == null)
                    return;

                string lsync = lastSyncTime;
                if (lsync == null)
                {
                    lsync = DataAccess.Instance.GetProductVariantStockSyncTime(Store.Id);
                }

                var client = new RestClient(GlobalVars.GetApiUrlV4(Store.UrlId));
                var request = new RestRequest(GlobalVars.GetApiUrlPathV4("productvariant/stock/sync"), Method.POST);

                request.AddHeader("authorization", "Bearer " + DataAccess.Instance.Token.AccessToken);
                request.AddParameter("uid", User.Id);
                request.AddParameter("page", page);
                request.AddParameter("lsync", lsync);
                request.AddParameter("device_id", MacAddress.GetPCUniqueNo());

                var theResponse = await client.ExecuteTaskAsync(request);
                var res = theResponse.Content;
                // A body containing a "class" key is treated as an error reply and ends the sync
                // before deserializing.
                if (res.Contains("\"class\":"))
                {
                    return;
                }

                SyncResult<StockSyncDTO> result = JsonConvert.DeserializeObject<SyncResult<StockSyncDTO>>(res);
                if (result == null)
                    return;

                // A result with its Error set is ignored, and no data from it is saved.
                if (result.Error != null)
                {
                    return;
                }

                if (result.Data != null)
                {
                    DataAccess.Instance.SaveProductVariantStocks(Store.Id, result.Data, result.LastSync);
                }

                if (result.CurrentPage < result.LastPage)
                {
                    SyncProductVariantStock(page + 1, lsync);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the supervisor PIN dialog. The tag is kept in SupervisorPINTag so the PIN handler
        /// knows which action asked for approval, and the earlier entry is cleared.
        /// </summary>
        private void ShowSupervisorPINDialog(int tag)
        {
            SupervisorPINTag = tag;
            PassKeyPadText = null;

            MainViewModel.DialogView = new SupervisorPINDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        /// <summary>
        /// Opens the OTP dialog for the first cashier whose role contains "SP" or "OW", after
        /// storing the tag and header.
        /// </summary>
        private void ShowSupervisorOTPDialog(int tag, string strheader)
        {
            SupervisorPINTag = tag;
            PassKeyPadText = null;
            StrOTPHeader = strheader;

            List<Cashier> cashier = JsonConvert.DeserializeObject<List<Cashier>>(Store.Cashiers);

            // First throws when no cashier matches, and there is no catch in this method, so the
            // exception goes to the caller.
            Cashier spv = cashier.Where(x => x.RoleId.Contains("SP") || x.RoleId.Contains("OW")).First();
            SetSupervisorOTP(spv);

            MainViewModel.DialogView = new OTPDialogView { DataContext = this };
            MainViewModel.IsDialogOpen = true;
            MainViewModel.IsDialogCloseOnClickAway = true;
        }

        private void SetSupervisorOTP(Cashier spv)
        {
            // The role label comes from a resource named "role_" plus the role id with spaces
            // trimmed; a missing resource gives null, which shows as empty text.
            UserSPV = string.Format("{0} ({1})", spv.Name, Properties.Resources.ResourceManager.GetString(string.Format("role_{0}", spv.RoleId.Trim(' '))));
            // A null email is shown as an empty string.
            UserSPVEmail = spv.Email == null ? "" : spv.Email;
        }

        /// <summary>
        /// Handles the OTP dialog buttons: "PASSKEY" switches to the PIN dialog with the same tag,
        /// "VALIDATE" shows the invalid OTP message, and any other value does nothing.
        /// </summary>
        private void OTPOption(object parameter)
        {
            switch ((string)parameter)
            {
                case "PASSKEY":
                    // The OTP dialog is closed before the PIN dialog replaces it as the main
                    // dialog view.
                    MainViewModel.IsDialogOpen = false;
                    ShowSupervisorPINDialog(SupervisorPINTag);
                    break;
                case "VALIDATE":
                    showError(Resources.invalid_otp);
                    break;
            }
        }
    }
}
