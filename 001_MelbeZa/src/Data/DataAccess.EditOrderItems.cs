/*
 * Edits the line items of a sales order inside SQLite transactions. It changes price, quantity,
 * discount, serial number, notes and item voucher; swaps a free item's variant; copies an item
 * with its addons and combo products, either stored or in memory only; and splits part of an
 * item's quantity into another order. The writing methods open a transaction on _dbConn, write the
 * item rows, and then run the order's recalculation chain (customer price, item promo price,
 * promos, order totals) before committing; UpdateOrderItem also writes TransLog audit rows, and
 * SplitOrderItem writes one. On any exception they roll back and rethrow. After commit the order
 * is reloaded with GetSalesOrderById, so callers get stored state rather than the objects they
 * passed in. CopyOrderItem is the stored copy used both by restaurant-mode edits and by splits.
 */
using Newtonsoft.Json;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Steps run in a fixed order: create the order if needed, attach a new item, record a
        /// restaurant-mode copy, write audit logs by comparing the stored values with the requested
        /// ones, apply the new values, handle the item voucher, update the deposit summary, then
        /// reload, recalculate, commit and reload again. The logging must come before the
        /// assignments, because it reads the item's old Qty, Price and discount fields.
        /// </summary>
        public SalesOrder UpdateOrderItem(Store store, User user, string deviceId, SalesOrder salesOrder, SalesOrderItem salesOrderItem, decimal price, decimal qty, decimal discountRate, decimal discountAmount, string serialNo, string notes,bool isTakeAway, DiscountVoucher discountVoucher = null, bool isItemDiscountManual = false)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    // Holds the id of the soft-deleted copy made in restaurant mode. It goes into
                    // every log's JSON tail so the log can point at both rows. It stays null when
                    // no copy is made.
                    string phantomID = null;

                    // Becomes true only when the caller supplied a price different from the stored
                    // one. It is passed to the final RecalculateCustomerPrice call; on the
                    // unchanged-price path it is still false.
                    bool isManual = false;

                    // A null order means this is the first item of a new order. The order is
                    // created on the transaction's connection, so a later failure rolls it back
                    // too.
                    if (salesOrder == null)
                        salesOrder = CreateSalesOrder(trans.Connection, store, user, deviceId);

                    // An item with no SalesOrderId is not stored yet. It is saved and added to the
                    // in-memory OrderItems so that the price lookup below and the recalculations
                    // can find it.
                    if (salesOrderItem.SalesOrderId == null)
                    {
                        salesOrderItem.SalesOrderId = salesOrder.Id;
                        salesOrderItem.Save(trans.Connection);

                        salesOrder.OrderItems.Add(salesOrderItem);
                    }

                    // Read before any field changes, so it reflects the item's previous voucher
                    // state. It supplies EarnedAmount for the value note and the voucher-clearing
                    // branch further down.
                    var extra = salesOrderItem.ExtraDeserialize;

                    if (store.RestoMode)
                    {
                        // Applies when the order was posted later than the item was created. A
                        // copy is made whose quantity is the old quantity minus the new one. For
                        // example, going from 5 to 3 records a copy of 2, while going from 3 to 5
                        // records a copy of -2.
                        if (DateTime.Compare(salesOrder.PostedAt, salesOrderItem.CreatedAt) > 0)
                        {
                            // CopyOrderItem saves the copy as a live row first; it is then marked
                            // deleted and soft-deleted, so it only remains as a record of the
                            // quantity change. It is also added to OrderItems in memory.
                            var copiedItem = CopyOrderItem(trans.Connection, salesOrder, salesOrderItem, salesOrderItem.Qty - qty);

                            copiedItem.Deleted = true;
                            copiedItem.UpdatedAt = DateTime.Now;
                            copiedItem.SoftDelete(trans.Connection);

                            salesOrder.OrderItems.Add(copiedItem);

                            phantomID = copiedItem.Id;
                        }
                    }

                    // The whole logging block is skipped when the requested price and quantity
                    // equal the stored ones and no differing positive discount is requested.
                    if (salesOrderItem.Qty != qty || salesOrderItem.Price != price || (discountRate > 0 && salesOrderItem.DiscountRate != discountRate || (discountAmount > 0 && salesOrderItem.DiscountAmount != discountAmount)))
                    {
                        //Add log
                        var itemVariant = "";
                        // A non-empty variant name is appended to each log text in parentheses
                        // after the item name.
                        if (salesOrderItem.HasVariant)
                           itemVariant = salesOrderItem.ItemVariantName;

                        if (salesOrderItem.Price != price)
                        {
                            // Price-change log. The action text is old price -> new price, the
                            // current quantity, x, the item name and variant, then -- and the JSON
                            // from objectLog. Every log in this method uses the same Store.Id,
                            // order id, order number and acting user.
                            var transLog = new TransLog
                            {
                                Id = Guid.NewGuid().ToString(),
                                StoreId = Store.Id,
                                ObjectType = (int)TransLogObjectType.SALES_ORDER,
                                ObjectId = salesOrder.Id,
                                ObjectRef = salesOrder.OrderNo,
                                ActionById = user.Id,
                                ActionByName = user.Name,
                                ActionTime = DateTime.Now,
                                Reason = "Update harga"
                            };

                            // The JSON tail carries the item id, the restaurant copy id (or null)
                            // and the action time formatted to the second, so the log can be
                            // matched back to the rows.
                            var objectLog = new TransLogObjectId()
                            {
                                ObjectSalesOrderItemId = salesOrderItem.Id,
                                ObjectSalesOrderItemIdResto = phantomID,
                                ObjectActionTime = transLog.ActionTime.ToString("yyyy-MM-dd HH:mm:ss")
                            };

                            transLog.ActionType = TransLogActionType.UPDATE_PRICE.ToString();
                            transLog.Action = $"{NumberFormat.ToString(salesOrderItem.Price)} -> {NumberFormat.ToString(price)}, {NumberFormat.ToString(salesOrderItem.Qty)}x {salesOrderItem.ItemName}{(itemVariant.Length > 0 ? $"({itemVariant})" : "")} --{JsonConvert.SerializeObject(objectLog)}";

                            transLog.Save(trans.Connection);
                        }

                        if (salesOrderItem.Qty != qty)
                        {
                            var transLog = new TransLog
                            {
                                Id = Guid.NewGuid().ToString(),
                                StoreId = Store.Id,
                                ObjectType = (int)TransLogObjectType.SALES_ORDER,
                                ObjectId = salesOrder.Id,
                                ObjectRef = salesOrder.OrderNo,
                                ActionById = user.Id,
                                ActionByName = user.Name,
                                ActionTime = DateTime.Now,
                                Reason = "Update jumlah item"
                            };

                            var objectLog = new TransLogObjectId()
                            {
                                ObjectSalesOrderItemId = salesOrderItem.Id,
                                ObjectSalesOrderItemIdResto = phantomID,
                                ObjectActionTime = transLog.ActionTime.ToString("yyyy-MM-dd HH:mm:ss")
                            };

                            // A raised quantity logs ADD_QTY with the units added, and a lowered
                            // one logs REDUCE_QTY with the units removed. For example, 2 -> 5 logs
                            // 3x and 5 -> 2 also logs 3x. Equal quantities never reach here
                            // because of the check above.
                            if (salesOrderItem.Qty < qty)
                            {
                                transLog.ActionType = TransLogActionType.ADD_QTY.ToString();
                                transLog.Action = $"{NumberFormat.ToString(salesOrderItem.Qty)} -> {NumberFormat.ToString(qty)}, {NumberFormat.ToString((qty - salesOrderItem.Qty))}x {salesOrderItem.ItemName}{(itemVariant.Length > 0 ? $"({itemVariant})" : "")} --{JsonConvert.SerializeObject(objectLog)}";
                            }
                            else
                            {
                                transLog.ActionType = TransLogActionType.REDUCE_QTY.ToString();
                                transLog.Action = $"{NumberFormat.ToString(salesOrderItem.Qty)} -> {NumberFormat.ToString(qty)}, {NumberFormat.ToString((salesOrderItem.Qty - qty))}x {salesOrderItem.ItemName}{(itemVariant.Length > 0 ? $"({itemVariant})" : "")} --{JsonConvert.SerializeObject(objectLog)}";
                            }

                            transLog.Save(trans.Connection);
                        }



                        // Captures whether the stored discount was a percentage, before the new
                        // values overwrite it. The rate-versus-amount choice below depends on
                        // this.
                        bool wasDiscPct = salesOrderItem.DiscountRate > 0;

                        // Old discount text for the log. A stored rate is a fraction shown times
                        // 100 with a percent sign, so 0.15 shows as 15 percent; otherwise the
                        // plain amount is shown.
                        var prevDiscount = salesOrderItem.DiscountRate > 0 ? string.Format("{0} %", salesOrderItem.DiscountRate * 100) : string.Format("{0}", salesOrderItem.DiscountAmount);

                        // A percentage log is written when a positive rate is requested and the
                        // old discount was an amount or had a different rate. Because of the
                        // else-if, an amount is logged only when no rate is requested, and only if
                        // the old discount was a percentage or the amount differs. Clearing both
                        // to zero writes no discount log.
                        if (discountRate > 0 && (!wasDiscPct || salesOrderItem.DiscountRate != discountRate))
                        {
                            var transLog = new TransLog
                            {
                                Id = Guid.NewGuid().ToString(),
                                StoreId = Store.Id,
                                ObjectType = (int)TransLogObjectType.SALES_ORDER,
                                ObjectId = salesOrder.Id,
                                ObjectRef = salesOrder.OrderNo,
                                ActionById = user.Id,
                                ActionByName = user.Name,
                                ActionTime = DateTime.Now,
                                Reason = "Update persen diskon"
                            };

                            var objectLog = new TransLogObjectId()
                            {
                                ObjectSalesOrderItemId = salesOrderItem.Id,
                                ObjectSalesOrderItemIdResto = phantomID,
                                ObjectActionTime = transLog.ActionTime.ToString("yyyy-MM-dd HH:mm:ss")
                            };

                            transLog.ActionType = TransLogActionType.DISC_PCT_ITEM.ToString();
                            transLog.Action = $"{(prevDiscount)} -> {NumberFormat.ToString(discountRate * 100)}%, {NumberFormat.ToString(salesOrderItem.Qty)}x {salesOrderItem.ItemName}{(itemVariant.Length > 0 ? $"({itemVariant})" : "")} --{JsonConvert.SerializeObject(objectLog)}";

                            transLog.Save(trans.Connection);
                        }
                        else if (discountAmount > 0 && (wasDiscPct || salesOrderItem.DiscountAmount != discountAmount))
                        {
                            var transLog = new TransLog
                            {
                                Id = Guid.NewGuid().ToString(),
                                StoreId = Store.Id,
                                ObjectType = (int)TransLogObjectType.SALES_ORDER,
                                ObjectId = salesOrder.Id,
                                ObjectRef = salesOrder.OrderNo,
                                ActionById = user.Id,
                                ActionByName = user.Name,
                                ActionTime = DateTime.Now,
                                Reason = "Update jumlah diskon"
                            };

                            var objectLog = new TransLogObjectId()
                            {
                                ObjectSalesOrderItemId = salesOrderItem.Id,
                                ObjectSalesOrderItemIdResto = phantomID,
                                ObjectActionTime = transLog.ActionTime.ToString("yyyy-MM-dd HH:mm:ss")
                            };


                            transLog.ActionType = TransLogActionType.DISC_AMT_ITEM.ToString();
                            transLog.Action = $"{(prevDiscount)} -> {NumberFormat.ToString(discountAmount)}, {NumberFormat.ToString(salesOrderItem.Qty)}x {salesOrderItem.ItemName}{(itemVariant.Length > 0 ? $"({itemVariant})" : "")} --{JsonConvert.SerializeObject(objectLog)}";

                            transLog.Save(trans.Connection);
                        }
                        
                    }

                    // Any non-empty serial number forces the quantity to 1 and ignores the
                    // requested quantity. A null or empty serial keeps the requested quantity. The
                    // logs above used the requested quantity.
                    salesOrderItem.SerialNo = serialNo;
                    
                    if(serialNo != null && serialNo.Length > 0)
                    {
                        salesOrderItem.Qty = 1;
                    }
                    else
                    {
                        salesOrderItem.Qty = qty;
                    }

                  
                    // A changed price is stored as a manual price. OriginalPrice is captured only
                    // while it is 0, so edits from 10000 to 8000 and then to 7000 keep
                    // OriginalPrice at 10000.
                    if (salesOrderItem.Price != price)
                    {
                        if (salesOrderItem.OriginalPrice == 0)
                            salesOrderItem.OriginalPrice = salesOrderItem.Price;

                        salesOrderItem.Price = price;

                        isManual = true;
                    }
                    else
                    {
                        // With the price unchanged, customer pricing is recalculated and the item
                        // takes the price from its entry in the recalculated order. That lookup
                        // needs the item's Id to be present in OrderItems; otherwise
                        // FirstOrDefault returns null and reading Price throws.
                        salesOrder = RecalculateCustomerPrice(trans.Connection, salesOrder, isManual);

                        salesOrderItem.Price = salesOrder.OrderItems.Where(x => x.Id == salesOrderItem.Id).FirstOrDefault().Price;
                    }

                    // A rate is turned into an amount over the gross, qty x (price + addon), and
                    // capped at the gross. For example, qty 2, price 10000, addon 2000 and rate
                    // 0.1 give a gross of 24000 and a discount of 2400. The cap only matters for
                    // rates above 1. A requested amount with no rate is used as given.
                    if (discountRate > 0)
                    {
                        discountAmount = discountRate * (salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice));

                        if (discountAmount > salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice))
                        {
                            discountAmount = salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice);
                        }
                    }

                    salesOrderItem.DiscountRate = discountRate;

                    salesOrderItem.DiscountAmount = discountAmount;

                    // Net amount is the gross minus the discount, using the final quantity (1 when
                    // a serial number is set). The previous example gives 21600.
                    salesOrderItem.Amount = (salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice)) - salesOrderItem.DiscountAmount;

                    // Total weight scales the unit weight by the final quantity.
                    salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;

                    if (salesOrderItem.ProductId == 1)
                    {
                        // For items with ProductId 1, a note already holding the value text is
                        // rebuilt from extra.EarnedAmount times the quantity, and the notes
                        // argument is ignored. For example, EarnedAmount 50000 and qty 3 give a
                        // value of 150000. Any other note is replaced by notes.
                        if(salesOrderItem.FNote.Contains("Value : Rp"))
                        {
                            salesOrderItem.Note = $"Value : Rp {NumberFormat.ToStringInt(extra.EarnedAmount * salesOrderItem.Qty) }";
                        }
                        else
                        {
                            salesOrderItem.Note = notes;
                        }
                        
                    }
                    else
                    {
                        // For take-away, the marker is put on its own line ahead of the notes,
                        // with null treated as empty. The assignment after this block then stores
                        // the same prefixed text.
                        if (isTakeAway)
                        {
                            if (notes == null)
                                notes = "";

                            notes = $"[TAKE-AWAY]\n{notes}";

                            salesOrderItem.Note = notes;
                        }

                        salesOrderItem.Note = notes;
                    }
                             

                    // Applying an item voucher: when the order itself carries this voucher id, the
                    // order-level discount is reset and saved before the voucher is recorded on
                    // the item.
                    if (discountVoucher != null)
                    {
                        if (salesOrder.DiscountVoucherId == discountVoucher.Id)
                        {
                            salesOrder.ResetDiscount();

                            salesOrder.Update(trans.Connection);
                        }

                        var transLog = new TransLog
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = Store.Id,
                            ObjectType = (int)TransLogObjectType.SALES_ORDER,
                            ObjectId = salesOrder.Id,
                            ObjectRef = salesOrder.OrderNo,
                            ActionById = user.Id,
                            ActionByName = user.Name,
                            ActionTime = DateTime.Now,
                            Reason = "Apply voucher item"
                        };

                        // A percentage voucher replaces the item's DiscountAmount with
                        // CalcMaxDiscount, using the voucher's MaxDiscountManual. The log text
                        // shows FAmount as it stood before that replacement.
                        if (discountVoucher.DiscountRate > 0)
                        {
                            transLog.ActionType = TransLogActionType.DISC_VOUCHER_PCT_ITEM.ToString();
                            transLog.Action = $"{salesOrderItem.FAmount} -> Disc {NumberFormat.ToString(discountRate * 100)}% ({discountVoucher.Title})";

                            salesOrderItem.DiscountAmount = salesOrderItem.CalcMaxDiscount(discountVoucher.MaxDiscountManual);
                        }
                        else
                        {
                            transLog.ActionType = TransLogActionType.DISC_VOUCHER_AMT_ITEM.ToString();
                            transLog.Action = $"{salesOrderItem.FAmount} -> Disc {NumberFormat.ToString(discountAmount)} ({discountVoucher.Title})";
                        }

                        transLog.Save(trans.Connection);

                        var itemExtra = salesOrderItem.ExtraDeserialize;

                        // A voucher with Id 0 and a positive discount is recorded as a manual
                        // discount: id 0, empty code and name, and the manual flag set. The
                        // voucher object itself is stored in DiscountVoucherData either way.
                        var zeroVoucher = discountVoucher.Id == 0 && discountAmount > 0;

                        itemExtra.DiscountVoucherId = zeroVoucher ? 0 : discountVoucher.Id;
                        itemExtra.DiscountVoucherCode = zeroVoucher ? "" : discountVoucher.Code;
                        itemExtra.DiscountVoucherName = zeroVoucher ? "" : discountVoucher.Title;
                        itemExtra.DiscountVoucherManually = zeroVoucher;
                        itemExtra.DiscountVoucherData = discountVoucher;

                        // The updated extra data is written back into the item as JSON, and that
                        // string is what gets stored.
                        salesOrderItem.Extra = JsonConvert.SerializeObject(itemExtra);
                    }
                    else
                    {
                        if (extra.DiscountVoucherId != 0)
                        {
                            var transLog = new TransLog
                            {
                                Id = Guid.NewGuid().ToString(),
                                StoreId = Store.Id,
                                ObjectType = (int)TransLogObjectType.SALES_ORDER,
                                ObjectId = salesOrder.Id,
                                ObjectRef = salesOrder.OrderNo,
                                ActionById = user.Id,
                                ActionByName = user.Name,
                                ActionTime = DateTime.Now,
                                Reason = "Remove voucher item"
                            };
                        }

                        // With no voucher, every voucher field in extra is cleared. The manual
                        // flag is set only when a positive discount amount is kept and the caller
                        // marked it manual; a rate converted above also counts as an amount here.
                        var manualDiscount = discountAmount > 0 && isItemDiscountManual;

                        extra.DiscountVoucherId = 0;
                        extra.DiscountVoucherCode = "";
                        extra.DiscountVoucherName = "";
                        extra.DiscountVoucherManually = manualDiscount;
                        extra.DiscountVoucherData = null;

                        salesOrderItem.Extra = JsonConvert.SerializeObject(extra);
                    }

                    

                    // The item row is stored before the order is reloaded and recalculated below.
                    salesOrderItem.UpdatedAt = DateTime.Now;
                    
                    salesOrderItem.Update(_dbConn);

                    // For ProductId 1 items with a variant, the order's deposit summary is
                    // rebuilt. Its total is the sum of PriceAddonQty over active ProductId 1
                    // items, and the ending value is Beginning plus that total. For example,
                    // Beginning 100000 with items of 50000 and 25000 gives a total of 75000 and an
                    // end of 175000.
                    if (salesOrderItem.ProductId == 1 && salesOrderItem.ProductVariantId > 0)
                    {
                        var salesOrderExtra = salesOrder.ExtraDeserialize;
                        var currentSummary = salesOrderExtra.DepositSummaryConverter;

                        // recalculate 
                        var totalDP = salesOrder.ActiveOrderItems.Where(id => id.ProductId == 1).Sum(p => p.PriceAddonQty);

                        var depositSummary = salesOrderExtra.DepositSummaryAdd(currentSummary.Beginning, totalDP, currentSummary.Beginning + totalDP);

                        salesOrderExtra.DepositSummaryConverter = depositSummary;

                        // The summary is serialized without indentation into the order's Extra,
                        // and the order row is saved.
                        salesOrder.Extra = JsonConvert.SerializeObject(salesOrderExtra, Formatting.None);

                        salesOrder.Update(trans.Connection);
                    }

                    // The order is reloaded and its discount reset, and then the chain runs in
                    // order. Each step takes the order returned by the step before it, so customer
                    // prices are settled before item promo prices, promos and the order totals.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true);

                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(trans.Connection, salesOrder, isManual);
                    salesOrder = RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    // After commit the order is reloaded again, so the returned object reflects
                    // the committed rows.
                    trans.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true);

                    return salesOrder;
                }
                catch (Exception)
                {
                    // The rollback undoes every write in this call, including a newly created
                    // order, the restaurant copy and the logs. A bare throw keeps the original
                    // stack trace.
                    trans.Rollback();

                    throw;
                }
            }
        }


        /// <summary>
        /// Sets a new variant id and name on the item and saves the item and the order, then
        /// commits and returns the reloaded order. No log is written and no recalculation runs.
        /// </summary>
        public SalesOrder UpdateFreeOrderItemVariant(User user, Store store, SalesOrder salesOrder, SalesOrderItem salesOrderItem, ProductVariant variant)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    salesOrderItem.ProductVariantId = variant.Id;
                    salesOrderItem.ItemVariantName = variant.Name;

                    salesOrderItem.UpdatedAt = DateTime.Now;

                    salesOrderItem.Update(_dbConn);
                    salesOrder.Update(_dbConn);

                    trans.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true);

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
        /// Stores a copy of an item, with a new id, under the given order and with the given
        /// quantity. Addons and combo products are copied with new ids pointing at the copy, and
        /// each is saved as it is built. The item row is saved last, after its addon price,
        /// discount and amount have been recomputed for the new quantity. Callers pass the
        /// transaction's connection so all of these rows roll back together.
        /// </summary>
        private SalesOrderItem CopyOrderItem(SQLiteConnection conn, SalesOrder salesOrder, SalesOrderItem originalOrderItem, decimal qty)
        {
            //Copy ordered item
            var copiedOrderItem = new SalesOrderItem()
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = originalOrderItem.StoreId,
                SalesOrderId = salesOrder.Id,
                ProductGroupId = originalOrderItem.ProductGroupId,
                ProductId = originalOrderItem.ProductId,
                ProductVariantId = originalOrderItem.ProductVariantId,
                ProductComboId = originalOrderItem.ProductComboId,
                ItemName = originalOrderItem.ItemName,
                ItemVariantName = originalOrderItem.ItemVariantName,
                ItemPhotoUrl = originalOrderItem.ItemPhotoUrl,
                SerialNo = originalOrderItem.SerialNo,
                OriginalPrice = originalOrderItem.OriginalPrice,
                Price = originalOrderItem.Price,
                AddonPrice = originalOrderItem.AddonPrice,
                Weight = originalOrderItem.Weight,
                Qty = qty,
                DiscountRate = originalOrderItem.DiscountRate,
                DiscountAmount = originalOrderItem.DiscountAmount,
                Amount = originalOrderItem.Amount,
                TotalWeight = originalOrderItem.TotalWeight,
                LoyaltyPoints = originalOrderItem.LoyaltyPoints,
                TotalLoyaltyPoints = originalOrderItem.TotalLoyaltyPoints,
                Note = originalOrderItem.Note,
                Extra = originalOrderItem.Extra
            };

            // Fresh lists, so the copy never shares collections with the original.
            copiedOrderItem.OrderItemAddons = new List<SalesOrderItemAddOn>();
            
            copiedOrderItem.OrderItemProducts = new List<SalesOrderItemProduct>();
            
            if (originalOrderItem.OrderItemAddons != null)
            {
                foreach (var item in originalOrderItem.OrderItemAddons)
                {
                    var itemAddon = new SalesOrderItemAddOn()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = originalOrderItem.StoreId,
                        SalesOrderItemId = copiedOrderItem.Id,
                        ProductAddonId = item.ProductAddonId,
                        ProductId = item.ProductId,
                        Name = item.Name,
                        Price = item.Price,
                        Extra = item.Extra
                    };

                    itemAddon.Save(conn);

                    copiedOrderItem.OrderItemAddons.Add(itemAddon);
                }
            }
            

            if(originalOrderItem.OrderItemProducts != null)
            {
                foreach (var item in originalOrderItem.OrderItemProducts)
                {
                    var comboItem = new SalesOrderItemProduct()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = originalOrderItem.StoreId,
                        SalesOrderItemId = copiedOrderItem.Id,
                        ProductId = item.ProductId,
                        ProductVariantId = item.ProductVariantId,
                        ProductGroupId = item.ProductGroupId,
                        ItemName = item.ItemName,
                        ItemVariantName = item.ItemVariantName,
                        ItemPhotoUrl = item.ItemPhotoUrl,
                        SerialNo = item.SerialNo,
                        Qty = item.Qty,
                        Extra = item.Extra
                    };

                    comboItem.Save(conn);

                    copiedOrderItem.OrderItemProducts.Add(comboItem);
                }
            }

            // Runs before the discount math, which reads AddonPrice.
            copiedOrderItem.CalculateAddOnPrice();

            // A rate is applied again to the new gross, with no cap here. A fixed amount is kept
            // unless it exceeds the new gross, in which case it drops to 0 instead of being
            // capped. For example, a 5000 discount copied at qty 1 and price 3000 becomes 0,
            // giving Amount 3000. With a negative quantity the gross is negative, so any positive
            // fixed amount becomes 0.
            if (copiedOrderItem.DiscountRate > 0)
            {
                var discAmount = copiedOrderItem.DiscountRate * (copiedOrderItem.Qty * (copiedOrderItem.Price + copiedOrderItem.AddonPrice));

                copiedOrderItem.DiscountAmount = discAmount;
            }
            else
            {
                if (copiedOrderItem.DiscountAmount > copiedOrderItem.Qty * (copiedOrderItem.Price + copiedOrderItem.AddonPrice))
                {
                    copiedOrderItem.DiscountAmount = 0;
                }
            }

            copiedOrderItem.Amount = (copiedOrderItem.Qty * (copiedOrderItem.Price + copiedOrderItem.AddonPrice) - copiedOrderItem.DiscountAmount);

            copiedOrderItem.Save(conn);

            return copiedOrderItem;
        }

        /// <summary>
        /// Builds the same kind of copy as CopyOrderItem but saves nothing, keeps the original
        /// quantity, and takes any order id. Combo products also carry UomId here.
        /// </summary>
        public SalesOrderItem CopyTransientOrderItem(string salesOrderId, SalesOrderItem originalOrderItem, bool recalculate = false)
        {
            //Copy ordered item
            var copiedOrderItem = new SalesOrderItem()
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = originalOrderItem.StoreId,
                SalesOrderId = salesOrderId,
                ProductGroupId = originalOrderItem.ProductGroupId,
                ProductId = originalOrderItem.ProductId,
                ProductVariantId = originalOrderItem.ProductVariantId,
                ProductComboId = originalOrderItem.ProductComboId,
                ItemName = originalOrderItem.ItemName,
                ItemVariantName = originalOrderItem.ItemVariantName,
                ItemPhotoUrl = originalOrderItem.ItemPhotoUrl,
                SerialNo = originalOrderItem.SerialNo,
                OriginalPrice = originalOrderItem.OriginalPrice,
                Price = originalOrderItem.Price,
                AddonPrice = originalOrderItem.AddonPrice,
                Weight = originalOrderItem.Weight,
                Qty = originalOrderItem.Qty,
                DiscountRate = originalOrderItem.DiscountRate,
                DiscountAmount = originalOrderItem.DiscountAmount,
                Amount = originalOrderItem.Amount,
                TotalWeight = originalOrderItem.TotalWeight,
                LoyaltyPoints = originalOrderItem.LoyaltyPoints,
                TotalLoyaltyPoints = originalOrderItem.TotalLoyaltyPoints,
                Note = originalOrderItem.Note,
                Extra = originalOrderItem.Extra
            };

            copiedOrderItem.OrderItemAddons = new List<SalesOrderItemAddOn>();

            copiedOrderItem.OrderItemProducts = new List<SalesOrderItemProduct>();

            if (originalOrderItem.OrderItemAddons != null)
            {
                foreach (var item in originalOrderItem.OrderItemAddons)
                {
                    var itemAddon = new SalesOrderItemAddOn()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = originalOrderItem.StoreId,
                        SalesOrderItemId = copiedOrderItem.Id,
                        ProductAddonId = item.ProductAddonId,
                        ProductId = item.ProductId,
                        Name = item.Name,
                        Price = item.Price,
                        Extra = item.Extra
                    };

                    copiedOrderItem.OrderItemAddons.Add(itemAddon);
                }
            }


            if (originalOrderItem.OrderItemProducts != null)
            {
                foreach (var item in originalOrderItem.OrderItemProducts)
                {
                    var comboItem = new SalesOrderItemProduct()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = originalOrderItem.StoreId,
                        SalesOrderItemId = copiedOrderItem.Id,
                        ProductId = item.ProductId,
                        ProductVariantId = item.ProductVariantId,
                        ProductGroupId = item.ProductGroupId,
                        ItemName = item.ItemName,
                        ItemVariantName = item.ItemVariantName,
                        ItemPhotoUrl = item.ItemPhotoUrl,
                        SerialNo = item.SerialNo,
                        Qty = item.Qty,
                        Extra = item.Extra,
                        UomId = item.UomId
                    };

                    copiedOrderItem.OrderItemProducts.Add(comboItem);
                }
            }

           

            // Without recalculate, the copy keeps the original's AddonPrice, DiscountAmount and
            // Amount unchanged. With it, the same discount rules as the stored copy apply.
            if (recalculate)
            {
                copiedOrderItem.CalculateAddOnPrice();

                if (copiedOrderItem.DiscountRate > 0)
                {
                    var discAmount = copiedOrderItem.DiscountRate * (copiedOrderItem.Qty * (copiedOrderItem.Price + copiedOrderItem.AddonPrice));

                    copiedOrderItem.DiscountAmount = discAmount;
                }
                else
                {
                    if (copiedOrderItem.DiscountAmount > copiedOrderItem.Qty * (copiedOrderItem.Price + copiedOrderItem.AddonPrice))
                    {
                        copiedOrderItem.DiscountAmount = 0;
                    }
                }

                copiedOrderItem.Amount = (copiedOrderItem.Qty * (copiedOrderItem.Price + copiedOrderItem.AddonPrice) - copiedOrderItem.DiscountAmount);
            }

            return copiedOrderItem;
        }

        /// <summary>
        /// Moves splitQty of an item into targetOrder as a stored copy. The target is recalculated,
        /// and stamped as posted if it is new; the source item is reduced or soft-deleted; a
        /// SPLIT_ORDER log is written against the source order; and the source order is
        /// recalculated. Only the reloaded source order is returned, so callers must reload the
        /// target themselves. For example, splitting 2 from 5 leaves 3, and splitting all 5 deletes
        /// the source item.
        /// </summary>
        public SalesOrder SplitOrderItem(Store store, User user, string deviceId, SalesOrder salesOrder, SalesOrderItem salesOrderItem, decimal splitQty, SalesOrder targetOrder, string targetRemark, bool isNewTargetOrder)
        {
            using (SQLiteTransaction trans = _dbConn.BeginTransaction())
            {
                try
                {
                    var otherItem = CopyOrderItem(trans.Connection, targetOrder, salesOrderItem, splitQty);
                    

                    // An empty or null remark leaves the target's remark unchanged. The remark is
                    // set in memory before the target's recalculation runs.
                    if (targetRemark != null && targetRemark.Length > 0)
                    {
                        targetOrder.Remark = targetRemark;
                    }

                    targetOrder.OrderItems.Add(otherItem);

                    targetOrder = RecalculateCustomerPrice(trans.Connection, targetOrder, false);
                    targetOrder = RecalculateItemPromoPrice(trans.Connection, store, targetOrder);
                    targetOrder = RecalculatePromos(trans.Connection, store, deviceId, targetOrder);
                    targetOrder = RecalculateSalesOrder(trans.Connection, store, targetOrder);

                    // A newly created target gets its PostedAt set to now, written through
                    // SalesOrderExtensions.PostedAt on the transaction's connection.
                    if (isNewTargetOrder)
                    {
                        targetOrder.PostedAt = DateTime.Now;
                        SalesOrderExtensions.PostedAt(targetOrder, trans.Connection);
                    }

                    salesOrderItem.Qty = salesOrderItem.Qty - splitQty;

                    // Zero or a negative remainder means the whole quantity, or more, was moved,
                    // so the source item is soft-deleted rather than repriced.
                    if (salesOrderItem.Qty <= 0)
                    {
                        salesOrderItem.Deleted = true;
                        salesOrderItem.SoftDelete(trans.Connection);
                    }
                    else
                    {
                        // Remaining quantity is repriced with the same rules as CopyOrderItem: a
                        // rate is applied again, and a fixed amount is dropped to 0 if it exceeds
                        // the new gross.
                        salesOrderItem.CalculateAddOnPrice();
                        if (salesOrderItem.DiscountRate > 0)
                        {
                            var discAmount = salesOrderItem.DiscountRate * (salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice));

                            salesOrderItem.DiscountAmount = discAmount;
                        }
                        else
                        {
                            if (salesOrderItem.DiscountAmount > salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice))
                            {
                                salesOrderItem.DiscountAmount = 0;
                            }
                        }

                        salesOrderItem.Amount = (salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice) - salesOrderItem.DiscountAmount);

                        salesOrderItem.Update(trans.Connection);
                    }

                    //Add Log
                    var itemVariant = "";
                    // The log text gives the moved copy's amount and quantity, the item name and
                    // the source item's variant. No Reason is set on this log.
                    if (salesOrderItem.HasVariant)
                        itemVariant = salesOrderItem.ItemVariantName;

                    var transLog = new TransLog
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,
                        ActionById = user.Id,
                        ActionByName = user.Name,
                        ActionType = TransLogActionType.SPLIT_ORDER.ToString(),
                        Action = $"{NumberFormat.ToString(otherItem.Amount)} -> {NumberFormat.ToString(otherItem.Qty)}x {otherItem.ItemName}{(itemVariant.Length > 0 ? $"({itemVariant})" : "")}",
                        ActionTime = DateTime.Now
                    };

                    transLog.Save(trans.Connection);

                    // The source order's discount is reset and the same recalculation chain runs,
                    // so its totals reflect the reduced item.
                    salesOrder.ResetDiscount();

                    salesOrder = RecalculateCustomerPrice(trans.Connection, salesOrder, false);

                    salesOrder = RecalculateItemPromoPrice(trans.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(trans.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(trans.Connection, store, salesOrder);

                    // The item is written once more after the order recalculations, as the last
                    // write before commit; this runs even when the item was soft-deleted above.
                    salesOrderItem.Update(trans.Connection);

                    trans.Commit();

                    // Returns the source order reloaded after commit.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true);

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
}
