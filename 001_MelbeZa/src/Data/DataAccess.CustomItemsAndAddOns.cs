/*
 * These methods change one sales order's line items: adding a free-form priced item, adding a
 * deposit line, swapping one component of a combo line, and adding, replacing or removing add-ons.
 * Each method opens a transaction on _dbConn, writes its rows through the transaction's
 * connection, reprices the order with the Recalculate* helpers, commits, and then reloads the
 * order with GetSalesOrderById. Any exception rolls the transaction back and is rethrown. The ref
 * salesOrder parameter passes back to the caller an order that was created inside a method or
 * reloaded after the commit.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using MelbeZa.Model;
using MelbeZa.Model.db;
using Newtonsoft.Json;
using MelbeZa.Helper;
using System.Data;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Adds a one-unit line with a typed name and price, then records that name and price in
        /// the store's CustomItem table. Returns the line as found in the order reloaded after the
        /// commit.
        /// </summary>
        public SalesOrderItem AddOrderItemByCustom(Store store, User user, string deviceId, ref SalesOrder salesOrder, string name, decimal price)
        {
            // The existence check runs before the transaction begins. Its result decides at step
            // 55 whether a CustomItem row is inserted or the stored price is updated.
            var isCustomItemExist = IsCustomItemExist(store.Id, name);
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }
                    // Qty is fixed at 1 and Weight at 0, so Amount equals the price and
                    // TotalWeight is 0; for example, a price of 15000 gives an Amount of 15000.
                    var salesOrderItem = new SalesOrderItem
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        SalesOrderId = salesOrder.Id,
                        ProductId = 1,
                        ProductGroupId = 0,
                        ItemName = name,
                        Qty = 1,
                        Price = price,
                        Weight = 0,
                    };
                    salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                    salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                    UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);

                    salesOrderItem.UpdatedAt = DateTime.Now;

                    salesOrderItem.Save(tx.Connection);

                    salesOrder.OrderItems.Add(salesOrderItem);

                    // Each helper takes the order returned by the previous one: customer prices,
                    // then item promo prices, then order promos, and totals last, so the totals
                    // include every earlier price change.
                    salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(tx.Connection, store, deviceId, salesOrder);

                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);

                    // A name not yet stored gets a new CustomItem row with its own Guid id.
                    if (!isCustomItemExist)
                    {
                        var customItem = new CustomItem()
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = store.Id,
                            Name = name,
                            Price = price
                        };
                        customItem.Save(tx.Connection);
                    }
                    else
                    {
                        // A price of zero or less leaves the stored price of an existing custom
                        // item unchanged, although the order line still uses that price.
                        if (price > 0)
                        {
                            tx.Connection.ExecuteNonQuery("UPDATE CustomItem SET Price = @Price WHERE StoreId = @StoreId AND Name = @Name", new { Price = price, StoreId = store.Id, Name = name });
                        }
                    }

                    tx.Commit();

                    // The returned line is looked up by id in the reloaded order, so it carries
                    // the values stored after recalculation and not the in-memory object built
                    // above.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return GetSalesOrderItemInSalesOrder(salesOrder, salesOrderItem.Id);

                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds a deposit line priced at the deposit's PayableAmount, while EarnedAmount is written
        /// to the line's Extra JSON and shown in its Note. Also updates the deposit summary in the
        /// order's Extra and sets the IsDeposit flag.
        /// </summary>
        public SalesOrderItem AddOrderItemByDeposit(Store store, User user, string deviceId, ref SalesOrder salesOrder, MasterDeposit masterDeposit, decimal prevDeposit)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }

                    // Tax and service charge rates are set to zero on the whole order before
                    // RecalculateSalesOrder runs at step 137.
                    salesOrder.TaxRate = 0;
                    salesOrder.ServiceChargeRate = 0;

                    var extra = new SalesOrderItemExtra()
                    {
                        EarnedAmount = masterDeposit.EarnedAmount
                    };

                    // ProductVariantId carries the MasterDeposit id, which links the line to its
                    // deposit definition.
                    var salesOrderItem = new SalesOrderItem
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        SalesOrderId = salesOrder.Id,
                        ProductId = 1,
                        ProductVariantId = masterDeposit.Id,
                        ProductGroupId = 0,
                        ItemName = masterDeposit.Name,
                        Qty = 1,
                        Price = masterDeposit.PayableAmount,
                        Weight = 0,
                        Note = $"Value : {salesOrder.CurrencySymbol} {NumberFormat.ToString(masterDeposit.EarnedAmount)}",
                        Extra = JsonConvert.SerializeObject(extra, Formatting.None)
                    };
                    salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                    salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                    UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);

                    salesOrderItem.UpdatedAt = DateTime.Now;

                    salesOrderItem.Save(tx.Connection);

                    salesOrder.OrderItems.Add(salesOrderItem);
                    var so_extra = salesOrder.ExtraDeserialize;
                    // The previous top-up falls back to 0 when the order has no Extra data or no
                    // deposit summary yet.
                    decimal prev_Topup = so_extra?.DepositSummaryConverter?.Topup ?? 0;
                    // For example, an EarnedAmount of 110 and a previous Topup of 50 give prev_Hot
                    // 160; with a prevDeposit of 200, DepositSummaryAdd is passed 200, 160 and
                    // 360.
                    decimal prev_Hot = masterDeposit.EarnedAmount + prev_Topup;
                    so_extra.DepositSummaryConverter = so_extra.DepositSummaryAdd(prevDeposit, prev_Hot, prevDeposit+prev_Hot);
                    so_extra.IsDeposit = true;
                    // The updated summary and the IsDeposit flag are serialized back into the
                    // order's Extra string before the totals are recalculated.
                    salesOrder.Extra = JsonConvert.SerializeObject(so_extra, Formatting.None);
                    // Only the totals recalculation runs here; the customer price and promo
                    // helpers used by the other methods are not called.
                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);

                    tx.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return GetSalesOrderItemInSalesOrder(salesOrder, salesOrderItem.Id);

                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the component at productComboItemIndex in a combo line with productComboItem.
        /// The line price is then rebuilt from its base plus component surcharges and add-ons,
        /// discounts and voucher data are cleared, and the order is repriced. An out-of-range index
        /// returns the item without committing.
        /// </summary>
        public SalesOrderItem UpdateOrderItemComboItem(Store store, User user, string deviceId, ref SalesOrder salesOrder, SalesOrderItem salesOrderItem, int productComboItemIndex, ProductComboItem productComboItem)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }

                    // A line with no SalesOrderId is attached to the order and saved here, before
                    // the Update calls below.
                    if (salesOrderItem.SalesOrderId == null)
                    {
                        salesOrderItem.SalesOrderId = salesOrder.Id;
                        UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);
                        salesOrderItem.Save(tx.Connection);
                        salesOrder.OrderItems.Add(salesOrderItem);
                    }

                    var basePrice = 0m;
                    // The index must fall within OrderItemProducts; with three products, indexes 0
                    // to 2 pass because Count 3 >= index + 1.
                    if (salesOrderItem.OrderItemProducts != null && salesOrderItem.OrderItemProducts.Count >= productComboItemIndex + 1)
                    {
                        // The base is taken before the component is replaced: Price minus the
                        // current surcharges and AddonPrice. For example, Price 50 with surcharges
                        // 5 and 3 and AddonPrice 2 gives a base of 40.
                        basePrice = salesOrderItem.Price - salesOrderItem.OrderItemProducts.Sum(x => x.AdditionalPrice) - salesOrderItem.AddonPrice;
                        var orderItemProduct = salesOrderItem.OrderItemProducts[productComboItemIndex];
                        // Reading .Value on a null ProductGroupId throws
                        // InvalidOperationException, which reaches the catch and rolls everything
                        // back.
                        orderItemProduct.ProductGroupId = productComboItem.ProductGroupId.Value;
                        orderItemProduct.ProductId = productComboItem.ProductId;
                        // The variant is reset to 0 so that a variant chosen earlier does not
                        // remain when the new component has none.
                        orderItemProduct.ProductVariantId = 0;
                        if (productComboItem.ProductVariantId.HasValue)
                        {
                            orderItemProduct.ProductVariantId = productComboItem.ProductVariantId.Value;
                        }
                        orderItemProduct.ItemName = productComboItem.ProductName;
                        orderItemProduct.ItemVariantName = productComboItem.ProductVariantName;
                        orderItemProduct.Qty = productComboItem.Qty;
                        orderItemProduct.ItemPhotoUrl = productComboItem.PhotoUrl;

                        // A null AdditionalPrice on the combo item is stored as 0 in the
                        // component's Extra JSON.
                        orderItemProduct.Extra = JsonConvert.SerializeObject(new SalesOrderItemProductExtra()
                        {
                            AdditionalPrice = productComboItem.AdditionalPrice ?? 0
                        });


                        // UOM data is attached only when the store has units of measure enabled
                        // and the combo item names a UomID.
                        if (store.IsUomEnabled && productComboItem.UomID != null)
                        {
                            // A ProductVariantId that is null or not positive makes the comparison
                            // false, so the product's UOM list is searched; otherwise the
                            // variant's list is searched. When nothing matches, ProductUomID
                            // becomes 0 and ProductUomName becomes null.
                            var productUOM = (!(productComboItem.ProductVariantId > 0)
                                ? GetProductById(productComboItem.ProductId).Uoms
                                    .Where(x => x.UomID == productComboItem.UomID).FirstOrDefault()
                                : GetProductVariantById(productComboItem.ProductVariantId.Value).Uoms
                                    .Where(x => x.UomID == productComboItem.UomID).FirstOrDefault());

                            orderItemProduct.Uom = new UomExtraCombo()
                            {
                                UomID = productComboItem.UomID,
                                UomQty = productComboItem.UomQty,
                                Converter = productComboItem.Converter,

                                ProductUomID = productUOM?.ID ?? 0,
                                ProductUomName = productUOM?.UomName,
                                ProductComboItemID = productComboItem.Id
                            };

                        }



                        orderItemProduct.UpdatedAt = DateTime.Now;

                        orderItemProduct.Update(tx.Connection);



                        // The line discount is cleared because the price changes. Together with
                        // the voucher fields cleared below and ResetDiscount on the order, this
                        // keeps any earlier discount from carrying over to the new price.
                        salesOrderItem.DiscountAmount = 0;
                        salesOrderItem.DiscountRate = 0;

                        // Continuing the example, a base of 40 with surcharges 5 and 8 and
                        // AddonPrice 2 gives a Price of 55; with Qty 2, Amount is 110.
                        salesOrderItem.Price = basePrice + salesOrderItem.OrderItemProducts.Sum(x => x.AdditionalPrice) + salesOrderItem.AddonPrice;
                        salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;


                        SalesOrderItemExtra sOIE = new SalesOrderItemExtra();
                        // A null or empty Extra starts from a new SalesOrderItemExtra, so the
                        // voucher and free-item fields are cleared in either case.
                        if (salesOrderItem.Extra != null && salesOrderItem.Extra.Length > 0)
                        {
                            sOIE = JsonConvert.DeserializeObject<SalesOrderItemExtra>(salesOrderItem.Extra);
                        }

                        sOIE.DiscountVoucherCode = null;
                        sOIE.DiscountVoucherId = 0;
                        sOIE.DiscountVoucherManually = false;
                        sOIE.DiscountVoucherName = null;
                        sOIE.EarnedAmount = 0;
                        sOIE.FreeItemBx = null;
                        salesOrderItem.Extra = JsonConvert.SerializeObject(sOIE, Formatting.None);

                        UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);

                        salesOrderItem.Update(tx.Connection);

                        // The matching entry in the order's OrderItems receives the new Price and
                        // Amount, so RecalculateSalesOrder sees them even when the list holds a
                        // different instance of this line.
                        foreach (var item in salesOrder.OrderItems)
                        {
                            if (item.Id == salesOrderItem.Id)
                            {
                                item.Price = salesOrderItem.Price;
                                item.Amount = salesOrderItem.Amount;
                            }
                        }

                        salesOrder.ResetDiscount();

                        salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);
                        salesOrder.UpdatedAt = DateTime.Now;
                        salesOrder.Update(tx.Connection);
                    }
                    else
                    {
                        // This return skips Commit, and the using block disposes the uncommitted
                        // transaction, so a line saved at step 168 is not kept either.
                        return salesOrderItem;
                    }

                    tx.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return GetSalesOrderItemInSalesOrder(salesOrder, salesOrderItem.Id);

                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves each ProductAddOn as a new SalesOrderItemAddOn row on the line and refreshes the
        /// line's AddonPrice and Amount after each one. Then the order is reloaded, its discounts
        /// are reset and it is repriced.
        /// </summary>
        public SalesOrderItem AddOrderItemAddOns(Store store, User user, string deviceId, ref SalesOrder salesOrder, SalesOrderItem salesOrderItem, List<ProductAddOn> productAddOns)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }


                    if (salesOrderItem.SalesOrderId == null)
                    {
                        salesOrderItem.SalesOrderId = salesOrder.Id;
                        UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);
                        salesOrderItem.Save(tx.Connection);
                        salesOrder.OrderItems.Add(salesOrderItem);
                    }

                    // An empty list writes no add-ons, but the order is still reloaded and
                    // recalculated.
                    foreach (var productAddOn in productAddOns)
                    {
                        var orderItemAddOn = new SalesOrderItemAddOn()
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = salesOrder.StoreId,
                            SalesOrderItemId = salesOrderItem.Id,
                            ProductAddonId = productAddOn.Id,
                            ProductId = productAddOn.ProductId,
                            Name = productAddOn.Name,
                            Price = productAddOn.Price,
                            OjekOnlineMarkingPrice = productAddOn.OjekOnlineMarkingPrices,
                        };

                        orderItemAddOn.Save(tx.Connection);
                        salesOrderItem.OrderItemAddons.Add(orderItemAddOn);

                        salesOrderItem.CalculateAddOnPrice();
                        // Amount is Qty × (Price + AddonPrice) − DiscountAmount; for example, Qty
                        // 2, Price 20, AddonPrice 5 and DiscountAmount 4 give 46.
                        salesOrderItem.Amount = salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice) - salesOrderItem.DiscountAmount;
                        salesOrderItem.UpdatedAt = DateTime.Now;
                        salesOrderItem.Update(tx.Connection);
                    }

                    // The order is reloaded before discounts are reset and prices recalculated, so
                    // the helpers start from the stored order rather than from the caller's copy.
                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(tx.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);

                    tx.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    // The returned object is the caller's line as changed in this method, not an
                    // instance taken from the reloaded order.
                    return salesOrderItem;

                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces the line's in-memory add-on list with the given SalesOrderItemAddOn objects and
        /// writes each one through Update. Then it recomputes the line and reprices the order.
        /// Add-on rows left out of the list are not deleted here.
        /// </summary>
        public SalesOrderItem UpdateOrderItemAddOns(Store store, User user, string deviceId, ref SalesOrder salesOrder, SalesOrderItem salesOrderItem, List<SalesOrderItemAddOn> orderItemAddOns)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }


                    if (salesOrderItem.SalesOrderId == null)
                    {
                        salesOrderItem.SalesOrderId = salesOrder.Id;
                        UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);
                        salesOrderItem.Save(tx.Connection);
                        salesOrder.OrderItems.Add(salesOrderItem);
                    }

                    // Clearing the list first makes AddonPrice come only from the add-ons passed
                    // in. With an empty list the loop never runs, so the line's AddonPrice and
                    // Amount are not recomputed.
                    salesOrderItem.OrderItemAddons.Clear();

                    foreach (var orderItemAddOn in orderItemAddOns)
                    {

                        // Each add-on goes through Update rather than the Save used in
                        // AddOrderItemAddOns.
                        orderItemAddOn.Update(tx.Connection);
                        salesOrderItem.OrderItemAddons.Add(orderItemAddOn);

                        salesOrderItem.CalculateAddOnPrice();
                        salesOrderItem.Amount = salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice) - salesOrderItem.DiscountAmount;
                        salesOrderItem.UpdatedAt = DateTime.Now;
                        salesOrderItem.Update(tx.Connection);
                    }


                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(tx.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);

                    tx.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrderItem;

                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes one add-on from a line after writing a VOID_ADDON TransLog entry with its price,
        /// its name and the acting user. It then recomputes the line and reprices the order. No
        /// order is created here; an existing order and line are expected.
        /// </summary>
        public SalesOrderItem RemoveOrderItemAddOn(Store store, User user, string deviceId, ref SalesOrder salesOrder, SalesOrderItem salesOrderItem, SalesOrderItemAddOn orderItemAddOn)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    // The log entry is written in the same transaction, so a later failure rolls
                    // back the log entry together with the deletion.
                    new TransLog()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = Store.Id,
                        ObjectType = (int)TransLogObjectType.SALES_ORDER,
                        ObjectId = salesOrder.Id,
                        ObjectRef = salesOrder.OrderNo,

                        ActionById = user.Id,
                        ActionByName = user.Name,

                        ActionType = TransLogActionType.VOID_ADDON.ToString(),
                        Action = $"{NumberFormat.ToString(orderItemAddOn.Price)} -> {orderItemAddOn.Name}",
                        ActionTime = DateTime.Now
                    }.Save(tx.Connection);

                    orderItemAddOn.Delete(tx.Connection);
                    // List.Remove matches by Equals; if no entry matches, the in-memory list is
                    // unchanged even though the row has been deleted.
                    salesOrderItem.OrderItemAddons.Remove(orderItemAddOn);

                    salesOrderItem.CalculateAddOnPrice();
                    salesOrderItem.Amount = salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice) - salesOrderItem.DiscountAmount;
                    salesOrderItem.UpdatedAt = DateTime.Now;
                    // The modifying user is recorded on every removal, whereas the two methods
                    // above set it only when they first save an unsaved line.
                    UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);
                    salesOrderItem.Update(tx.Connection);

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(tx.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);

                    tx.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);
                    return salesOrderItem;

                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

    }
}
