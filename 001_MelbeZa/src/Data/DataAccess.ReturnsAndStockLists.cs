/*
 * Builds sales returns from order items, numbers and saves them in one SQLite transaction,
 * recomputes a cashier shift's expected takings, turns an order into per-product stock quantities,
 * and reruns an order's price recalculation. A return is first assembled in memory by the Generate
 * methods, which call AddSalesReturnItem for each order item and then RecalculateSalesReturn. It
 * is then passed to a Save method, which assigns a return number, writes the rows, raises each
 * order item's RefundedQty and logs the refund. RefundedQty links the two steps, because
 * AddSalesReturnItem only offers what has not yet been refunded. Each writing method opens a
 * transaction on _dbConn, rolls back and rethrows on any exception, and after a commit returns a
 * copy read back from the database rather than the object it was given.
 */
using System;
using System.Collections.Generic;
using Dapper;
using RestSharp;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Data;
using System.Data.SQLite;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Appends to salesReturn one return line for the unrefunded remainder of orderItem, with
        /// its child products and add-ons, and returns the recalculated return. Nothing is written
        /// to the database here. salesReturn.ReturnItems must already be a list, which both
        /// Generate methods set up before they call this.
        /// </summary>
        public SalesReturn AddSalesReturnItem(Store store, SalesReturn salesReturn, SalesOrderItem orderItem, string reason)
        {

            // An item already refunded in full adds no line, and the return comes back unchanged
            // and not recalculated. For Qty 5 and RefundedQty 5 the method stops here.
            if (orderItem.RefundedQty >= orderItem.Qty)
            {
                return salesReturn;
            }

            // Qty and MaxQty both start at the remaining quantity. For Qty 5 and RefundedQty 2
            // both are 3. The discount and amount copied from the order item are replaced below.
            SalesReturnItem salesReturnItem = new SalesReturnItem
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = store.Id,
                SalesReturnId = salesReturn.Id,
                OrderItemId = orderItem.Id,
                ProductId = orderItem.ProductId,
                ProductVariantId = orderItem.ProductVariantId,
                ProductComboId = orderItem.ProductComboId,
                ProductGroupId = orderItem.ProductGroupId,
                ItemName = orderItem.ItemName,
                ItemVariantName = orderItem.ItemVariantName,
                ItemPhotoUrl = orderItem.ItemPhotoUrl,
                SerialNo = orderItem.SerialNo,
                Price = orderItem.Price,
                AddonPrice = orderItem.AddonPrice,
                Qty = orderItem.Qty - orderItem.RefundedQty,
                DiscountRate = orderItem.DiscountRate,
                DiscountAmount = orderItem.DiscountAmount,
                MaxQty = orderItem.Qty - orderItem.RefundedQty,
                LoyaltyPoints = orderItem.LoyaltyPoints,
                Reason = reason,
                Extra = orderItem.Extra
            };

            // The order item's discount is spread over the returned quantity by rate. If the order
            // item has no rate, one is derived from its amount.
            if (orderItem.DiscountAmount > 0)
            {
                if (salesReturnItem.DiscountRate == 0)
                {
                    // The rate is the discount's share of the pre-discount amount. For
                    // DiscountAmount 10 and Amount 90 the rate is 10 / (10 + 90) = 0.1.
                    decimal discRate = orderItem.DiscountAmount / (orderItem.DiscountAmount + orderItem.Amount);
                    salesReturnItem.DiscountRate = discRate;
                }

                // The rate is applied to the gross value of the returned units. With rate 0.1, Qty
                // 3, Price 20 and AddonPrice 5 this gives 0.1 * 3 * 25 = 7.5.
                salesReturnItem.DiscountAmount = salesReturnItem.DiscountRate * (salesReturnItem.Qty * (salesReturnItem.Price + salesReturnItem.AddonPrice));
            }
            else
            {
                // A discount of zero or less is copied as is, without scaling to the returned
                // quantity.
                salesReturnItem.DiscountAmount = orderItem.DiscountAmount;
            }
            // Net line amount is gross minus discount. In the example above that is 3 * 25 - 7.5 =
            // 67.5.
            salesReturnItem.Amount = salesReturnItem.Qty * (salesReturnItem.Price + salesReturnItem.AddonPrice) - salesReturnItem.DiscountAmount;
            // Loyalty points on the order item are per unit, so the total scales with the returned
            // quantity.
            salesReturnItem.TotalLoyaltyPoints = salesReturnItem.Qty * salesReturnItem.LoyaltyPoints;


            // Fresh lists are created here, so the child rows are always rebuilt from the order
            // item and never reuse lists that came in with it.
            salesReturnItem.ReturnItemProducts = new List<SalesReturnItemProduct>();
            salesReturnItem.ReturnItemAddons = new List<SalesReturnItemAddOn>();

            // Child product quantities are copied unscaled. The stock-list code below treats them
            // as per unit of the parent and multiplies them by the parent quantity itself.
            foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
            {
                SalesReturnItemProduct salesReturnItemProduct = new SalesReturnItemProduct
                {
                    Id = Guid.NewGuid().ToString(),
                    StoreId = store.Id,
                    SalesReturnItemId = salesReturnItem.Id,
                    ProductId = orderItemProduct.ProductId,
                    ProductVariantId = orderItemProduct.ProductVariantId,
                    ProductGroupId = orderItemProduct.ProductGroupId,
                    ItemName = orderItemProduct.ItemName,
                    ItemVariantName = orderItemProduct.ItemVariantName,
                    ItemPhotoUrl = orderItemProduct.ItemPhotoUrl,
                    Qty = orderItemProduct.Qty,
                    SerialNo = orderItemProduct.SerialNo,
                    Extra = orderItemProduct.Extra
                };
                salesReturnItem.ReturnItemProducts.Add(salesReturnItemProduct);
            }

            foreach (SalesOrderItemAddOn orderItemAddon in orderItem.OrderItemAddons)
            {
                // Add-on quantity is scaled to the returned units, and the cast drops any
                // fractional part. For 1.5 per unit and 3 units the product is 4.5, stored as 4.
                SalesReturnItemAddOn salesReturnItemAddon = new SalesReturnItemAddOn
                {
                    Id = Guid.NewGuid().ToString(),
                    StoreId = store.Id,
                    SalesReturnItemId = salesReturnItem.Id,
                    ProductAddonId = orderItemAddon.ProductAddonId,
                    ProductId = orderItemAddon.ProductId,
                    Name = orderItemAddon.Name,
                    Price = orderItemAddon.Price,
                    Qty = (int)(orderItemAddon.Qty * salesReturnItem.Qty)
                };
                salesReturnItem.ReturnItemAddons.Add(salesReturnItemAddon);
            }

            // The return is recalculated without its order each time a line is added. The Generate
            // methods run one more recalculation with the order once all lines are in.
            salesReturn.ReturnItems.Add(salesReturnItem);
            salesReturn.UpdatedAt = DateTime.Now;
            salesReturn = RecalculateSalesReturn(salesReturn, null);



            return salesReturn;
        }
        /// <summary>
        /// Builds an unsaved return covering every active item of salesOrder that is not yet fully
        /// refunded. The refund payment mode is stored in Extra, and the amount the order carried
        /// beyond its item total is kept in AdditionalAmount.
        /// </summary>
        public SalesReturn GenerateFullReturn(Store store, User user, string deviceId, SalesOrder salesOrder, string reason, long returnPaymentModeId, string returnPaymentModeName)
        {
            SalesReturn salesReturn = InstantiateSalesReturn(store, user, deviceId, salesOrder);
            // The list must exist before AddSalesReturnItem appends to it.
            salesReturn.ReturnItems = new List<SalesReturnItem>();

            // Items with nothing left to refund are skipped inside AddSalesReturnItem, so the
            // return can end up with no lines.
            foreach (SalesOrderItem salesOrderItem in salesOrder.ActiveOrderItems)
            {
                salesReturn = AddSalesReturnItem(store, salesReturn, salesOrderItem, reason);
            }

            salesReturn.AdditionalDescription = "Others";
            // Unlike GeneratePartialReturn, the reason is stored as Notes even when no line was
            // added.
            salesReturn.Notes = reason;

            // Payment mode, additional amount and the order-aware recalculation are applied only
            // when at least one line exists. An empty return keeps the state left by
            // InstantiateSalesReturn.
            if (salesReturn.ReturnItems.Count > 0)
            {
                // The payment mode is written as a small JSON object. For id 3 and name Cash the
                // text is { "payment_mode_id" : 3, "payment_mode_name" : "Cash" }.
                salesReturn.Extra = "{ \"payment_mode_id\" : " + returnPaymentModeId + ", \"payment_mode_name\" : \"" + returnPaymentModeName + "\" }";
                // The difference between the order's total and its item amount is carried into the
                // return. For TotalAmount 110 and OrderAmount 100 this is 10.
                salesReturn.AdditionalAmount = salesOrder.TotalAmount - salesOrder.OrderAmount;
                // This second recalculation receives the order, unlike the per-line calls in
                // AddSalesReturnItem, which pass null.
                salesReturn = RecalculateSalesReturn(salesReturn, salesOrder);
            }

            return salesReturn;
        }

        /// <summary>
        /// Builds an unsaved return for the chosen order items only. It works like
        /// GenerateFullReturn, but additionalAmount, when given, overrides the derived additional
        /// amount.
        /// </summary>
        public SalesReturn GeneratePartialReturn(Store store, User user, string deviceId, SalesOrder salesOrder, List<SalesOrderItem> orderItems, string reason, long returnPaymentModeId, string returnPaymentModeName, decimal? additionalAmount)
        {
            SalesReturn salesReturn = InstantiateSalesReturn(store, user, deviceId, salesOrder);
            salesReturn.ReturnItems = new List<SalesReturnItem>();

            // Each chosen item goes through the same remainder check, so passing an item already
            // fully refunded adds nothing.
            foreach (SalesOrderItem salesOrderItem in orderItems)
            {
                salesReturn = AddSalesReturnItem(store, salesReturn, salesOrderItem, reason);
            }

            salesReturn.AdditionalDescription = "Others";

            // Notes, payment mode and additional amount are set only when a line was added.
            if (salesReturn.ReturnItems.Count > 0)
            {
                salesReturn.Notes = reason;
                salesReturn.Extra = "{ \"payment_mode_id\" : " + returnPaymentModeId + ", \"payment_mode_name\" : \"" + returnPaymentModeName + "\" }";
                // The additional amount is chosen in three steps, and each later step overrides
                // the earlier ones. First comes the order's total minus its item amount, with a
                // negative result raised to 0. For TotalAmount 95 and OrderAmount 100 the
                // difference of -5 becomes 0.
                salesReturn.AdditionalAmount = salesOrder.TotalAmount - salesOrder.OrderAmount;

                if (salesReturn.AdditionalAmount < 0)
                {
                    salesReturn.AdditionalAmount = 0;
                }

                // A negative OtherAmount on the order replaces the value from the previous step,
                // so the return carries that negative amount. In the example above, OtherAmount -5
                // sets it back to -5.
                if (salesOrder.OtherAmount < 0)
                {
                    salesReturn.AdditionalAmount = salesOrder.OtherAmount;
                }

                // An explicit argument wins over both earlier steps. Passing 2 gives an
                // AdditionalAmount of 2 whatever the order holds.
                if (additionalAmount != null)
                {
                    salesReturn.AdditionalAmount = (decimal)additionalAmount;
                }

                // Totals are recalculated with the order after AdditionalAmount is settled, so
                // they include the chosen value.
                salesReturn = RecalculateSalesReturn(salesReturn, salesOrder);
            }

            return salesReturn;
        }

        /// <summary>
        /// Writes a return built by the Generate methods, together with its lines, the refunded
        /// quantities on the order and a refund log entry, in one transaction. It then returns the
        /// stored return read back by id. It takes the same steps as SaveSalesReturn.
        /// </summary>
        public SalesReturn SaveSalesReturnByDeposit(Store store, User user, string deviceId, SalesOrder salesOrder, SalesReturn salesReturn)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {

                    // All writes happen only for a return not yet in the database. For an existing
                    // return nothing is written or committed, and the stored copy is simply read
                    // back below.
                    if (!salesReturn.ExistsInDb(trans.Connection))
                    {
                        // A number is assigned only when the return has none. The header row is
                        // saved only inside this branch, so a return that arrives with a number
                        // but is not yet in the database has only its lines, refunds and log
                        // written here.
                        if (salesReturn.ReturnNo == null || salesReturn.ReturnNo.Length == 0)
                        {
                            // generate no nota
                            // {STATION_NO}{DATE format yyMMdd}{TRANS_NO 8 digits}
                            StoreInfo storeInfo = GetStoreInfo(store.Id);
                            string stationNo = Utility.GetStation(deviceId);
                            long lastReturnNo = storeInfo.LastReturnNo;
                            // The counter continues from whichever is higher, the store object's
                            // last return number or the stored one. For 41 and 39 the next number
                            // is 42.
                            if (store.LastReturnNo > storeInfo.LastReturnNo)
                            {
                                lastReturnNo = store.LastReturnNo;
                            }
                            long newReturnNo = lastReturnNo + 1;
                            // The 8-digit field is zero-padded. A counter of 42 produces the
                            // station, then today's date as yyMMdd, then 00000042.
                            string returnNo = string.Format("{0}{1}{2}", stationNo, DateTime.Today.ToString("yyMMdd"), newReturnNo.ToString("00000000"));

                            salesReturn.ReturnNo = returnNo;
                            salesReturn.ReturnDate = DateTime.Today;
                            salesReturn.ReturnTime = DateTime.Now;
                            salesReturn.Station = stationNo;
                            salesReturn.Status = "A";

                            // The new counter is written back inside the same transaction, so a
                            // rollback also undoes the number reservation.
                            storeInfo.LastReturnNo = newReturnNo;
                            storeInfo.UpdateLastReturnNo(trans.Connection);

                            salesReturn.Save(trans.Connection);
                        }

                        foreach (SalesReturnItem salesReturnItem in salesReturn.ReturnItems)
                        {
                            // Lines with no quantity are neither saved nor counted against the
                            // order item's refunded quantity.
                            if (salesReturnItem.Qty > 0)
                            {
                                salesReturnItem.Save(trans.Connection);

                                if (salesReturnItem.ReturnItemAddons != null)
                                {
                                    foreach (SalesReturnItemAddOn salesReturnItemAddon in salesReturnItem.ReturnItemAddons)
                                    {
                                        salesReturnItemAddon.Save(trans.Connection);
                                    }
                                }

                                if (salesReturnItem.ReturnItemProducts != null)
                                {
                                    foreach (SalesReturnItemProduct salesReturnItemProduct in salesReturnItem.ReturnItemProducts)
                                    {
                                        salesReturnItemProduct.Save(trans.Connection);
                                    }
                                }

                                // update refund for order item
                                foreach (SalesOrderItem salesOrderItem in salesOrder.ActiveOrderItems)
                                {
                                    // The line is matched to its order item by id, and only the
                                    // first match is updated. RefundedQty then caps what
                                    // AddSalesReturnItem offers for the same item next time.
                                    if (salesReturnItem.OrderItemId.Equals(salesOrderItem.Id))
                                    {
                                        salesOrderItem.RefundedQty += salesReturnItem.Qty;
                                        salesOrderItem.Update(trans.Connection);
                                        break;
                                    }
                                }
                            }
                        }

                        // Every save logs one entry against the order. It starts as a full refund
                        // and is switched to partial below.
                        TransLog transLog = new TransLog
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = Store.Id,
                            ObjectType = 1,
                            ObjectId = salesOrder.Id,
                            ObjectRef = salesOrder.OrderNo,
                            ActionById = user.Id,
                            ActionByName = user.Name,
                            ActionType = TransLogActionType.FULL_REFUND.ToString(),
                            Action = String.Format("{0} : {1}", "Refund No.", salesReturn.ReturnNo),
                            ActionTime = DateTime.Now
                        };

                        // The log counts as a partial refund when the return is worth less than
                        // the order. For an order total of 100, a return of 40 logs PARTIAL_REFUND
                        // and a return of 100 logs FULL_REFUND.
                        if (salesOrder.TotalAmount > salesReturn.TotalAmount)
                        {
                            transLog.ActionType = TransLogActionType.PARTIAL_REFUND.ToString();
                        }
                        transLog.Save(trans.Connection);

                        // The commit covers the counter, the header, the lines, the order item
                        // updates and the log together.
                        trans.Commit();
                    }

                    // The caller gets the database copy, not the object it passed in.
                    salesReturn = GetSalesReturnById(salesReturn.Id, true);
                    return salesReturn;
                }
                catch (Exception)
                {
                    // Any failure undoes every write in the transaction, including the counter
                    // update, and the exception reaches the caller.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes a return built by the Generate methods, together with its lines, the refunded
        /// quantities on the order and a refund log entry, in one transaction. It then returns the
        /// stored return read back by id.
        /// </summary>
        public SalesReturn SaveSalesReturn(Store store, User user, string deviceId, SalesOrder salesOrder, SalesReturn salesReturn)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {

                    // For a return already in the database nothing is written or committed, and
                    // the stored copy is read back below.
                    if (!salesReturn.ExistsInDb(trans.Connection))
                    {
                        // The number is built from the station, today's yyMMdd and the next
                        // counter value padded to 8 digits. The counter continues from the higher
                        // of the store object's value and the stored value.
                        if (salesReturn.ReturnNo == null || salesReturn.ReturnNo.Length == 0)
                        {
                            // generate no nota
                            // {STATION_NO}{DATE format yyMMdd}{TRANS_NO 8 digits}
                            StoreInfo storeInfo = GetStoreInfo(store.Id);
                            string stationNo = Utility.GetStation(deviceId);
                            long lastReturnNo = storeInfo.LastReturnNo;
                            if (store.LastReturnNo > storeInfo.LastReturnNo)
                            {
                                lastReturnNo = store.LastReturnNo;
                            }
                            long newReturnNo = lastReturnNo + 1;
                            string returnNo = string.Format("{0}{1}{2}", stationNo, DateTime.Today.ToString("yyMMdd"), newReturnNo.ToString("00000000"));

                            salesReturn.ReturnNo = returnNo;
                            salesReturn.ReturnDate = DateTime.Today;
                            salesReturn.ReturnTime = DateTime.Now;
                            salesReturn.Station = stationNo;
                            salesReturn.Status = "A";

                            storeInfo.LastReturnNo = newReturnNo;
                            storeInfo.UpdateLastReturnNo(trans.Connection);

                            salesReturn.Save(trans.Connection);
                        }

                        foreach (SalesReturnItem salesReturnItem in salesReturn.ReturnItems)
                        {
                            // Lines with zero or negative quantity are skipped entirely, including
                            // their add-ons, products and refund update.
                            if (salesReturnItem.Qty > 0)
                            {
                                salesReturnItem.Save(trans.Connection);

                                if (salesReturnItem.ReturnItemAddons != null)
                                {
                                    foreach (SalesReturnItemAddOn salesReturnItemAddon in salesReturnItem.ReturnItemAddons)
                                    {
                                        salesReturnItemAddon.Save(trans.Connection);
                                    }
                                }

                                if (salesReturnItem.ReturnItemProducts != null)
                                {
                                    foreach (SalesReturnItemProduct salesReturnItemProduct in salesReturnItem.ReturnItemProducts)
                                    {
                                        salesReturnItemProduct.Save(trans.Connection);
                                    }
                                }

                                // update refund for order item
                                foreach (SalesOrderItem salesOrderItem in salesOrder.ActiveOrderItems)
                                {
                                    // Adding the returned quantity to RefundedQty here is what
                                    // keeps later returns for the same item within the ordered
                                    // quantity.
                                    if (salesReturnItem.OrderItemId.Equals(salesOrderItem.Id))
                                    {
                                        salesOrderItem.RefundedQty += salesReturnItem.Qty;
                                        salesOrderItem.Update(trans.Connection);
                                        break;
                                    }
                                }
                            }
                        }

                        TransLog transLog = new TransLog
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = Store.Id,
                            ObjectType = 1,
                            ObjectId = salesOrder.Id,
                            ObjectRef = salesOrder.OrderNo,
                            ActionById = user.Id,
                            ActionByName = user.Name,
                            ActionType = TransLogActionType.FULL_REFUND.ToString(),
                            Action = String.Format("{0} : {1}", "Refund No.", salesReturn.ReturnNo),
                            ActionTime = DateTime.Now
                        };

                        // PARTIAL_REFUND is logged when the order total exceeds the return total.
                        // An equal or larger return stays FULL_REFUND.
                        if (salesOrder.TotalAmount > salesReturn.TotalAmount)
                        {
                            transLog.ActionType = TransLogActionType.PARTIAL_REFUND.ToString();
                        }
                        transLog.Save(trans.Connection);

                        // The commit is reached only on the not-yet-stored path.
                        trans.Commit();
                    }

                    // The caller gets the database copy, not the object it passed in.
                    salesReturn = GetSalesReturnById(salesReturn.Id, true);
                    return salesReturn;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Closes out a shift's figures as of now. It totals sales, refunds, voids and credit
        /// payments since StartTime for the cash mode and for each non-cash mode, rebuilds the
        /// per-mode rows, lets shiftBalance derive its expected and total amounts, and returns the
        /// stored shift read back by id.
        /// </summary>
        public ShiftBalance RecalculateShiftBalanceExpected(Store store, User user, ShiftBalance shiftBalance, List<PaymentMode> nonCashPaymentModes)
        {
            // Payment mode id 1 is the id this method queries for the cash figures. These four
            // totals are read before the transaction begins.
            decimal totalCashPaymentAmount = GetTotalPaymentSalesByCashierShift(store.Id, user.Id, 1, shiftBalance.StartTime, false);
            decimal totalCashRefundAmount = GetTotalPaymentRefundByCashierShift(store.Id, user.Id, 1, shiftBalance.StartTime);
            decimal totalCashVoidAmount = GetTotalPaymentVoidByCashierShift(store.Id, user.Id, 1, shiftBalance.StartTime, false);
            decimal totalCashCreditAmount = GetTotalCreditPaymentByCashierShift(store.Id, user.Id, 1, shiftBalance.StartTime);

            // The per-mode rows, their deletion and the shift update are committed together.
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // Existing per-mode rows are removed from both memory and the table, so
                    // repeated calls replace the rows instead of adding duplicates.
                    shiftBalance.ShiftBalanceAdditionals.Clear();
                    trans.Connection.ExecuteNonQuery("DELETE FROM ShiftBalanceAdditional WHERE ShiftBalanceId = @Id", new { Id = shiftBalance.Id });

                    // The end time moves to the moment of each recalculation.
                    shiftBalance.EndTime = DateTime.Now;
                    shiftBalance.CashSalesAmount = totalCashPaymentAmount;
                    shiftBalance.CashRefundAmount = totalCashRefundAmount;
                    shiftBalance.CashVoidAmount = totalCashVoidAmount;
                    shiftBalance.AdditionalExpectedAmount = 0;

                    decimal totalCashTypeAmount = 0;

                    // With null or an empty list only the cash figures are recomputed, and the
                    // additional expected amount derived below starts from 0.
                    if (nonCashPaymentModes != null)
                    {
                        foreach (PaymentMode paymentMode in nonCashPaymentModes)
                        {
                            decimal totalPaymentAmount = GetTotalPaymentSalesByCashierShift(store.Id, user.Id, paymentMode.Id, shiftBalance.StartTime, false);
                            decimal totalRefundAmount = GetTotalPaymentRefundByCashierShift(store.Id, user.Id, paymentMode.Id, shiftBalance.StartTime);
                            decimal totalVoidAmount = GetTotalPaymentVoidByCashierShift(store.Id, user.Id, paymentMode.Id, shiftBalance.StartTime, false);
                            decimal totalCreditAmount = GetTotalCreditPaymentByCashierShift(store.Id, user.Id, paymentMode.Id, shiftBalance.StartTime);

                            // A mode gets a row only when it has sales in this shift. A mode with
                            // refunds or voids but no sales is left out.
                            if (totalPaymentAmount != 0)
                            {
                                // Extra stays empty unless the mode has credit payments. With
                                // credit of 25 it becomes {"credit_payment_amount": 25 }.
                                string Extra = "";
                                if (totalCreditAmount > 0)
                                {
                                    Extra = String.Concat("{\"credit_payment_amount\": ", totalCreditAmount, " }");
                                }

                                // The expected amount is sales minus voids minus refunds. For 500
                                // in sales, 20 voided and 30 refunded it is 450.
                                ShiftBalanceAdditional shiftBalanceAdditional = new ShiftBalanceAdditional
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    StoreId = store.Id,
                                    ShiftBalanceId = shiftBalance.Id,
                                    PaymentModeId = paymentMode.Id,
                                    PaymentModeName = paymentMode.Name,
                                    SalesAmount = totalPaymentAmount,
                                    RefundAmount = totalRefundAmount,
                                    VoidAmount = totalVoidAmount,
                                    ExpectedAmount = totalPaymentAmount - totalVoidAmount - totalRefundAmount,
                                    Extra = Extra
                                };
                                // The actual amount is preset to the expected amount, so a new row
                                // starts with no difference.
                                shiftBalanceAdditional.ActualAmount = shiftBalanceAdditional.ExpectedAmount;

                                shiftBalanceAdditional.Save(trans.Connection);
                                shiftBalance.ShiftBalanceAdditionals.Add(shiftBalanceAdditional);

                                // Modes whose payment type is CT are also summed into
                                // totalCashTypeAmount, which is passed to
                                // CalculateAdditionalExpectedAmount.
                                if (paymentMode.PaymentTypeId != null && paymentMode.PaymentTypeId.Equals("CT"))
                                {
                                    totalCashTypeAmount = totalCashTypeAmount + shiftBalanceAdditional.ExpectedAmount;
                                }
                            }
                        }
                    }

                    // Extra is cleared first, so a shift that had credit payments earlier but has
                    // none now loses the old figure.
                    shiftBalance.Extra = "";
                    if (totalCashCreditAmount > 0)
                    {
                        shiftBalance.Extra = String.Concat("{\"credit_payment_amount\": ", totalCashCreditAmount, " }");
                    }

                    // The three calculations run after every amount field and per-mode row is set,
                    // in this order.
                    shiftBalance.CalculateCashExpectedAmount();
                    shiftBalance.CalculateAdditionalExpectedAmount(totalCashTypeAmount);
                    shiftBalance.CalculateTotalAmount();
                    shiftBalance.UpdatedAt = DateTime.Now;

                    shiftBalance.Update(trans.Connection);
                    trans.Commit();
                    // The caller gets the stored shift read back with its rows, not the object
                    // passed in.
                    var shiftBalanceById = GetShiftBalanceById(shiftBalance.Id, true);
                    return shiftBalanceById;
                }
                catch (Exception)
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Merges one quantity into a stock list keyed by product id and variant id, where 0 means
        /// no variant. A matching entry only has its Qty increased. Its ItemName and StockQty stay
        /// as set on the first call. For order lines of 2 and 3 of the same product, one entry with
        /// Qty 5 results.
        /// </summary>
        public void UpdateListProductStockDTO(List<ProductStockDTO> listStockDTO, long productId, long productVariantId, string itemName, decimal qty, decimal balanceQty)
        {
            foreach (ProductStockDTO stockDTO in listStockDTO)
            {
                // The first match ends the method, so the list holds at most one entry per key if
                // all additions go through here.
                if (stockDTO.ProductId == productId && (stockDTO.ProductVariantId == productVariantId))
                {
                    stockDTO.Qty = stockDTO.Qty + qty;
                    return;
                }
            }

            // New entries get an empty Materials list, unlike those built from material recipes
            // below.
            ProductStockDTO newStockDTO = new ProductStockDTO
            {
                ProductId = productId,
                ProductVariantId = productVariantId,
                ItemName = itemName,
                Qty = qty,
                StockQty = balanceQty
            };
            newStockDTO.Materials = new List<ProductMaterialStockDTO>();
            listStockDTO.Add(newStockDTO);
        }


        /// <summary>
        /// Adds a product that has no inventory tracking of its own to the stock list, with the
        /// materials listed in its JSON Extra. Products without a material list add nothing.
        /// </summary>
        public void UpdateListProductStockDTOByMaterial(List<ProductStockDTO> listStockDTO, Product product, ProductVariant productVariant, decimal qty)
        {
            // A variant's Extra is used instead of the product's whenever a variant is given, even
            // if the variant's Extra is empty.
            string extra = null;
            if (productVariant != null)
            {
                extra = productVariant.Extra;
            }
            else
            {
                extra = product.Extra;
            }

            // With no Extra text, or Extra without a Materials list, the product is left out of
            // the list.
            if (extra != null && extra.Length > 0)
            {
                ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(extra);
                if (productExtra.Materials != null)
                {

                    // Without a variant the entry uses variant id 0 and the bare product name.
                    // With one it uses the variant id and "Product - Variant".
                    long productVariantId = 0;
                    string itemName = product.Name;
                    if (productVariant != null)
                    {
                        productVariantId = productVariant.Id;
                        itemName = string.Format("{0} - {1}", product.Name, productVariant.Name);
                    }

                    // A repeat of the same product and variant only adds to Qty and returns, so
                    // its materials are read only when the entry is first created.
                    foreach (ProductStockDTO stockDTO in listStockDTO)
                    {
                        if (stockDTO.ProductId == product.Id && (stockDTO.ProductVariantId == productVariantId))
                        {
                            stockDTO.Qty = stockDTO.Qty + qty;
                            return;
                        }
                    }

                    // StockQty is 0 for these entries, because stock is held by the materials
                    // rather than by this product.
                    ProductStockDTO newStockDTO = new ProductStockDTO
                    {
                        ProductId = product.Id,
                        ProductVariantId = productVariantId,
                        ItemName = itemName,
                        Qty = qty,
                        StockQty = 0
                    };
                    newStockDTO.Materials = new List<ProductMaterialStockDTO>();

                    // Only materials whose product exists and tracks inventory are listed. If none
                    // qualify, the entry is still added with an empty Materials list. Material Qty
                    // is the per-unit amount from the recipe and is not multiplied by qty.
                    foreach (ProductMaterial material in productExtra.Materials)
                    {
                        Product materialProduct = Instance.GetProductById(material.MaterialProductId);
                        if (materialProduct != null && materialProduct.TrackInventory)
                        {
                            // A material with a variant id above 0 is looked up as a variant and
                            // skipped if that variant is not found, rather than falling back to
                            // its product.
                            if (material.MaterialProductVariantId > 0)
                            {
                                ProductVariant materialProductVariant = Instance.GetProductVariantById(material.MaterialProductVariantId);
                                if (materialProductVariant != null)
                                {
                                    string materialItemName = string.Format("{0} - {1}", materialProduct.Name, materialProductVariant.Name);
                                    ProductMaterialStockDTO newMaterialStockDTO = new ProductMaterialStockDTO
                                    {
                                        ProductId = materialProduct.Id,
                                        ProductVariantId = materialProductVariant.Id,
                                        ItemName = materialItemName,
                                        Qty = Convert.ToDecimal(material.Qty),
                                        StockQty = materialProductVariant.StockQty
                                    };
                                    newStockDTO.Materials.Add(newMaterialStockDTO);
                                }
                            }
                            else
                            {
                                string materialItemName = materialProduct.Name;
                                ProductMaterialStockDTO newMaterialStockDTO = new ProductMaterialStockDTO
                                {
                                    ProductId = materialProduct.Id,
                                    ProductVariantId = 0,
                                    ItemName = materialItemName,
                                    Qty = Convert.ToDecimal(material.Qty),
                                    StockQty = materialProduct.StockQty
                                };
                                newStockDTO.Materials.Add(newMaterialStockDTO);
                            }
                        }
                    }

                    // The entry is added after its materials are gathered.
                    listStockDTO.Add(newStockDTO);
                }
            }
        }

        /// <summary>
        /// Turns the active items of an order, and the child products inside them, into a list of
        /// stock quantities per product and variant. Tracked products are counted directly, and
        /// untracked ones are counted with their material recipes. Only lookups are made, and
        /// nothing is written.
        /// </summary>
        public List<ProductStockDTO> GetListProductStockDTOBySalesOrder(SalesOrder salesOrder)
        {
            List<ProductStockDTO> listStockDTO = new List<ProductStockDTO>();

            if (salesOrder.ActiveOrderItems != null)
            {
                foreach (SalesOrderItem orderItem in salesOrder.ActiveOrderItems)
                {
                    // Only product ids above 1 are counted.
                    if (orderItem.ProductId > 1)
                    {
                        Product product = GetProductById(orderItem.ProductId);
                        if (product != null)
                        {
                            ProductVariant productVariant = null;
                            // A variant id that is not found leaves productVariant null, so the
                            // line is counted against the product itself with variant id 0.
                            if (orderItem.ProductVariantId > 0)
                            {
                                productVariant = GetProductVariantById(orderItem.ProductVariantId);
                            }

                            // Tracked products carry their own current stock. Untracked ones go
                            // through the material path, which adds them only when a recipe
                            // exists.
                            if (product.TrackInventory)
                            {
                                if (productVariant != null)
                                {
                                    string itemName = string.Format("{0} - {1}", product.Name, productVariant.Name);
                                    UpdateListProductStockDTO(listStockDTO, product.Id, productVariant.Id, itemName, orderItem.Qty, productVariant.StockQty);
                                }
                                else
                                {
                                    string itemName = product.Name;
                                    UpdateListProductStockDTO(listStockDTO, product.Id, 0, itemName, orderItem.Qty, product.StockQty);
                                }
                            }
                            else
                            {
                                UpdateListProductStockDTOByMaterial(listStockDTO, product, productVariant, orderItem.Qty);
                            }
                        }
                    }

                    // Child products are checked whether or not the parent line's product was
                    // counted.
                    if (orderItem.OrderItemProducts != null)
                    {
                        foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
                        {
                            if (orderItemProduct.ProductId > 1)
                            {
                                Product product = GetProductById(orderItemProduct.ProductId);
                                if (product != null)
                                {
                                    ProductVariant productVariant = null;
                                    if (orderItemProduct.ProductVariantId > 0)
                                    {
                                        productVariant = GetProductVariantById(orderItemProduct.ProductVariantId);
                                    }

                                    if (product.TrackInventory)
                                    {
                                        if (productVariant != null)
                                        {
                                            string itemName = string.Format("{0} - {1}", product.Name, productVariant.Name);
                                            // A child quantity is per unit of the parent line. Two
                                            // combos each holding 3 of a product count as 6.
                                            UpdateListProductStockDTO(listStockDTO, product.Id, productVariant.Id, itemName, orderItem.Qty * orderItemProduct.Qty, productVariant.StockQty);
                                        }
                                        else
                                        {
                                            string itemName = product.Name;
                                            UpdateListProductStockDTO(listStockDTO, product.Id, 0, itemName, orderItem.Qty * orderItemProduct.Qty, product.StockQty);
                                        }
                                    }
                                    else
                                    {
                                        UpdateListProductStockDTOByMaterial(listStockDTO, product, productVariant, orderItem.Qty * orderItemProduct.Qty);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listStockDTO;
        }

        /// <summary>
        /// Removes discounts from the order and reruns customer pricing, item promo prices, promos
        /// and order totals in one transaction, then returns the order read back by id. With
        /// resetAll, an order for which IsResetDiscountItem(null, null) is false comes back
        /// untouched.
        /// </summary>
        public SalesOrder ResetDiscountVoucher(Store store, SalesOrder salesOrder, string deviceId, bool resetAll = false)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    if (resetAll)
                    {
                        var unchangedOrder = salesOrder;
                        // The early return leaves the transaction uncommitted and returns the same
                        // object that was passed in, so nothing is written.
                        if (!salesOrder.IsResetDiscountItem(null, null))
                        {
                            return unchangedOrder;
                        }
                    }
                    // Each recalculation receives the order returned by the one before it, and the
                    // totals are recomputed last, after prices and promos have been reapplied.
                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(trans.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(trans.Connection, store, salesOrder);
                    trans.Commit();

                    // The caller gets the order read back from the database rather than the
                    // recalculated object.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }


        /// <summary>
        /// Recalculates and stores the order only when the sum of its active item amounts differs
        /// from OrderAmount. For items of 40 and 60 against an OrderAmount of 90 it recalculates,
        /// while an order summing to 90 comes back as passed in.
        /// </summary>
        public SalesOrder CekTotalOrder(Store store, SalesOrder salesOrder)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // With no active items the sum is 0, so only a nonzero OrderAmount triggers a
                    // recalculation.
                    if ((from x in salesOrder.ActiveOrderItems
                         select x.Amount).Sum() != salesOrder.OrderAmount)
                    {
                        salesOrder = RecalculateSalesOrder(trans.Connection, store, salesOrder);
                        trans.Commit();

                        // The order is read back from the database only on the path that committed
                        // a change.
                        salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    }

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves each child product of the active items, reruns the same four-step recalculation as
        /// ResetDiscountVoucher without resetting discounts, commits, and returns the order read
        /// back by id.
        /// </summary>
        public SalesOrder Update(Store store, SalesOrder salesOrder, string deviceId)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    foreach (SalesOrderItem salesOrderItem in salesOrder.ActiveOrderItems)
                    {
                        // Every active item must have a non-null OrderItemProducts list for Any()
                        // to be called.
                        if (salesOrderItem.OrderItemProducts.Any())
                        {
                            foreach (SalesOrderItemProduct salesOrderItemProduct in salesOrderItem.OrderItemProducts)
                            {
                                salesOrderItemProduct.Update(trans.Connection);
                            }
                        }
                    }

                    // The recalculation runs after the child rows are written, inside the same
                    // transaction.
                    salesOrder = RecalculateCustomerPrice(trans.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(trans.Connection, store, salesOrder);
                    trans.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Adds a helper to SQLiteConnection that runs a command through Dapper and discards the
    /// affected-row count.
    /// </summary>
    public static class SQLiteExtensions
    {
        public static void ExecuteNonQuery(this SQLiteConnection connection, string commandText, object param = null)
        {
            // A null connection raises an exception with a message instead of failing inside
            // Dapper.
            if (connection == null)
                throw new NullReferenceException("Please provide a connection");

            // A connection that is not open is opened here. One that is already open, as inside a
            // transaction, is used as it is.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            // Any properties of param are bound as command parameters by name, as in the @Id
            // delete in RecalculateShiftBalanceExpected.
            connection.Execute(commandText, param);
        }
    }
}
