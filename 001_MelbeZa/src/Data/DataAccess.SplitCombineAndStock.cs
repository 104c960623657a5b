/*
 * Moves order lines between sales orders and keeps stock in step with sales. Splitting copies
 * chosen quantities into a new order and shrinks or soft-deletes the source lines. Combining
 * copies the active lines of other orders into one target order and closes the others. The
 * discount and void methods change a single order. The order and log methods write TransLog rows
 * inside a transaction on _dbConn. Split, combine and void then run one repricing chain in a fixed
 * order (customer price, item promo price, promos, order totals), and the order-returning methods
 * refetch the order by id after commit. The stock methods walk each active line and its child
 * products, adjusting StockQty, HoldQty or material stock on a connection the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System.Data.SQLite;
using Newtonsoft.Json;
using Dapper;
using MelbeZa.Helper;
using System.Printing;
using Newtonsoft.Json.Linq;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Splits part of an order into a new one. Each DTO with a positive Qty moves that many
        /// units of its SalesOrderItem into a new order created on the same connection. The new
        /// order takes the source's customer fields, remark, table and guest count. Both orders are
        /// repriced and committed together, and the source order is returned after a refetch.
        /// </summary>
        public SalesOrder SplitOrderItems(Store store, User user, string deviceId, SalesOrder salesOrder, List<SplitOrderItemDTO> splitOrderItems)
        {
            // When no quantity is positive, the input order comes back as is and no transaction is
            // opened, so no empty order is created.
            if (splitOrderItems.Where(X => X.Qty > 0).Count() <= 0)
            {
                return salesOrder;
            }

            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // The new order is created inside the transaction, so a rollback removes it
                    // together with the line changes.
                    SalesOrder soNew = this.CreateSalesOrder(trans.Connection, store, user, deviceId);
                    soNew.CustomerId = salesOrder.CustomerId;
                    soNew.CustomerCode = salesOrder.CustomerCode;
                    soNew.CustomerName = salesOrder.CustomerName;
                    soNew.CustomerTypeId = salesOrder.CustomerTypeId;
                    soNew.CustomerTypeName = salesOrder.CustomerTypeName;
                    soNew.Remark = salesOrder.Remark;
                    soNew.TableNo = salesOrder.TableNo;
                    soNew.TotalGuest = salesOrder.TotalGuest;

                    foreach (var item in splitOrderItems)
                    {
                        // DTOs with zero or negative Qty are skipped; only positive ones move
                        // units.
                        if (item.Qty > 0)
                        {
                            SalesOrderItem soi = item.SalesOrderItem;
                            // The copy belongs to soNew and carries item.Qty units; the source
                            // line is reduced by the same amount below.
                            SalesOrderItem soiNew = this.CopyOrderItem(trans.Connection, soNew, soi, item.Qty);
                            soNew.OrderItems.Add(soiNew);

                            // The source line loses the moved units. Example: moving 2 of 5 leaves
                            // 3 and the line is updated; moving all 5 leaves 0 and the line is
                            // soft-deleted instead.
                            soi.Qty -= item.Qty;
                            if (soi.Qty <= 0)
                            {
                                soi.Deleted = true;
                                soi.SoftDelete(trans.Connection);
                            }
                            else
                            {
                                // The add-on price is recalculated first because both the discount
                                // and the amount below use Price + AddonPrice.
                                soi.CalculateAddOnPrice();

                                // A rate-based discount is recomputed for the reduced quantity,
                                // while a line without a rate keeps its stored DiscountAmount.
                                // Example: 3 left, Price 10, AddonPrice 2 and DiscountRate 0.1
                                // give a discount of 3.6 and an Amount of 36 - 3.6 = 32.4.
                                if (soi.DiscountRate > 0)
                                {
                                    decimal discountRate = soi.DiscountRate;
                                    decimal discountAmount = discountRate * (soi.Qty * (soi.Price + soi.AddonPrice));

                                    soi.DiscountAmount = discountAmount;
                                }

                                soi.Amount = soi.Qty * (soi.Price + soi.AddonPrice) - soi.DiscountAmount;
                                soi.UpdatedAt = DateTime.Now;
                                soi.Update(trans.Connection);
                            }

                            // The variant name is appended in brackets only when the line has a
                            // variant, giving text such as "24 -> 2x Tea(Large)".
                            string itemVariantName = "";
                            if (soi.HasVariant)
                            {
                                itemVariantName = soi.ItemVariantName;
                            }
                            // The log is filed against the source order's Id and OrderNo, while
                            // its amount and quantity come from the newly copied line.
                            TransLog tl = new TransLog()
                            {
                                Id = Guid.NewGuid().ToString(),
                                StoreId = this.Store.Id,
                                ObjectType = (int)TransLogObjectType.SALES_ORDER,
                                ObjectId = salesOrder.Id,
                                ObjectRef = salesOrder.OrderNo,
                                ActionById = user.Id,
                                ActionByName = user.Name,
                                ActionType = TransLogActionType.SPLIT_ORDER.ToString(),
                                Action = string.Format("{0} -> {1}x {2}{3}", NumberFormat.ToString(soiNew.Amount), NumberFormat.ToString(soiNew.Qty), soiNew.ItemName, (itemVariantName.Length > 0 ? string.Format("({0})", itemVariantName) : "")),
                                ActionTime = DateTime.Now,
                            };
                            tl.Save(trans.Connection);
                        }
                    }

                    // Each step takes the previous step's result, so the order of these calls
                    // decides which prices the next step sees.
                    soNew = this.RecalculateCustomerPrice(trans.Connection, soNew);
                    soNew = this.RecalculateItemPromoPrice(trans.Connection, store, soNew);
                    soNew = this.RecalculatePromos(trans.Connection, store, deviceId, soNew);
                    soNew = this.RecalculateSalesOrder(trans.Connection, store, soNew);
                    // PostedAt is set on the object and then stored through
                    // SalesOrderExtensions.PostedAt on the transaction connection.
                    soNew.PostedAt = DateTime.Now;
                    SalesOrderExtensions.PostedAt(soNew, trans.Connection);

                    salesOrder.ResetDiscount();

                    // The source order is fetched again by id, so that its repricing starts from
                    // the stored line changes made above rather than from the caller's object.
                    salesOrder = this.GetSalesOrderById(salesOrder.Id);
                    salesOrder = this.RecalculateCustomerPrice(trans.Connection, salesOrder);
                    salesOrder = this.RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = this.RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);
                    // Commit comes only after both orders are repriced; the refetch that follows
                    // hands the caller the committed values.
                    trans.Commit();
                    salesOrder = this.GetSalesOrderById(salesOrder.Id);

                    return salesOrder;
                }
                catch
                {
                    // Rollback undoes the new order, the line changes and the logs together, and
                    // the exception is then rethrown.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Merges several orders into one. The list is reversed, so the last order given becomes
        /// the target and every earlier one is merged into it. Example: [A, B, C] keeps C, copies
        /// the active lines of B and A into C, and closes B and A with status "Y", the reason in
        /// Notes and a VOID_ORDER log each. An empty list throws at _so[0], which rolls back and
        /// rethrows.
        /// </summary>
        public SalesOrder CombineOrders(Store store, User user, string deviceId, List<SalesOrder> so, string reason)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // Reverse<SalesOrder>() with an explicit type argument binds to the LINQ
                    // operator rather than List.Reverse, so the caller's list keeps its order.
                    var _so = so.Reverse<SalesOrder>().ToList();
                    SalesOrder soNew = _so[0];
                    SalesOrderExtra soeNew = soNew.ExtraDeserialize;

                    // CombineOnlineOrders is created when missing. Its SelfOrderNo is filled from
                    // the target's own SelfOrderNo only while it is still empty, so a value set by
                    // an earlier combine is kept.
                    if (soeNew.CombineOnlineOrders == null) { soeNew.CombineOnlineOrders = new CombineOnlineOrders(); }
                    if (String.IsNullOrEmpty(soeNew.CombineOnlineOrders.SelfOrderNo) && !String.IsNullOrEmpty(soeNew.SelfOrderNo)) { soeNew.CombineOnlineOrders.SelfOrderNo = soeNew.SelfOrderNo; }

                    List<string> selfOrderNo = new List<string>();
                    // Numbers from earlier combines are loaded first, so this combine appends to
                    // them. Example: a stored "S1,S2" plus a merged order's "S3" is saved back as
                    // "S1,S2,S3".
                    if (!String.IsNullOrEmpty(soeNew.CombineOnlineOrders.CombineSelfOrderNo))
                    {
                        string[] selfOrderNos = soeNew.CombineOnlineOrders.CombineSelfOrderNo.Split(new char[] { ',' });
                        if (selfOrderNos != null)
                        {
                            foreach (string t in selfOrderNos)
                            {
                                selfOrderNo.Add(t);
                            }
                        }
                    }

                    // Starts at index 1 because index 0 is the target.
                    for (int soIndex = 1; soIndex < _so.Count; soIndex++)
                    {
                        SalesOrder soi = _so[soIndex];

                        foreach (SalesOrderItem soii in soi.ActiveOrderItems)
                        {
                            // Each active line is copied with its full quantity. The source lines
                            // themselves are left as they are; only their order's status changes.
                            SalesOrderItem soiNew = this.CopyOrderItem(trans.Connection, soNew, soii, soii.Qty);
                            soNew.OrderItems.Add(soiNew);

                            // A merged order's SelfOrderNo is read inside the line loop, so an
                            // order without active lines contributes no number.
                            SalesOrderExtra soe = soi.ExtraDeserialize;
                            if (soe != null && !String.IsNullOrEmpty(soe.SelfOrderNo))
                            {
                                selfOrderNo.Add(soe.SelfOrderNo);
                            }
                        }

                        // The log records the closed order's total and the summed quantity of its
                        // active lines, with the same reason as Notes.
                        soi.Status = "Y";
                        soi.Notes = reason;
                        soi.UpdatedAt = DateTime.Now;
                        soi.Update(trans.Connection);

                        TransLog tl = new TransLog()
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = this.Store.Id,
                            ObjectType = (int)TransLogObjectType.SALES_ORDER,
                            ObjectId = soi.Id,
                            ObjectRef = soi.OrderNo,
                            ActionById = user.Id,
                            ActionByName = user.Name,
                            ActionType = TransLogActionType.VOID_ORDER.ToString(),
                            Action = String.Format("{0} -> {1} items", NumberFormat.ToString(soi.TotalAmount), NumberFormat.ToString(soi.ActiveOrderItems.Sum(x => x.Qty))),
                            ActionTime = DateTime.Now,
                            Reason = reason
                        };
                        tl.Save(trans.Connection);
                    }

                    // The service charge always comes from the store and is zeroed for a remark of
                    // exactly "TAKE-AWAY" when TakeAwayNoServiceCharge is set. The tax rate is
                    // taken from the store only when prices exclude tax; otherwise the target
                    // keeps its own TaxRate. The take-away rule can still force the tax rate to 0.
                    // The remark comparison is case-sensitive.
                    soNew.ServiceChargeRate = store.ServiceChargeRate;
                    if (soNew.Remark != null && soNew.Remark.Equals("TAKE-AWAY") && store.TakeAwayNoServiceCharge)
                    {
                        soNew.ServiceChargeRate = 0;
                    }
                    if (store.PriceTaxIncluded == false)
                    {
                        soNew.TaxRate = store.TaxRate;
                    }
                    if (soNew.Remark != null && soNew.Remark.Equals("TAKE-AWAY") && store.TakeAwayNoTax)
                    {
                        soNew.TaxRate = 0;
                    }

                    // The collected numbers are stored comma-joined, and the whole extra object is
                    // serialized back into Extra.
                    soeNew.CombineOnlineOrders.CombineSelfOrderNo = String.Join(",", selfOrderNo);
                    soNew.Extra = JsonConvert.SerializeObject(soeNew);

                    // The target gets status "D" and a ResetDiscount call, then goes through the
                    // same repricing chain as the split.
                    soNew.Status = "D";
                    soNew.ResetDiscount();

                    soNew = this.RecalculateCustomerPrice(trans.Connection, soNew);
                    soNew = this.RecalculateItemPromoPrice(trans.Connection, store, soNew);
                    soNew = this.RecalculatePromos(trans.Connection, store, deviceId, soNew);
                    soNew = this.RecalculateSalesOrder(trans.Connection, store, soNew);
                    // The refetch after commit returns the target's committed state.
                    trans.Commit();
                    soNew = this.GetSalesOrderById(soNew.Id);

                    return soNew;
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        public void AddSendToKitchenLog(User userId, SalesOrder salesorder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    var kitchenlog = new TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = this.Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesorder.Id,
                        ObjectRef = salesorder.OrderNo,
                        ActionById = userId.Id,
                        ActionByName = userId.Name,
                        ActionType = TransLogActionType.SEND_KITCHEN.ToString(),
                        Action = String.Format("Send kitchen -> total qty {0}, total amount\u00A0{1} and status {2}", 
                            NumberFormat.ToString(salesorder.ActiveOrderItems.Sum(x => x.Qty)), 
                            NumberFormat.ToString(salesorder.TotalAmount), 
                            (salesorder.IsPaid ? "is paid" : "is not paid" )),
                        ActionTime = DateTime.Now,
                        Reason = ""
                    };
                    kitchenlog.Save(trans.Connection);
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }

            }
        }

        /// <summary>
        /// Writes one PRINT_CHECK log in its own transaction. After "--" the text carries a compact
        /// JSON PaymentAmountType holding the order's TotalAmount, so the amount appears both
        /// formatted and as JSON.
        /// </summary>
        public void AddPrintCheckLog(User userId, SalesOrder salesorder)
        { 
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    PaymentAmountType checkamount = new PaymentAmountType
                    {
                        PaymentAmount = salesorder.TotalAmount
                    };
                    var checkprint = new TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = this.Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesorder.Id,
                        ObjectRef = salesorder.OrderNo,
                        ActionById = userId.Id,
                        ActionByName = userId.Name,
                        ActionType = TransLogActionType.PRINT_CHECK.ToString(),
                        Action = String.Format("Print check -> total qty {0} -> and total amount\u00A0{1} --{2}", 
                            NumberFormat.ToString(salesorder.ActiveOrderItems.Sum(x => x.Qty)), 
                            NumberFormat.ToString(salesorder.TotalAmount), 
                            JsonConvert.SerializeObject(checkamount, Formatting.None)    
                        ),
                        ActionTime = DateTime.Now,
                        Reason = ""
                    };
                    checkprint.Save(trans.Connection);
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies a voucher as a fixed discount. DiscountRate is zeroed so that the given
        /// discountAmount stands, and the voucher's id, code and title are stored on the order
        /// before totals are recalculated. The log shows OrderAmount after recalculation, the
        /// discount and the voucher title. The refetched order is returned after commit, and
        /// failures roll back and rethrow.
        /// </summary>
        public SalesOrder UpdateDiscountVoucher(Store store, User user, string deviceId, SalesOrder salesOrder, DiscountVoucher discountVoucher, decimal discountAmount)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrder.DiscountRate = 0;
                    salesOrder.DiscountAmount = discountAmount;
                    salesOrder.DiscountVoucherId = discountVoucher.Id;
                    salesOrder.DiscountVoucherCode = discountVoucher.Code;
                    salesOrder.DiscountName = discountVoucher.Title;
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    TransLog tl = new TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = this.Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = TransLogActionType.DISC_VOUCHER.ToString(),
                        Action = String.Format("{0} -> Disc {1} ({2})", NumberFormat.ToString(salesOrder.OrderAmount), NumberFormat.ToString(discountAmount), salesOrder.DiscountName),
                        ActionTime = DateTime.Now
                    };
                    tl.Save(trans.Connection);

                    trans.Commit();
                    salesOrder = this.GetSalesOrderById(salesOrder.Id);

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
        /// Applies a manual discount. A positive discountRate wins and the amount is derived from
        /// it; otherwise discountAmount is used as given. Example: an OrderAmount of 200 and a rate
        /// of 0.15 give 30 off, logged as DISC_PCT "15%". A rate of 0 with an amount of 25 is
        /// logged as DISC_AMT 25.
        /// </summary>
        public SalesOrder UpdateDiscount(Store store, User user, string deviceId, SalesOrder salesOrder, decimal discountRate, decimal discountAmount)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // The reset comes first, and the percentage branch then reads OrderAmount as
                    // it stands after the reset.
                    salesOrder.ResetDiscount();

                    if (discountRate > 0)
                    {
                        salesOrder.DiscountRate = discountRate;
                        salesOrder.DiscountAmount = salesOrder.OrderAmount * discountRate;
                    }
                    else
                    {
                        salesOrder.DiscountRate = 0;
                        salesOrder.DiscountAmount = discountAmount;
                    }
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    TransLog tl = new TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = this.Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionTime = DateTime.Now
                    };
                    // The log type follows the same branch as the discount, so the rate takes
                    // precedence here too; it is shown multiplied by 100.
                    if (discountRate > 0)
                    {
                        tl.ActionType = TransLogActionType.DISC_PCT.ToString();
                        tl.Action = String.Format("{0} -> Disc {1}%", NumberFormat.ToString(salesOrder.OrderAmount), NumberFormat.ToString(discountRate * 100));
                    }
                    else
                    {
                        tl.ActionType = TransLogActionType.DISC_AMT.ToString();
                        tl.Action = String.Format("{0} -> Disc {1}", NumberFormat.ToString(salesOrder.OrderAmount), NumberFormat.ToString(discountAmount));
                    }
                    tl.Save(trans.Connection);

                    trans.Commit();
                    salesOrder = this.GetSalesOrderById(salesOrder.Id);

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
        /// Voids one line. The VOID_ITEM log is written first, while the line still holds its
        /// amount and quantity. The line is then soft-deleted, any top-up it earned is taken out of
        /// the order's deposit summary, and the order is repriced, committed and refetched. On
        /// failure the method rolls back and returns null rather than rethrowing, so callers must
        /// check for null.
        /// </summary>
        public SalesOrder VoidOrderItem(Store store, User user, string deviceId, SalesOrder salesOrder, SalesOrderItem salesOrderItem, string reason)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    string itemVariantName = "";
                    if (salesOrderItem.HasVariant)
                    {
                        itemVariantName = salesOrderItem.ItemVariantName;
                    }

                    TransLog tl = new TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = this.Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = TransLogActionType.VOID_ITEM.ToString(),
                        ActionTime = DateTime.Now,
                        Reason = reason
                    };
                    // The JSON added after "--" identifies the voided line by its id and by this
                    // log's ActionTime formatted as "yyyy-MM-dd HH:mm:ss".
                    TransLogObjectId oid = new TransLogObjectId()
                    {
                        ObjectSalesOrderItemId = salesOrderItem.Id,
                        ObjectActionTime = tl.ActionTime.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    // The placeholders run out of order: {4}, the bracketed variant, follows the
                    // item name, and {3}, the JSON, comes last.
                    tl.Action = String.Format("{0} -> {1}x {2}{4} --{3}", NumberFormat.ToString(salesOrderItem.Amount), NumberFormat.ToString(salesOrderItem.Qty), salesOrderItem.ItemName, JsonConvert.SerializeObject(oid), (itemVariantName.Length > 0 ? string.Format("({0})", itemVariantName) : ""));
                    tl.Save(trans.Connection);

                    salesOrderItem.Deleted = true;
                    salesOrderItem.UpdatedAt = DateTime.Now;
                    salesOrderItem.SoftDelete(trans.Connection);

                    #region Refund Topup
                    // A line with no extra data or no EarnedAmount counts as 0, which leaves the
                    // deposit untouched.
                    decimal itemEarnedAmount = salesOrderItem.ExtraDeserialize?.EarnedAmount ?? 0;
                    if (itemEarnedAmount > 0)
                    {
                        // The top-up is lowered by the earned amount, and the ending balance is
                        // rebuilt as beginning plus the new top-up. Example: beginning 50, top-up
                        // 30 and earned 10 give a top-up of 20 and an ending of 70.
                        DepositSummary deposit = salesOrder.ExtraDeserialize.DepositSummaryConverter;
                        decimal beginning = deposit.Beginning;
                        decimal topup = deposit.Topup - itemEarnedAmount;
                        decimal ending = beginning + topup;

                        DepositSummary _deposit = salesOrder.ExtraDeserialize.DepositSummaryAdd(beginning,
                            topup,
                            ending);

                        // The updated summary is written back into the order's serialized Extra
                        // before repricing runs.
                        SalesOrderExtra _soe = salesOrder.ExtraDeserialize;
                        _soe.DepositSummaryConverter = _deposit;
                        salesOrder.Extra = JsonConvert.SerializeObject(_soe, Formatting.None);
                    }
                    #endregion Refund Topup

                    salesOrder.ResetDiscount();

                    salesOrder = this.RecalculateCustomerPrice(trans.Connection, salesOrder);
                    salesOrder = this.RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    // Promos are recalculated only when ProductComboId is zero or more; other
                    // values skip that step.
                    if (salesOrderItem.ProductComboId >= 0)
                    {
                        salesOrder = this.RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    }
                    salesOrder = this.RecalculateSalesOrder(trans.Connection, store, salesOrder);
                    trans.Commit();
                    salesOrder = this.GetSalesOrderById(salesOrder.Id);

                    return salesOrder;
                }
                catch
                {
                    trans.Rollback();
                    return null;
                }
            }
        }

        /// <summary>
        /// Deducts the raw materials of a product that is not stock-tracked itself. Materials come
        /// from the variant's Extra when a variant is given, and from the product's Extra
        /// otherwise. Each material moves qty times its own quantity; for example, selling 2 with a
        /// material quantity of 0.5 deducts 1. Only tracked materials change. A null or empty
        /// Extra, or a missing Materials list, does nothing.
        /// </summary>
        void UpdateStockMaterialBySalesOrder(SQLiteConnection conn, Product product, ProductVariant productVariant, decimal qty)
        {
            //Material Stock
            string extra = null;
            if (productVariant != null)
            {
                extra = productVariant.Extra;
            }
            else
            {
                extra = product.Extra;
            }

            if (extra != null && extra.Length > 0)
            {
                ProductExtra pe = JsonConvert.DeserializeObject<ProductExtra>(extra);
                if (pe.Materials != null)
                {
                    foreach (ProductMaterial pm in pe.Materials)
                    {
                        decimal itemStockQty = qty * Convert.ToDecimal(pm.Qty);

                        Product materialProduct = DataAccess.Instance.GetProductById(pm.MaterialProductId);
                        if (materialProduct != null && materialProduct.TrackInventory)
                        {
                            // A MaterialProductVariantId above 0 selects a variant, which is
                            // reduced only when its StockQty covers the amount and is otherwise
                            // left as is. Without a variant, the material product row is reduced.
                            if (pm.MaterialProductVariantId > 0)
                            {
                                ProductVariant materialProductVariant = DataAccess.Instance.GetProductVariantById(pm.MaterialProductVariantId);
                                if (materialProductVariant != null && materialProductVariant.StockQty >= itemStockQty)
                                {
                                    materialProductVariant.StockQty -= itemStockQty;
                                    materialProductVariant.UpdateStockQty(conn);
                                }
                            }
                            else
                            {
                                materialProduct.StockQty -= itemStockQty;
                                materialProduct.UpdateStockQty(conn);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts stock back for a returned order by running the stock update in return mode inside
        /// its own transaction; failures roll back and rethrow.
        /// </summary>
        public void UpdateStockBySalesReturn(SalesOrder salesOrder)
        {
            using (var trans = _dbConn.BeginTransaction())
            {
                try
                {
                    this.UpdateStockBySalesOrder(trans.Connection, salesOrder, true);
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies one order to stock. Tracked products change on the variant when the line names
        /// one, and on the product otherwise. A return adds to StockQty and a normal sale subtracts
        /// from it, but a sale paid with payment type "CD" adds to HoldQty instead. Untracked
        /// products pass the quantity to UpdateStockMaterialBySalesOrder. Every write uses the
        /// given connection, so the caller owns the transaction.
        /// </summary>
        public void UpdateStockBySalesOrder(SQLiteConnection conn, SalesOrder salesOrder, bool isReturnStock = false)
        {
            PaymentMode paymentMode = this.GetPaymentModeById(salesOrder.PaymentModeId);
            bool isTrackStockOnPayment = true;
            // The "CD" check applies only when not returning, so a return leaves
            // isTrackStockOnPayment true. A missing payment mode also leaves it true.
            if (!isReturnStock && paymentMode != null && paymentMode.PaymentTypeId.Equals("CD"))
            {
                isTrackStockOnPayment = false;
            }

            if (salesOrder.ActiveOrderItems != null)
            {
                foreach (SalesOrderItem orderItem in salesOrder.ActiveOrderItems)
                {
                    // Product ids of 1 or less are skipped. This filter covers only the line's own
                    // product; child products below have their own check.
                    if (orderItem.ProductId > 1)
                    {
                        Product product = this.GetProductById(orderItem.ProductId);
                        if (product != null)
                        {
                            ProductVariant productVariant = null;
                            if (orderItem.ProductVariantId > 0)
                            {
                                productVariant = this.GetProductVariantById(orderItem.ProductVariantId);
                            }

                            if (product.TrackInventory)
                            {
                                // When the line has a unit of measure, the quantity is scaled by
                                // the converter of the matching UomID in the variant's or the
                                // product's Uoms list. A missing unit or converter counts as 1.
                                // Example: 3 units with a converter of 12 move 36.
                                if (orderItem.ExtraUom != null && orderItem.ExtraUom.UomID != null)
                                {
                                    if (productVariant != null)
                                    {
                                        UOM uom = null;
                                        if (productVariant != null && productVariant.Extra != null && productVariant.Extra.Length > 0 && productVariant.ExtraDeserialize.Uoms != null)
                                        {
                                            uom = productVariant.ExtraDeserialize.Uoms.Where(x => x.UomID == orderItem.ExtraUom.UomID).FirstOrDefault();
                                        }
                                        decimal uomConverter = (uom != null && uom.Converter != null) ? uom.DecimalConverter : 1;
                                        if (isReturnStock)
                                        {
                                            productVariant.StockQty += (orderItem.Qty * uomConverter);
                                        }
                                        else if (isTrackStockOnPayment)
                                        {
                                            productVariant.StockQty -= (orderItem.Qty * uomConverter);
                                        }
                                        else
                                        {
                                            productVariant.HoldQty += (orderItem.Qty * uomConverter);
                                        }
                                        productVariant.UpdateStockQty(conn);
                                    }
                                    else
                                    {
                                        UOM uom = null;
                                        if (product != null && product.Extra != null && product.Extra.Length > 0 && product.ExtraDeserialize.Uoms != null)
                                        {
                                            uom = product.ExtraDeserialize.Uoms.Where(x => x.UomID == orderItem.ExtraUom.UomID).FirstOrDefault();
                                        }
                                        decimal uomConverter = (uom != null && uom.Converter != null) ? uom.DecimalConverter : 1;
                                        if (isReturnStock)
                                        {
                                            product.StockQty += (orderItem.Qty * uomConverter);
                                        }
                                        else if (isTrackStockOnPayment)
                                        {
                                            product.StockQty -= (orderItem.Qty * uomConverter);
                                        }
                                        else
                                        {
                                            product.HoldQty += (orderItem.Qty * uomConverter);
                                        }
                                        product.UpdateStockQty(conn);
                                    }
                                }
                                else if (productVariant != null)
                                {
                                    if (isReturnStock)
                                    {
                                        productVariant.StockQty += orderItem.Qty;
                                    }
                                    else if (isTrackStockOnPayment)
                                    {
                                        productVariant.StockQty -= orderItem.Qty;
                                    }
                                    else
                                    {
                                        productVariant.HoldQty += orderItem.Qty;
                                    }
                                    productVariant.UpdateStockQty(conn);
                                }
                                else
                                {
                                    if (isReturnStock)
                                    {
                                        product.StockQty += orderItem.Qty;
                                    }
                                    else if (isTrackStockOnPayment)
                                    {
                                        product.StockQty -= orderItem.Qty;
                                    }
                                    else
                                    {
                                        product.HoldQty += orderItem.Qty;
                                    }
                                    product.UpdateStockQty(conn);
                                }
                            }
                            else
                            {
                                // For untracked products, materials are deducted only while
                                // isTrackStockOnPayment is true, so a "CD" sale changes no
                                // material stock.
                                if (isTrackStockOnPayment)
                                {
                                    this.UpdateStockMaterialBySalesOrder(conn, product, productVariant, orderItem.Qty);
                                }
                            }
                        }
                    }

                    #region child item
                    // Child products are processed for every active line, even when the line's own
                    // product was skipped. Each child moves the parent Qty times the child Qty
                    // times the child's unit converter. Example: 2 parents with 3 children each
                    // and a converter of 1 move 6.
                    if (orderItem.OrderItemProducts != null)
                    {
                        foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
                        {
                            if (orderItemProduct.ProductId > 1)
                            {
                                Product product = this.GetProductById(orderItemProduct.ProductId);
                                if (product != null)
                                {
                                    ProductVariant productVariant = null;
                                    if (orderItemProduct.ProductVariantId > 0)
                                    {
                                        productVariant = this.GetProductVariantById(orderItemProduct.ProductVariantId);
                                    }

                                    if (product.TrackInventory)
                                    {
                                        // The converter comes from the child's own Extra.Uom and
                                        // defaults to 1 when any part of it is missing.
                                        decimal uomConverter = orderItemProduct != null && orderItemProduct.Extra != null && orderItemProduct.Extra.Length > 0 && orderItemProduct.ExtraDeserialize != null && orderItemProduct.ExtraDeserialize.Uom != null ? orderItemProduct.ExtraDeserialize.Uom.Converter : 1;
                                        if (productVariant != null)
                                        {
                                            if (isReturnStock)
                                            {
                                                productVariant.StockQty += (orderItem.Qty * orderItemProduct.Qty * uomConverter);
                                            }
                                            else if (isTrackStockOnPayment)
                                            {
                                                productVariant.StockQty -= (orderItem.Qty * orderItemProduct.Qty * uomConverter);
                                            }
                                            else
                                            {
                                                productVariant.HoldQty += (orderItem.Qty * orderItemProduct.Qty * uomConverter);
                                            }
                                            productVariant.UpdateStockQty(conn);
                                        }
                                        else
                                        {
                                            if (isReturnStock)
                                            {
                                                product.StockQty += (orderItem.Qty * orderItemProduct.Qty * uomConverter);
                                            }
                                            else if (isTrackStockOnPayment)
                                            {
                                                product.StockQty -= (orderItem.Qty * orderItemProduct.Qty * uomConverter);
                                            }
                                            else
                                            {
                                                product.HoldQty += (orderItem.Qty * orderItemProduct.Qty * uomConverter);
                                            }
                                            product.UpdateStockQty(conn);
                                        }
                                    }
                                    else
                                    {
                                        // Untracked child products pass the parent Qty times the
                                        // child Qty to material deduction, without applying a unit
                                        // converter.
                                        if (isTrackStockOnPayment)
                                        {
                                            decimal itemStockQty = orderItem.Qty * orderItemProduct.Qty;
                                            this.UpdateStockMaterialBySalesOrder(conn, product, productVariant, itemStockQty);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion child item
                }
            }
        }
    }
}
