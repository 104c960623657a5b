/*
 * Builds display rows for a transaction list from sales orders and sales returns. Each static
 * factory copies the id, number and time text, then fills ItemsInfo, PaymentInfo, hex foreground
 * strings and an icon path. The source record is kept in SalesOrder or SalesReturn, so
 * IsSalesOrder and IsSalesReturn tell which kind a row holds. Local rows list their items, while
 * online and self-order rows show a cashier or remark and the customer instead. In the order
 * factories the payment text is built in stages, and later stages replace earlier text, so the
 * order of the status, due-date and customer steps decides what is shown.
 */
using Newtonsoft.Json;
using MelbeZa.Helper;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelbeZa.Model
{
    public class TransactionDTO
    {
        /// <summary>
        /// The id is a string copied from the order's or return's Id.
        /// </summary>
        public String Id { get; set; }

        /// <summary>
        /// Preformatted time text: orders use FTimeInfoLong, and returns format ReturnTime as "dd
        /// MMM yyyy HH:mm".
        /// </summary>
        public String TimeInfo { get; set; }
        public String TransactionNo { get; set; }
        /// <summary>
        /// Hex colour for the transaction number. The local factories choose it from Posted, and
        /// the online and self-order factories always use "#212121".
        /// </summary>
        public string TransactionForeground { get; set; }

        public String ItemsInfo { get; set; }
        public String PaymentInfo { get; set; }

        public string PaymentForeground { get; set; }

        public String Icon { get; set; }

        /// <summary>
        /// Each factory sets exactly one of SalesOrder and SalesReturn; the other stays null.
        /// </summary>
        public SalesOrder SalesOrder { get; set; } = null;
        public SalesReturn SalesReturn { get; set; } = null;


        /// <summary>
        /// A fresh DTO with neither record set reports false for both IsSalesOrder and
        /// IsSalesReturn.
        /// </summary>
        public bool IsSalesOrder
        {
            get
            {
                return SalesOrder != null;
            }
        }

        public bool IsSalesReturn
        {
            get
            {
                return SalesReturn != null;
            }
        }


        /// <summary>
        /// Builds a row for a local sales order. store supplies HideClosingExpectedAmount, and a
        /// non-null paymentMode with a positive Id chooses the icon. Status must be non-null,
        /// because it is compared with Equals without a default.
        /// </summary>
        public static TransactionDTO FromSalesOrder(Store store, PaymentMode paymentMode, SalesOrder salesOrder)
        {
            TransactionDTO transactionDTO = new TransactionDTO()
            {
                Id = salesOrder.Id,
                TransactionNo = salesOrder.OrderNo,
                TimeInfo = salesOrder.FTimeInfoLong,
                SalesOrder = salesOrder
            };

            // Posted orders use "#212121" and unposted ones "#FF6F00", so unposted rows are drawn
            // differently.
            if (salesOrder.Posted)
            {
                transactionDTO.TransactionForeground = "#212121";
            }
            else
            {
                transactionDTO.TransactionForeground = "#FF6F00";
            }

            #region Item Info
            List<String> itemsInfo = new List<string>();
            // Each item becomes "{qty}x {name}" without its variant name; an order with no items
            // gives an empty ItemsInfo.
            foreach (var orderItem in salesOrder.OrderItems)
            {
                itemsInfo.Add(String.Format("{0}x {1}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName));
            }
            transactionDTO.ItemsInfo = String.Join(", ", itemsInfo);
            #endregion

            #region Payment Info
            String paymentInfo;
            // When the store hides expected amounts, only the payment mode name is shown, with no
            // total.
            if (store.HideClosingExpectedAmount)
            {
                paymentInfo = String.Format("{0}", salesOrder.PaymentModeName);
            }
            else
            {
                // A zero PaymentModeId2 means a single payment mode. Otherwise both mode names are
                // joined with " + ", so a total of 50 paid with modes A and B reads "50 - A + B"
                // when NumberFormat renders 50 as "50".
                if (salesOrder.PaymentModeId2 == 0)
                {
                    paymentInfo = String.Format("{0} - {1}",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName);
                }
                else
                {
                    paymentInfo = String.Format("{0} - {1} + {2}",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName,
                        salesOrder.PaymentModeName2);
                }
            }

            // Default colour; the overdue check and the voided or merged statuses below may change
            // it.
            transactionDTO.PaymentForeground = "#212121";

            var paymentDueDate = salesOrder.PaymentDueDate;
            // A due date on or after the order date marks a credit sale. This block replaces the
            // text built above, including the hidden-amount form, with the total and mode name.
            if (salesOrder.PaymentDueDate.Equals(salesOrder.OrderDate) || salesOrder.PaymentDueDate > salesOrder.OrderDate)
            {
                // The due date is shown while the total exceeds CreditPaymentAmount. For example,
                // a total of 100 with 40 paid on credit shows ", due" plus the date, and full
                // payment shows the paid label instead.
                if (salesOrder.TotalAmount > salesOrder.CreditPaymentAmount)
                {
                    paymentInfo = String.Format("{0} - {1}, due {2}",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName,
                        salesOrder.PaymentDueDate.ToString("dd MMM yyyy"));

                    // DateTime.Today is midnight, so a due date falling at any time today is not
                    // yet treated as overdue.
                    if (salesOrder.PaymentDueDate < DateTime.Today)
                    {
                        transactionDTO.PaymentForeground = "#FF6F00";
                    }
                }
                else
                {
                    paymentInfo = String.Format("{0} - {1} ({2})",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName,
                        Properties.Resources.paid);
                }
            }

            // The customer name is appended in parentheses to whichever text the steps above
            // produced.
            if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
            {
                paymentInfo = String.Format("{0} ({1})",
                    paymentInfo,
                    salesOrder.CustomerName);
            }

            #endregion

            #region Status
            // Statuses "X" and "Y" discard everything above, including the customer suffix, and
            // show only the total with the voided or merged label in "#D32F2F".
            if (salesOrder.Status.Equals("X"))
            {
                paymentInfo = String.Format("{0} ({1})", NumberFormat.ToString(salesOrder.TotalAmount), Properties.Resources.voided);
                transactionDTO.PaymentForeground = "#D32F2F";
            } else if (salesOrder.Status.Equals("Y"))
            {
                paymentInfo = String.Format("{0} ({1})", NumberFormat.ToString(salesOrder.TotalAmount), Properties.Resources.merged_into_one_order);
                transactionDTO.PaymentForeground = "#D32F2F";
            }
            #endregion

            transactionDTO.PaymentInfo = paymentInfo;


            #region Payment Mode Icon
            // The icon path is built from the lowercased PaymentTypeId, so "XY" gives
            // "Images/ic_payment_mode_xy.png". Without a payment mode, voided or merged orders get
            // the none icon and all others the ct icon.
            if(paymentMode != null && paymentMode.Id > 0)
            {
                transactionDTO.Icon = String.Format("Images/ic_payment_mode_{0}.png", paymentMode.PaymentTypeId.ToLower());
            }else if(salesOrder.Status.Equals("X") || salesOrder.Status.Equals("Y"))
            {
                transactionDTO.Icon = "Images/ic_payment_none.png";
            } else
            {
                transactionDTO.Icon = "Images/ic_payment_mode_ct.png";
            }
            #endregion

            return transactionDTO;
        }


        /// <summary>
        /// Builds a row for a local sales return. PaymentInfo pairs the refunded total with the
        /// OrderNo the return refers to. There is no status or due-date handling, and the icon is
        /// always the refund image.
        /// </summary>
        public static TransactionDTO FromSalesReturn(Store store, SalesReturn salesReturn)
        {
            TransactionDTO transactionDTO = new TransactionDTO()
            {
                Id = salesReturn.Id,
                TransactionNo = salesReturn.ReturnNo,
                TimeInfo = salesReturn.ReturnTime.ToString("dd MMM yyyy HH:mm"),
                SalesReturn = salesReturn
            };

            // Uses the same Posted rule as local orders.
            if (salesReturn.Posted)
            {
                transactionDTO.TransactionForeground = "#212121";
            }
            else
            {
                transactionDTO.TransactionForeground = "#FF6F00";
            }

            transactionDTO.PaymentForeground = "#212121";


            #region Item Info
            List<String> itemsInfo = new List<string>();
            foreach (SalesReturnItem returnItem in salesReturn.ReturnItems)
            {
                itemsInfo.Add(String.Format("{0}x {1}", NumberFormat.ToString(returnItem.Qty), returnItem.ItemName));
            }
            transactionDTO.ItemsInfo = String.Join(", ", itemsInfo);
            #endregion

            transactionDTO.PaymentInfo = String.Format("{0} - {1}", NumberFormat.ToString(salesReturn.TotalAmount), salesReturn.OrderNo);

            transactionDTO.Icon = "Images/ic_payment_refund.png";

            return transactionDTO;
        }


        /// <summary>
        /// Builds a row for an online sales order. Unlike FromSalesOrder, ItemsInfo names the
        /// cashier and customer instead of the items, and status labels are appended rather than
        /// replacing the text.
        /// </summary>
        public static TransactionDTO FromOnlineSalesOrder(Store store, PaymentMode paymentMode, SalesOrder salesOrder)
        {
            TransactionDTO transactionDTO = new TransactionDTO()
            {
                Id = salesOrder.Id,
                TransactionNo = salesOrder.OrderNo,
                TimeInfo = salesOrder.FTimeInfoLong,
                SalesOrder = salesOrder
            };

            // The number colour is fixed here; Posted is not consulted.
            transactionDTO.TransactionForeground = "#212121";


            #region Item Info
            // "ONLINE" is shown when the order has no cashier name.
            String server = "ONLINE";

            if(salesOrder.CashierName != null && salesOrder.CashierName.Length > 0)
            {
                server = salesOrder.CashierName;
            }

            // With cashier "K" and customer "C", ItemsInfo reads "K | Customer : C"; without a
            // customer it is only the cashier or "ONLINE".
            if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
            {
                transactionDTO.ItemsInfo = String.Format("{0} | Customer : {1}",
                    server, salesOrder.CustomerName);
            }
            else
            {
                transactionDTO.ItemsInfo = server;
            }
            #endregion

            // Built the same way as in FromSalesOrder.
            String paymentInfo;
            if (store.HideClosingExpectedAmount)
            {
                paymentInfo = String.Format("{0}", salesOrder.PaymentModeName);
            }
            else
            {
                if (salesOrder.PaymentModeId2 == 0)
                {
                    paymentInfo = String.Format("{0} - {1}",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName);
                }
                else
                {
                    paymentInfo = String.Format("{0} - {1} + {2}",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName,
                        salesOrder.PaymentModeName2);
                }
            }

            #region Status
            // A null status is written back to the passed order as "A", so it stays on that
            // SalesOrder, and the Equals calls below and the icon check never see null.
            if(salesOrder.Status == null)
            {
                salesOrder.Status = "A";
            }

            // Each known status appends an uppercase label and sets the payment colour. Other
            // values, including "Y", leave the text unchanged and PaymentForeground still null at
            // this point.
            if (salesOrder.Status.Equals("X"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "VOIDED");
                transactionDTO.PaymentForeground = "#b71c1c";
            }else if (salesOrder.Status.Equals("P"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "PENDING");
                transactionDTO.PaymentForeground = "#FFA000";
            }
            else if (salesOrder.Status.Equals("A"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "CONFIRMED");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("S"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "SHIPPING");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("T"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "SHIPPED");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("R"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "RECEIVED");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("Z"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "COMPLETED");
                transactionDTO.PaymentForeground = "#4CAF50";
            }
            #endregion

            // This runs after the status step, so for a credit sale it replaces the status label
            // with the due or paid text. Only an overdue balance changes the colour here, to
            // "#FF6F00".
            var paymentDueDate = salesOrder.PaymentDueDate;
            if (salesOrder.PaymentDueDate.Equals(salesOrder.OrderDate) || salesOrder.PaymentDueDate > salesOrder.OrderDate)
            {
                if (salesOrder.TotalAmount > salesOrder.CreditPaymentAmount)
                {
                    paymentInfo = String.Format("{0} - {1}, due {2}",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName,
                        salesOrder.PaymentDueDate.ToString("dd MMM yyyy"));

                    if (salesOrder.PaymentDueDate < DateTime.Today)
                    {
                        transactionDTO.PaymentForeground = "#FF6F00";
                    }
                }
                else
                {
                    paymentInfo = String.Format("{0} - {1} ({2})",
                        NumberFormat.ToString(salesOrder.TotalAmount),
                        salesOrder.PaymentModeName,
                        Properties.Resources.paid);
                }
            }

            // No customer suffix is added here, because the customer is already in ItemsInfo.
            transactionDTO.PaymentInfo = paymentInfo;

            #region Payment Mode Icon
            // Uses the same icon rule as FromSalesOrder.
            if (paymentMode != null && paymentMode.Id > 0)
            {
                transactionDTO.Icon = String.Format("Images/ic_payment_mode_{0}.png", paymentMode.PaymentTypeId.ToLower());
            }
            else if (salesOrder.Status.Equals("X") || salesOrder.Status.Equals("Y"))
            {
                transactionDTO.Icon = "Images/ic_payment_none.png";

            }
            else
            {
                transactionDTO.Icon = "Images/ic_payment_mode_ct.png";
            }
            #endregion

            return transactionDTO;
        }


        /// <summary>
        /// Builds a row for an online sales return. ItemsInfo uses the cashier and customer as for
        /// online orders, and the payment text, colour and refund icon match FromSalesReturn.
        /// </summary>
        public static TransactionDTO FromOnlineSalesReturn(Store store, SalesReturn salesReturn)
        {
            TransactionDTO transactionDTO = new TransactionDTO()
            {
                Id = salesReturn.Id,
                TransactionNo = salesReturn.ReturnNo,
                TimeInfo = salesReturn.ReturnTime.ToString("dd MMM yyyy HH:mm"),
                SalesReturn = salesReturn
            };

            transactionDTO.TransactionForeground = "#212121";


            #region Item Info
            String server = "ONLINE";

            if (salesReturn.CashierName != null && salesReturn.CashierName.Length > 0)
            {
                server = salesReturn.CashierName;
            }

            if (salesReturn.CustomerName != null && salesReturn.CustomerName.Length > 0)
            {
                transactionDTO.ItemsInfo = String.Format("{0} | Customer : {1}",
                    server, salesReturn.CustomerName);
            }
            else
            {
                transactionDTO.ItemsInfo = server;
            }
            #endregion


            transactionDTO.PaymentForeground = "#212121";
            transactionDTO.PaymentInfo = String.Format("{0} - {1}", NumberFormat.ToString(salesReturn.TotalAmount), salesReturn.OrderNo);
            transactionDTO.Icon = "Images/ic_payment_refund.png";

            return transactionDTO;
        }

        /// <summary>
        /// Builds a row for a self-order sales order. Remark takes the place of the cashier label,
        /// and IsPaid decides both the payment text and the icon. Status must be non-null here,
        /// because there is no default as in FromOnlineSalesOrder.
        /// </summary>
        public static TransactionDTO FromSelfOrderSalesOrder(Store store, SalesOrder salesOrder)
        {
            TransactionDTO transactionDTO = new TransactionDTO()
            {
                Id = salesOrder.Id,
                TransactionNo = salesOrder.OrderNo,
                TimeInfo = salesOrder.FTimeInfoLong,
                SalesOrder = salesOrder
            };

            transactionDTO.TransactionForeground = "#212121";


            #region Item Info
            String server = "ONLINE";

            // A non-empty remark replaces "ONLINE" as the server label.
            if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
            {
                server = salesOrder.Remark;
            }

            if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
            {
                transactionDTO.ItemsInfo = String.Format("{0} | Customer : {1}",
                    server, salesOrder.CustomerName);
            }
            else
            {
                transactionDTO.ItemsInfo = server;
            }
            #endregion

            String paymentInfo;
            
            // Paid orders show the mode name and unpaid ones the literal "UNPAID";
            // HideClosingExpectedAmount is not consulted.
            if (salesOrder.IsPaid)
            {
                paymentInfo = String.Format("{0} - {1}",
                    NumberFormat.ToString(salesOrder.TotalAmount),
                    salesOrder.PaymentModeName);
            }
            else
            {
                paymentInfo = String.Format("{0} - {1}",
                   NumberFormat.ToString(salesOrder.TotalAmount),
                   "UNPAID");
            }

            #region Status
            // Uses the same labels and colours as online orders, except that "S" and "T" read
            // "DELIVERING" and "DELIVERED". Unmatched statuses leave PaymentForeground null.
            if (salesOrder.Status.Equals("X"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "VOIDED");
                transactionDTO.PaymentForeground = "#b71c1c";
            }
            else if (salesOrder.Status.Equals("P"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "PENDING");
                transactionDTO.PaymentForeground = "#FFA000";
            }
            else if (salesOrder.Status.Equals("A"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "CONFIRMED");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("S"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "DELIVERING");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("T"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "DELIVERED");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("R"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "RECEIVED");
                transactionDTO.PaymentForeground = "#1976D2";
            }
            else if (salesOrder.Status.Equals("Z"))
            {
                paymentInfo = String.Format("{0} ({1})", paymentInfo, "COMPLETED");
                transactionDTO.PaymentForeground = "#4CAF50";
            }
            #endregion

            transactionDTO.PaymentInfo = paymentInfo;

            #region Payment Icon
            // A remark containing "GRAB" (case-sensitive) is checked before IsPaid, so such an
            // order gets the grab icon even when unpaid.
            if (salesOrder.Remark != null && salesOrder.Remark.Contains("GRAB"))
            {
                transactionDTO.Icon = "Images/ic_grab_food.png";
            }else if (salesOrder.IsPaid)
            {
                transactionDTO.Icon = "Images/ic_payment_mode_db.png";
            }
            else
            {
                transactionDTO.Icon = "Images/ic_payment_unpaid.png";
            }
            #endregion

            return transactionDTO;
        }

        /// <summary>
        /// Walks SalesOrder, ShippingLog, Gosend and Detail, and returns an empty string if any
        /// link or the driver name is null.
        /// </summary>
        private String GosendDriverName()
        {
            String name = "";
            if (SalesOrder != null && SalesOrder.ShippingLog != null && SalesOrder.ShippingLog.Gosend != null && SalesOrder.ShippingLog.Gosend.Detail != null)
            {
                name = SalesOrder.ShippingLog.Gosend.Detail.DriverName == null ? "" : SalesOrder.ShippingLog.Gosend.Detail.DriverName;
            }
            return name;
        }

        /// <summary>
        /// Returns the driver photo URL when present. When the URL is missing, it returns the
        /// placeholder image only if a driver name exists, and an empty string otherwise or when
        /// any link in the chain is null.
        /// </summary>
        private String GosendDriverPhoto()
        {
            String photo = "";
            if (SalesOrder != null && SalesOrder.ShippingLog != null && SalesOrder.ShippingLog.Gosend != null && SalesOrder.ShippingLog.Gosend.Detail != null)
            {
                if(SalesOrder.ShippingLog.Gosend.Detail.DriverPhotoUrl == null)
                {
                    photo = SalesOrder.ShippingLog.Gosend.Detail.DriverName == null ? "" : "Images/driver_none.png";
                }
                else
                {
                    photo = SalesOrder.ShippingLog.Gosend.Detail.DriverPhotoUrl;
                }
            }
            return photo;
        }
    }
}
