/*
 * Adds products and combos to a sales order and reprices the order's lines. The two public Add
 * methods each open a transaction on the shared `_dbConn` and create the order if none is given.
 * They then merge into an existing line or save a new one, and run a fixed chain: ResetDiscount,
 * RecalculateCustomerPrice, RecalculateItemPromoPrice, RecalculatePromos and
 * RecalculateSalesOrder. After that they commit, reload the order into the caller's `ref` variable
 * and return the line from it. RecalculateCustomerPrice sets each line's unit price from quantity
 * tiers, or from the product, variant or combo price plus any markup from the GetOjekOnline
 * helpers. The Instantiate methods build unsaved lines in memory only.
 */
using Newtonsoft.Json;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Reprices every active line in place and returns the same order object. Product lines
        /// with a matched tier only get a new Price in memory; this method leaves their Amount and
        /// stored row as they were. Other repriced lines have Amount recomputed and are written
        /// through `conn`, so the caller's transaction covers them. With `isChangePrice` true,
        /// products flagged POSSellPriceDynamic skip the tier lookup.
        /// </summary>
        private SalesOrder RecalculateCustomerPrice(
           SQLiteConnection conn, 
           SalesOrder salesOrder, 
           bool isChangePrice = false)
        {
            // A non-zero id from GetOjekOnlineId turns off tier pricing for the whole order and
            // makes the fallback below use the catalogue price even for dynamically priced
            // products.
            int ojekOlineId = GetOjekOnlineId(salesOrder);
            foreach (SalesOrderItem soi in salesOrder.ActiveOrderItems)
            {
                // Only lines whose ProductId exceeds 1 take the product path. Lines that fail this
                // and have no positive ProductComboId are left untouched.
                if (soi.ProductId > 1)
                {
                    bool tiersMatchFound = false;
                    var p = GetProductById(soi.ProductId);
                    // Tiers are used only when the product is found and its PriceTiers JSON is
                    // neither empty nor an empty array.
                    if (ojekOlineId == 0 && p != null && !(p.POSSellPriceDynamic && isChangePrice) && p.PriceTiers != null && p.PriceTiers.Length > 0 && p.PriceTiers != "[]")
                    {
                        // The second sort is stable, so tiers end up ordered by QtyFrom ascending,
                        // with equal QtyFrom ordered by SellPrice descending. Every matching tier
                        // overwrites Price, so the last match wins. Example: tiers (QtyFrom 1,
                        // 10000) and (QtyFrom 5, 9000) with a total qty of 6 give 10000 and then
                        // 9000, leaving 9000.
                        List<ProductPriceTier> priceTiers = JsonConvert.DeserializeObject<List<ProductPriceTier>>(p.PriceTiers).OrderByDescending(o => o.SellPrice).ToList().OrderBy(o => o.QtyFrom).ToList();
                        foreach (var c in priceTiers)
                        {
                            // A tier applies when the order has no customer and the tier's
                            // CustomerTypeId is 0, or when the customer's type equals the tier's
                            // type. A tier with a positive AllCustomerType applies to every order.
                            bool pricelogic = ((salesOrder.CustomerId == 0 && c.CustomerTypeId == 0) || (salesOrder.CustomerId > 0 && c.CustomerTypeId == salesOrder.CustomerTypeId)) || c.AllCustomerType > 0;
                            if (pricelogic)
                            {
                                decimal qty = 0;
                                // A variant-specific tier counts only lines of that variant, and
                                // only when the line being priced is that same variant. Otherwise
                                // qty stays 0 and the tier can match only if its QtyFrom is 0 or
                                // less. A product-wide tier sums every active line of the product,
                                // so split lines share one total.
                                if (c.ProductVariantId > 0)
                                {
                                    foreach (var soix in salesOrder.ActiveOrderItems)
                                    {
                                        if (soix.ProductVariantId == c.ProductVariantId && soix.ProductVariantId == soi.ProductVariantId)
                                        {
                                            qty += soix.Qty;
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var soix in salesOrder.ActiveOrderItems)
                                    {
                                        if (soix.ProductId == p.Id)
                                        {
                                            qty += soix.Qty;
                                        }
                                    }
                                }
                                if (qty >= c.QtyFrom)
                                {
                                    soi.Price = c.SellPrice;
                                    tiersMatchFound = true;
                                }

                                //check item promo redeem
                                if (salesOrder.RedeemedPoints > 0)
                                {
                                    foreach (var activeItem in salesOrder.ActiveOrderItems)
                                        if (activeItem.ProductComboId < 0)
                                            if (activeItem.Note != null && activeItem.Note.Equals("REDEEMED"))
                                            {
                                                activeItem.Deleted = true;
                                                activeItem.UpdatedAt = DateTime.Now;
                                                activeItem.SoftDelete(conn);
                                            }

                                    salesOrder.RedeemedPoints = 0;
                                    salesOrder.RedeemedAmount = 0;
                                }
                            }
                        }
                    }
                    // Fallback pricing for lines with no tier match. The base price is reset only
                    // for non-dynamic products or when the order has an ojek online id. Otherwise
                    // the current Price is kept and the markup is added on top of it.
                    if (!tiersMatchFound)
                    {
                        decimal priceMarking = 0;
                        if (soi.ProductVariantId > 0)
                        {
                            var v = GetProductVariantById(soi.ProductVariantId);
                            // A variant or product with IncludeUom set is skipped entirely here.
                            // Its price, Amount and stored row are not touched by this pass.
                            if (v != null && v.IncludeUom)
                            {
                                continue;
                            }
                            if (v != null)
                            {
                                if (!p.POSSellPriceDynamic || ojekOlineId > 0)
                                {
                                    soi.Price = v.SellPrice;
                                }
                            }
                        }
                        else
                        {
                            if (p != null && p.IncludeUom)
                            {
                                continue;
                            }
                            if (p != null)
                                if (!p.POSSellPriceDynamic || ojekOlineId > 0)
                                {
                                    soi.Price = p.SellPrice;
                                }
                        }

                        // The markup is added to the unit price, not to the line total. Addon
                        // markups are handled separately below.
                        priceMarking = GetOjekOnlineMarkingPrice(salesOrder, soi, p, soi.ProductVariantId, null);
                        soi.Price += priceMarking;

                        // AddonPrice is rebuilt only when it is already non-zero. Each addon
                        // contributes either its ojek online markup or Price × Qty.
                        if (soi.AddonPrice != 0)
                        {
                            decimal Addonsprice = 0;
                            foreach (var addon in soi.OrderItemAddons)
                            {
                                decimal priceMarkingAddon = GetOjekOnlineMarkingPriceAddon(salesOrder, soi, p, soi.ProductVariantId, null, addon.ProductAddonId);
                                if (priceMarkingAddon != 0)
                                {
                                    Addonsprice += priceMarkingAddon;
                                    var ekstraAddon = addon.ExtraDeserialize;
                                    if (ekstraAddon == null)
                                    {
                                        ekstraAddon = new SalesOrderItemAddOnExtra();
                                    }
                                    // The stored MarkingPrice is per unit, because the addon
                                    // markup is a total for the addon's quantity. Example: a
                                    // markup of 6000 on an addon with Qty 2 is stored as 3000.
                                    ekstraAddon.MarkingPrice = priceMarkingAddon / addon.Qty;
                                    addon.Extra = JsonConvert.SerializeObject(ekstraAddon);
                                    addon.UpdatedAt = DateTime.Now;
                                    addon.Update(conn);
                                }
                                else
                                {
                                    // With no markup, any MarkingPrice saved in an earlier pass is
                                    // reset to 0. This keeps the addon's Extra JSON from showing a
                                    // stale markup.
                                    Addonsprice += addon.Price * addon.Qty;
                                    if (addon.ExtraDeserialize != null && addon.ExtraDeserialize.MarkingPrice > 0)
                                    {
                                        var ekstraaddon = addon.ExtraDeserialize;
                                        ekstraaddon.MarkingPrice = 0;
                                        addon.Extra = JsonConvert.SerializeObject(ekstraaddon);
                                        addon.UpdatedAt = DateTime.Now;
                                        addon.Update(conn);
                                    }
                                }
                            }
                            soi.AddonPrice = Addonsprice;
                        }
                        // Line total: Qty 2, Price 10000, AddonPrice 2000 and DiscountAmount 1000
                        // give 2 × 12000 − 1000 = 23000.
                        soi.Amount = soi.Qty * (soi.Price + soi.AddonPrice) - soi.DiscountAmount;
                        soi.UpdatedAt = DateTime.Now;
                        soi.Update(conn);
                    }
                }
                else if (soi.ProductComboId > 0)
                {
                    // A combo's price is rebuilt as the combo sell price plus the ojek online
                    // markup plus the AdditionalPrice of every component product. Its existing
                    // AddonPrice is kept unchanged.
                    ProductCombo combo = GetProductComboById(soi.ProductComboId);
                    if (combo != null)
                    {
                        decimal additionalPrice = soi.OrderItemProducts.Sum(x => x.AdditionalPrice);
                        soi.Price = combo.SellPrice;
                        decimal priceMarking = GetOjekOnlineMarkingPrice(salesOrder, soi, null, 0, combo);
                        decimal priceMarkingAddon = GetOjekOnlineMarkingPriceAddon(salesOrder, soi, null, 0, combo, 0);
                        soi.Price += priceMarking;
                        soi.Price += additionalPrice;
                        soi.Amount = soi.Qty * (soi.Price + soi.AddonPrice) - soi.DiscountAmount;
                        soi.UpdatedAt = DateTime.Now;
                        soi.Update(conn);
                    }
                }
            }
            return salesOrder;
        }

        /// <summary>
        /// Linear search over active lines only. It returns null when the id is absent or the line
        /// is no longer active.
        /// </summary>
        private SalesOrderItem GetSalesOrderItemInSalesOrder(SalesOrder salesOrder, string id)
        {
            foreach (SalesOrderItem soi in salesOrder.ActiveOrderItems)
            {
                if (soi.Id == id)
                {
                    return soi;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds an unsaved line for one unit, with no SalesOrderId. A variant replaces the
        /// product's price and name. It also replaces the photo only when the variant has one, and
        /// the weight only when the variant's Extra JSON gives a weight above 0.
        /// </summary>
        public SalesOrderItem InstantiateOrderItemByProduct(Store store, string deviceId, Product product, ProductVariant productVariant)
        {
            SalesOrderItem salesOrderItem = new SalesOrderItem()
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = store.Id,
                ProductId = product.Id,
                ProductGroupId = product.ProductGroupId,
                ItemName = product.Name,
                ItemPhotoUrl = product.PhotoUrl,
                Qty = 1,
                Price = product.SellPrice,
                Weight = product.Weight
            };

            if (productVariant != null)
            {
                salesOrderItem.ProductVariantId = productVariant.Id;
                salesOrderItem.ItemVariantName = productVariant.Name;
                salesOrderItem.Price = productVariant.SellPrice;

                if (productVariant.PhotoUrl != null && productVariant.PhotoUrl.Length > 0)
                {
                    salesOrderItem.ItemPhotoUrl = productVariant.PhotoUrl;
                }

                if (productVariant.Extra != null && productVariant.Extra.Length > 0)
                {
                    var v = JsonConvert.DeserializeObject<ProductVariantExtra>(productVariant.Extra);
                    if (v.Weight > 0)
                    {
                        salesOrderItem.Weight = v.Weight;
                    }
                }
            }

            // Qty is 1 here, so Amount equals Price and TotalWeight equals Weight.
            salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
            salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
            return salesOrderItem;
        }

        /// <summary>
        /// Builds an unsaved combo line for one unit, with component products held only in its
        /// OrderItemProducts list. Each component's AdditionalPrice is added to the line price,
        /// including components that end up skipped because neither a variant nor the product is
        /// found.
        /// </summary>
        public SalesOrderItem InstantiateOrderItemByProductCombo(Store store, string deviceId, ProductCombo productCombo, List<ProductComboItem> productComboItems)
        {
            SalesOrderItem salesOrderItem = new SalesOrderItem()
            {
                Id = Guid.NewGuid().ToString(),
                StoreId = store.Id,
                ProductComboId = productCombo.Id,
                ItemName = productCombo.Name,
                ItemPhotoUrl = productCombo.PhotoUrl,
                Qty = 1,
                Price = productCombo.SellPrice,
                Weight = productCombo.Weight,
                OrderItemProducts = new List<SalesOrderItemProduct>(),
                OrderItemAddons = new List<SalesOrderItemAddOn>()
            };

            decimal additionalPrice = 0;
            foreach (var productComboItem in productComboItems)
            {
                var product = GetProductById(productComboItem.ProductId);
                additionalPrice += productComboItem.AdditionalPrice ?? 0;
                // A component fixed to a variant is included only if that variant still exists.
                if (productComboItem.ProductVariantId > 0 && productComboItem.ProductVariantId != null)
                {
                    var productVariant = GetProductVariantById((long)productComboItem.ProductVariantId);
                    if (productVariant != null)
                    {
                        SalesOrderItemProduct soip = new SalesOrderItemProduct()
                        {
                            Id = Guid.NewGuid().ToString(),
                            StoreId = store.Id,
                            SalesOrderItemId = salesOrderItem.Id,
                            ProductId = product.Id,
                            ProductVariantId = productVariant.Id,
                            ProductGroupId = product.ProductGroupId,
                            ItemName = product.Name,
                            ItemVariantName = productVariant.Name,
                            ItemPhotoUrl = productVariant.PhotoUrl,
                            Qty = productComboItem.Qty,
                            Extra = JsonConvert.SerializeObject(new SalesOrderItemProductExtra()
                            {
                                AdditionalPrice = productComboItem.AdditionalPrice ?? 0
                            })
                        };
                        salesOrderItem.OrderItemProducts.Add(soip);
                    }
                }
                else if (product != null)
                {
                    SalesOrderItemProduct soip = new SalesOrderItemProduct()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        SalesOrderItemId = salesOrderItem.Id,
                        ProductId = product.Id,
                        ProductGroupId = product.ProductGroupId,
                        ItemName = product.Name,
                        ItemPhotoUrl = product.PhotoUrl,
                        Qty = productComboItem.Qty,
                        Extra = JsonConvert.SerializeObject(new SalesOrderItemProductExtra()
                        {
                            AdditionalPrice = productComboItem.AdditionalPrice ?? 0
                        })
                    };

                    // A component without a fixed variant defaults to the first active variant of
                    // its product when the product has variants.
                    if (product.HasVariant)
                    {
                        var productVariants = GetActiveProductVariants(product.Id);
                        if (productVariants != null && productVariants.Count > 0)
                        {
                            var productVariant = productVariants[0];
                            soip.ProductVariantId = productVariant.Id;
                            soip.ItemVariantName = productVariant.Name;
                            soip.ItemPhotoUrl = productVariant.PhotoUrl;
                        }
                    }

                    salesOrderItem.OrderItemProducts.Add(soip);
                }
            }
            salesOrderItem.Price += additionalPrice;
            salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
            salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
            return salesOrderItem;
        }

        /// <summary>
        /// Sets ModifiedBy inside the line's Extra JSON and keeps the other fields already stored
        /// there. An empty or null Extra starts from a fresh SalesOrderItemExtra.
        /// </summary>
        public void UpdateSalesOrderItemModifiedBy(User user, ref SalesOrderItem salesOrderItem)
        {
            SalesOrderItemExtra s;
            if (salesOrderItem.Extra != null && salesOrderItem.Extra != "")
            {
                s = JsonConvert.DeserializeObject<SalesOrderItemExtra>(salesOrderItem.Extra);
            }
            else
            {
                s = new SalesOrderItemExtra();
            }
            s.ModifiedBy = user.Name;
            salesOrderItem.Extra = JsonConvert.SerializeObject(s);
        }

        /// <summary>
        /// Adds quantity of a product or variant to the order inside one transaction. An existing
        /// matching line is merged when allowed; otherwise a new line is saved. After commit,
        /// `salesOrder` is replaced by a fresh load from the database. Any exception rolls the
        /// transaction back and is rethrown.
        /// </summary>
        public SalesOrderItem AddOrderItemByProduct(Store store, User user, string deviceId, ref SalesOrder salesOrder, Product product, ProductVariant productVariant, decimal qty, string serialNo = null)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    bool checkPosted = false;

                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }
                    else
                    {
                        // In resto mode, a PostedAt later than the fixed baseline below marks the
                        // order as already posted. Only lines created after that posting can then
                        // absorb more quantity, so earlier posted lines are never merged into.
                        if (store.RestoMode)
                        {
                            DateTime standardPostedAt = new DateTime(2000, 1, 1, 0, 0, 0);
                            if (DateTime.Compare(salesOrder.PostedAt, standardPostedAt) > 0)
                            {
                                checkPosted = true;
                            }
                        }
                    }
                    // A serial number forces a quantity of 1 and always creates a new line,
                    // because the merge search runs only when serialNo is empty.
                    if (serialNo != null && serialNo.Length > 0)
                    {
                        qty = 1;
                    }
                    else
                    {
                        serialNo = "";
                    }
                    if (serialNo.Length == 0)
                    {

                        SalesOrderItem soiFound = null;
                        #region productVariant != null
                        foreach (SalesOrderItem soi in salesOrder.ActiveOrderItems)
                        {
                            if (productVariant != null)
                            {
                                if (soi.ProductVariantId == productVariant.Id)
                                {
                                    // A line is merged only if it has no addons and no note, so
                                    // customised lines stay separate. It must also have a matching
                                    // unit of measure: a variant line needs the same UomID as the
                                    // variant's selected UOM.
                                    if (soi.OrderItemAddons.Count == 0 && (soi.Note == null || soi.Note.Length == 0) && (!checkPosted || DateTime.Compare(soi.CreatedAt, salesOrder.PostedAt) > 0))
                                    {
                                        if (soi?.ExtraUom?.UomID != productVariant?.SelUom?.UomID)
                                        {
                                            continue;
                                        }
                                        soiFound = soi;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (soi.ProductId == product.Id)
                                {
                                    if (soi.OrderItemAddons.Count == 0 && (soi.Note == null || soi.Note.Length == 0) && (!checkPosted || DateTime.Compare(soi.CreatedAt, salesOrder.PostedAt) > 0))
                                    {
                                        // For plain products, UOM ids are compared only when both
                                        // the line and the product's default UOM carry one. A
                                        // missing id on either side still allows the merge.
                                        if (soi.ExtraUom != null && soi.ExtraUom.UomID != null && product.DefUom != null && product.DefUom.UomID != null)
                                        {
                                            if (soi?.ExtraUom?.UomID != product?.DefUom?.UomID)
                                            {
                                                continue;
                                            }
                                        }
                                        soiFound = soi;
                                        break;
                                    }
                                }
                            }
                        }
                        if (soiFound != null)
                        {
                            soiFound.Qty += qty;
                            decimal discountAmount = 0;
                            // A positive DiscountRate is reapplied to the new quantity; otherwise
                            // the fixed DiscountAmount is kept. Example: rate 0.1, Qty 3, Price
                            // 5000 and no addons give a discount of 1500 and an Amount of 13500.
                            if (soiFound.DiscountRate > 0)
                            {
                                discountAmount = soiFound.DiscountRate * (soiFound.Qty * (soiFound.Price + soiFound.AddonPrice));
                                soiFound.DiscountAmount = discountAmount;
                            }
                            else
                            {
                                discountAmount = soiFound.DiscountAmount;
                            }
                            soiFound.Amount = soiFound.Qty * (soiFound.Price + soiFound.AddonPrice) - discountAmount;
                            soiFound.UpdatedAt = DateTime.Now;
                            soiFound.Update(tx.Connection);

                            // Discounts are reset first, then prices, item promos, order promos
                            // and order totals are recomputed in that order. Each step works on
                            // the result of the previous one, all within the same transaction.
                            salesOrder.ResetDiscount();
                            salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                            salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                            salesOrder =RecalculatePromos(tx.Connection, store, deviceId, salesOrder);
                            salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);
                            tx.Commit();

                            // The reload replaces the caller's order. The returned line is the
                            // instance from before the reload, whereas the new-line path returns
                            // the reloaded one.
                            salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                            return soiFound;
                        }
                    #endregion

                    }
                    SalesOrderItem salesOrderItem = new SalesOrderItem()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        SalesOrderId = salesOrder.Id,
                        ProductId = product.Id,
                        ProductGroupId = product.ProductGroupId,
                        ItemName = product.Name,
                        ItemPhotoUrl = product.PhotoUrl,
                        Price = product.SellPrice,
                        Weight = product.Weight
                    };
                    // A serialised line always holds a single unit.
                    if (serialNo.Length > 0)
                    {
                        salesOrderItem.SerialNo = serialNo;
                        salesOrderItem.Qty = 1;
                    }
                    else
                        salesOrderItem.Qty = qty;
                    if (productVariant != null)
                    {
                        salesOrderItem.ProductVariantId = productVariant.Id;
                        salesOrderItem.ItemVariantName = productVariant.Name;
                        salesOrderItem.Price = productVariant.SellPrice;

                        if (productVariant.PhotoUrl != null && productVariant.PhotoUrl.Length > 0)
                        {
                            salesOrderItem.ItemPhotoUrl = productVariant.PhotoUrl;
                        }

                        if (productVariant.Extra != null && productVariant.Extra.Length > 0)
                        {
                            var v = JsonConvert.DeserializeObject<ProductVariantExtra>(productVariant.Extra);
                            if (v.Weight > 0)
                            {
                                salesOrderItem.Weight = v.Weight;
                            }
                        }
                        // A selected variant UOM is copied onto the line and its POS sell price
                        // replaces the variant price.
                        if (productVariant.SelUom != null)
                        {
                            salesOrderItem.ExtraUom = new UOM()
                            {
                                ID = productVariant.SelUom.ID,
                                UomID = productVariant.SelUom.UomID,
                                Converter = productVariant.SelUom.Converter,
                            };
                            salesOrderItem.Price = productVariant.SelUom.DecimalSellPricePos;
                        }
                    }
                    else if (product.DefUom != null)
                    {
                        salesOrderItem.ExtraUom = new UOM()
                        {
                            ID = product.DefUom.ID,
                            UomID = product.DefUom.UomID ?? "0",
                            Converter = product.DefUom.Converter ?? "1",
                        };

                        if (product.DefUom != null && product.DefUom.SellPricePos != null)
                        {
                            salesOrderItem.Price = product.DefUom.DecimalSellPricePos;
                        }
                    }

                    salesOrderItem.Amount = salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice) - salesOrderItem.DiscountAmount;
                    salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;

                    UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);

                    if (String.IsNullOrEmpty(salesOrderItem.Extra))
                    {
                        salesOrderItem.Extra = JsonConvert.SerializeObject(new SalesOrderItemExtra());
                    }

                    salesOrderItem.UpdatedAt = DateTime.Now;
                    // The line is saved first and then added to OrderItems, so the in-memory order
                    // holds it during the recalculation chain.
                    salesOrderItem.Save(tx.Connection);

                    salesOrder.OrderItems.Add(salesOrderItem);

                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(tx.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);
                    tx.Commit();

                    salesOrder = GetSalesOrderById(salesOrder.Id, true, false);

                    // Returns the saved line as found in the reloaded order. If it is not among
                    // the active lines after recalculation, the result is null.
                    return GetSalesOrderItemInSalesOrder(salesOrder, salesOrderItem.Id);
                }
                catch
                {
                    tx.Rollback();
                    throw;
                }
            }
        }

        public bool ValidateTotalAmount(SalesOrder salesOrder)
        {
            bool isValidTotalAmount = false;
            using (var tx = _dbConn.BeginTransaction())
            {
            }
            return isValidTotalAmount;
        }

        /// <summary>
        /// Adds a combo as a new line every time, with no merging, inside one transaction. Each
        /// component is saved as its own row before the combo line itself. The order is then
        /// repriced, committed and reloaded into `salesOrder`. Any exception rolls everything back
        /// and is rethrown.
        /// </summary>
        public SalesOrderItem AddOrderItemByProductCombo(Store store, User user, string deviceId, ref SalesOrder salesOrder, ProductCombo productCombo, decimal qty)
        {
            using (var tx = _dbConn.BeginTransaction())
            {
                try
                {
                    if (salesOrder == null)
                    {
                        salesOrder = CreateSalesOrder(tx.Connection, store, user, deviceId);
                    }

                    SalesOrderItem salesOrderItem = new SalesOrderItem()
                    {
                        Id = Guid.NewGuid().ToString(),
                        StoreId = store.Id,
                        SalesOrderId = salesOrder.Id,
                        ProductComboId = productCombo.Id,
                        ItemName = productCombo.Name,
                        ItemPhotoUrl = productCombo.PhotoUrl,
                        Qty = qty,
                        Price = productCombo.SellPrice,
                        Weight = productCombo.Weight,
                        OrderItemProducts = new List<SalesOrderItemProduct>(),
                        OrderItemAddons = new List<SalesOrderItemAddOn>()
                    };

                    decimal additionalPrice = 0;
                    if (productCombo.Items != null && productCombo.Items.Length > 0)
                    {
                        // Components come from the combo's Items JSON. An empty or null Items
                        // value leaves the combo with no component rows and no additional price.
                        foreach (var productComboItem in JsonConvert.DeserializeObject<List<ProductComboItem>>(productCombo.Items))
                        {
                            var product = GetProductById(productComboItem.ProductId);
                            additionalPrice += productComboItem.AdditionalPrice ?? 0;
                            if (productComboItem.ProductVariantId > 0 && productComboItem.ProductVariantId != null)
                            {
                                var productVariant = GetProductVariantById((long)productComboItem.ProductVariantId);
                                if (productVariant != null)
                                {
                                    SalesOrderItemProduct soip = new SalesOrderItemProduct()
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        StoreId = salesOrder.StoreId,
                                        SalesOrderItemId = salesOrderItem.Id,
                                        ProductId = product.Id,
                                        ProductVariantId = productVariant.Id,
                                        ProductGroupId = product.ProductGroupId,
                                        ItemName = product.Name,
                                        ItemVariantName = productVariant.Name,
                                        ItemPhotoUrl = productVariant.PhotoUrl,
                                        Qty = productComboItem.Qty,
                                        Extra = JsonConvert.SerializeObject(new SalesOrderItemProductExtra()
                                        {
                                            AdditionalPrice = productComboItem.AdditionalPrice ?? 0
                                        })
                                    };
                                    // When UOMs are enabled globally and the component names a
                                    // UomID, the matching variant UOM is recorded. With no match,
                                    // ProductUomID is 0 and the name is null.
                                    if (Store.IsUomEnabled && productComboItem.UomID != null)
                                    {
                                        var puom = productVariant.Uoms.Where(x => x.UomID == productComboItem.UomID).FirstOrDefault();
                                        soip.Uom = new UomExtraCombo()
                                        {
                                            UomID = productComboItem.UomID,
                                            UomQty = productComboItem.UomQty,
                                            Converter = productComboItem.Converter,
                                            ProductUomID = puom?.ID ?? 0,
                                            ProductUomName = puom?.UomName,
                                            ProductComboItemID = productComboItem.Id,
                                        };
                                    }
                                    soip.Save(tx.Connection);
                                    salesOrderItem.OrderItemProducts.Add(soip);
                                }
                            }
                            else if (product != null)
                            {
                                SalesOrderItemProduct soip = new SalesOrderItemProduct()
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    StoreId = salesOrder.StoreId,
                                    SalesOrderItemId = salesOrderItem.Id,
                                    ProductId = product.Id,
                                    ProductGroupId = product.ProductGroupId,
                                    ItemName = product.Name,
                                    ItemPhotoUrl = product.PhotoUrl,
                                    Qty = productComboItem.Qty,
                                    Extra = JsonConvert.SerializeObject(new SalesOrderItemProductExtra()
                                    {
                                        AdditionalPrice = productComboItem.AdditionalPrice ?? 0
                                    })
                                };
                                if (Store.IsUomEnabled && productComboItem.UomID != null)
                                {
                                    // Same UOM lookup against the product's own UOM list for
                                    // components without a fixed variant.
                                    var puom = product.Uoms.Where(x => x.UomID == productComboItem.UomID).FirstOrDefault();
                                    soip.Uom = new UomExtraCombo()
                                    {
                                        UomID = productComboItem.UomID,
                                        UomQty = productComboItem.UomQty,
                                        Converter = productComboItem.Converter,
                                        ProductUomID = puom?.ID ?? 0,
                                        ProductUomName = puom?.UomName,
                                        ProductComboItemID = productComboItem.Id,
                                    };
                                }
                                // A component product with variants defaults to its first active
                                // variant.
                                if (product.HasVariant)
                                {
                                    var productVariants = GetActiveProductVariants(product.Id);
                                    if (productVariants != null && productVariants.Count > 0)
                                    {
                                        var productVariant = productVariants[0];
                                        soip.ProductVariantId = productVariant.Id;
                                        soip.ItemVariantName = productVariant.Name;
                                        soip.ItemPhotoUrl = productVariant.PhotoUrl;
                                    }
                                }
                                soip.Save(tx.Connection);
                                salesOrderItem.OrderItemProducts.Add(soip);
                            }
                        }
                    }
                    salesOrderItem.Price += additionalPrice;
                    // Unlike InstantiateOrderItemByProductCombo, the quantity comes from the
                    // caller. A qty of 3 with a combo price of 20000 plus 5000 of additional
                    // prices gives an Amount of 75000 before discount.
                    salesOrderItem.Amount = salesOrderItem.Qty * (salesOrderItem.Price + salesOrderItem.AddonPrice) - salesOrderItem.DiscountAmount;
                    salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                    UpdateSalesOrderItemModifiedBy(user, ref salesOrderItem);

                    salesOrderItem.UpdatedAt = DateTime.Now;
                    salesOrderItem.Save(tx.Connection);
                    salesOrder.OrderItems.Add(salesOrderItem);

                    salesOrder.ResetDiscount();
                    salesOrder = RecalculateCustomerPrice(tx.Connection, salesOrder, false);
                    salesOrder = RecalculateItemPromoPrice(tx.Connection, store, salesOrder);
                    salesOrder = RecalculatePromos(tx.Connection, store, deviceId, salesOrder);
                    salesOrder = RecalculateSalesOrder(tx.Connection, store, salesOrder);
                    tx.Commit();

                    // The order is reloaded after commit so the caller sees the stored state, and
                    // the new line is returned from it. It is null if the line is not active after
                    // recalculation.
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
    }
}
