/*
 * Rechecks a store's active discount-voucher promos against one sales order and brings the order's
 * free-item lines and order discount into line with the result, writing each change through the
 * given SQLite connection. Each promo passes through customer filters, then a JSON rule with day
 * and time windows, then the first non-empty buy list among product groups, combos, brands and
 * products. That buy list yields a qualifying count and an eligible amount. BX and FI promos add,
 * resize or soft-delete free lines tagged with the negated promo id, while DA and DQ promos set
 * the order discount. The scan returns early once a DA or DQ discount is applied or a held
 * discount is dropped.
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
        /// Returns the same salesOrder instance it was given, changed in place; every path,
        /// including a swallowed exception, ends by returning it. Promos are visited in the order
        /// GetActiveDiscountVoucherPromos returns them, and that order matters because a valid DA
        /// or DQ promo ends the scan, so promos after it are never looked at. The store's Id
        /// selects the promos, and store and deviceId are also passed on when a free line has to be
        /// created; conn carries every item and order write.
        /// </summary>
        private SalesOrder RecalculateFirstMatchPromos(SQLiteConnection conn, Store store, string deviceId, SalesOrder salesOrder)
        {
            // Fetched outside the try, so an exception here reaches the caller instead of being
            // swallowed by the catch-all below.
            List<DiscountVoucher> promos = this.GetActiveDiscountVoucherPromos(store.Id);
            // Everything from here on sits inside a catch-all, so a bad value in any promo stops
            // the whole scan quietly rather than just skipping that one promo.
            try
            {
                // Computed once for the order. It does not depend on the promo, so a positive id
                // on an order with CustomerId 0 makes the check below fail every promo in the
                // list.
                int ojekOnlineId = GetOjekOnlineId(salesOrder);
                foreach (DiscountVoucher promo in promos)
                {
                    // Starts true and is narrowed stage by stage; each later stage runs only while
                    // it is still true, and its final value decides whether free lines are kept
                    // and whether a held order discount survives.
                    bool isValid = true;
                    // With no customer on the order (CustomerId 0), a promo passes only if it is
                    // valid for all customers or its ValidCustomerTypeIds is exactly "0"; a list
                    // such as "0,3" is not equal to "0" and so fails here.
                    if (!promo.ValidForAllCustomers && salesOrder.CustomerId == 0L && (promo.ValidCustomerTypeIds == null || !(promo.ValidCustomerTypeIds == "0")))
                        isValid = false;
                    if (ojekOnlineId > 0 && salesOrder.CustomerId == 0L)
                        isValid = false;
                    if (isValid)
                    {
                        // Reset to false so that only a listed type, or a null or empty list, lets
                        // the promo through. For example "1, 3" splits into "1" and " 3"; Trim
                        // lets " 3" convert, and an order with CustomerTypeId 3 passes.
                        isValid = false;
                        if (promo.ValidCustomerTypeIds != null && promo.ValidCustomerTypeIds.Length > 0)
                        {
                            foreach (string validTypeId in promo.ValidCustomerTypeIds.Split(','))
                            {
                                // Convert.ToInt64 throws on an empty or non-numeric entry, such as
                                // the empty one a trailing comma leaves, unless an earlier entry
                                // already matched; the outer catch swallows it and the method
                                // returns without checking the remaining promos.
                                if (salesOrder.CustomerTypeId == Convert.ToInt64(validTypeId.Trim()))
                                {
                                    isValid = true;
                                    break;
                                }
                            }
                        }
                        else
                            isValid = true;
                    }
                    if (isValid)
                    {
                        // Same list matching as the type filter, against the order's CustomerId; a
                        // null or empty list admits any customer, including CustomerId 0 when the
                        // walk-in rule above let it pass.
                        isValid = false;
                        if (promo.ValidCustomerIds != null && promo.ValidCustomerIds.Length > 0)
                        {
                            foreach (string validCustomerId in promo.ValidCustomerIds.Split(','))
                            {
                                if (salesOrder.CustomerId == Convert.ToInt64(validCustomerId.Trim()))
                                {
                                    isValid = true;
                                    break;
                                }
                            }
                        }
                        else
                            isValid = true;
                    }
                    // A promo with no Extra, no nested Promo string, a rule that deserialises to
                    // null, or a rule with ApplyLineItem set skips every later stage: nothing is
                    // applied for it here, and since isValid stays true it also keeps any discount
                    // it already holds on the order.
                    if (isValid && promo.Extra != null && promo.Extra.Length > 0)
                    {
                        // The rule is stored as JSON text inside the Extra JSON, so it takes two
                        // deserialisations: first the wrapper, then its Promo string.
                        DiscountVoucherExtra discountVoucherExtra = JsonConvert.DeserializeObject<DiscountVoucherExtra>(promo.Extra);
                        if (discountVoucherExtra.Promo != null && discountVoucherExtra.Promo.Length > 0)
                        {
                            DiscountPromo discountPromo = JsonConvert.DeserializeObject<DiscountPromo>(discountVoucherExtra.Promo);
                            if (discountPromo != null && !discountPromo.ApplyLineItem)
                            {
                                // ValidDays is a comma list of day numbers compared with
                                // DayOfWeek, where Sunday is 0 and Saturday 6, so "1,2,3,4,5"
                                // admits Monday to Friday. Empty entries are skipped, a null or
                                // empty list sets no day limit, and a non-numeric entry throws
                                // into the outer catch.
                                if (discountPromo.ValidDays != null && discountPromo.ValidDays.Length > 0)
                                {
                                    isValid = false;
                                    foreach (string validDayEntry in discountPromo.ValidDays.Split(','))
                                    {
                                        if (validDayEntry.Length > 0)
                                        {
                                            short validDay = Convert.ToInt16(validDayEntry);
                                            DateTime dateTime = salesOrder.OrderTime;
                                            int dayOfWeek = (int)dateTime.DayOfWeek;
                                            if (validDay == dayOfWeek)
                                            {
                                                isValid = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The time window is checked whenever the day check passed, and it
                                // is required: StartTime and EndTime must both be "hh:mm:ss"
                                // strings, since parts 0 to 2 of each split are read directly and
                                // a missing part or a null string throws into the outer catch.
                                if (isValid)
                                {
                                    string[] startParts = discountPromo.StartTime.Split(':');
                                    string[] endParts = discountPromo.EndTime.Split(':');
                                    DateTime dateTime = salesOrder.OrderTime;
                                    int year1 = dateTime.Year;
                                    dateTime = salesOrder.OrderTime;
                                    int month1 = dateTime.Month;
                                    dateTime = salesOrder.OrderTime;
                                    int day1 = dateTime.Day;
                                    // Values such as "08" convert as expected; an hour the
                                    // DateTime constructor rejects, such as 24, throws into the
                                    // outer catch.
                                    int hour1 = Convert.ToInt16(startParts[0]);
                                    int minute1 = Convert.ToInt16(startParts[1]);
                                    int second1 = Convert.ToInt16(startParts[2]);
                                    // Both bounds are built on the order's own calendar date,
                                    // taking year, month and day from OrderTime, so 08:00:00 to
                                    // 17:00:00 becomes that day's 08:00 through 17:00.
                                    DateTime startTime = new DateTime(year1, month1, day1, hour1, minute1, second1);
                                    dateTime = salesOrder.OrderTime;
                                    int year2 = dateTime.Year;
                                    dateTime = salesOrder.OrderTime;
                                    int month2 = dateTime.Month;
                                    dateTime = salesOrder.OrderTime;
                                    int day2 = dateTime.Day;
                                    int hour2 = Convert.ToInt16(endParts[0]);
                                    int minute2 = Convert.ToInt16(endParts[1]);
                                    int second2 = Convert.ToInt16(endParts[2]);
                                    DateTime endTime = new DateTime(year2, month2, day2, hour2, minute2, second2);
                                    // Handles a window that crosses midnight by moving the start
                                    // back one day, or the end forward one day for an order at or
                                    // after the start. For example, with a start of 22:00:00 and an
                                    // end of 02:00:00, an order at 01:30 passes (previous day
                                    // 22:00 through 02:00). An order at 23:00 passes as well
                                    // (22:00 through 02:00 the next day).
                                    if (endTime < startTime)
                                    {
                                        if (salesOrder.OrderTime >= startTime)
                                            endTime = endTime.AddDays(1.0);
                                        else
                                            startTime = startTime.AddDays(-1.0);
                                    }
                                    // Both bounds are inclusive: with the window above, an order
                                    // at exactly 17:00:00 passes, while one at 17:00:01 fails.
                                    if (salesOrder.OrderTime < startTime || salesOrder.OrderTime > endTime)
                                        isValid = false;
                                }
                                // Shared by the buy-list stages and read afterwards: maxPromoCount
                                // scales free-line quantities and fixed discounts, and
                                // eligibleAmount is the discount base for DQ. Only the first
                                // non-empty list among groups, combos, brands and products is
                                // evaluated; the Exist flags make the later stages skip.
                                int maxPromoCount = 0;
                                bool productGroupExist = false;
                                bool productComboExist = false;
                                bool productBrandExist = false;
                                decimal eligibleAmount = new Decimal();
                                if (isValid)
                                {
                                    bool groupValid = false;
                                    // Group stage. A null or empty group list leaves groupValid
                                    // true through the else below, and since productGroupExist
                                    // stays false the combo stage runs next.
                                    if (discountPromo.BuyProductGroups != null && discountPromo.BuyProductGroups.Count > 0)
                                    {
                                        productGroupExist = true;
                                        // Pooled mode: a positive BuyQty is met by the total over
                                        // all listed groups, not per group. For example BuyQty 3
                                        // with 2 units in one listed group and 5 in another gives
                                        // 7 units, so a multipliable promo counts 7 / 3 = 2 after
                                        // truncation and a non-multipliable one counts 1.
                                        if (discountPromo.BuyQty > Decimal.Zero)
                                        {
                                            Decimal qty = new Decimal();
                                            foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                            {
                                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                {
                                                    // Only standalone lines count: ProductComboId 0
                                                    // excludes combo lines and the free lines this
                                                    // method tags with a negated promo id, and ProductId
                                                    // must be above 1.
                                                    if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                    {
                                                        qty += activeOrderItem.Qty;
                                                        eligibleAmount += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                            if (qty < discountPromo.BuyQty)
                                            {
                                                groupValid = false;
                                            }
                                            else
                                            {
                                                groupValid = true;
                                                if (discountPromo.Multipliable)
                                                    maxPromoCount = (int)(qty / discountPromo.BuyQty);
                                                else
                                                    maxPromoCount = 1;
                                            }
                                        }
                                        else
                                        {
                                            // Per-entry mode, used when BuyQty is zero or below.
                                            // With IsBuyCombination every listed group must reach
                                            // its own Qty, checked in this first pass before any
                                            // count is taken; without it, one qualifying group is
                                            // enough.
                                            bool combinationMet = true;
                                            if (discountPromo.IsBuyCombination)
                                            {
                                                foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                            qty += activeOrderItem.Qty;
                                                    }
                                                    // One group under its Qty fails the whole
                                                    // combination, and the pass stops there.
                                                    if (qty < productGroup.Qty && discountPromo.IsBuyCombination)
                                                    {
                                                        combinationMet = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            // Second pass over the same groups, now also summing
                                            // eligibleAmount and choosing maxPromoCount. If the
                                            // combination check failed, groupValid stays false and
                                            // so does the promo.
                                            if (combinationMet)
                                            {
                                                foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                        {
                                                            qty += activeOrderItem.Qty;
                                                            // Added for every group scanned, whether or not that
                                                            // group reaches its Qty.
                                                            eligibleAmount += activeOrderItem.Amount;
                                                        }
                                                    }
                                                    if (qty >= productGroup.Qty)
                                                    {
                                                        // Reaching any one group's Qty makes the stage
                                                        // valid, even outside a combination where the other
                                                        // groups fall short.
                                                        groupValid = true;
                                                        if (discountPromo.Multipliable)
                                                        {
                                                            // A group Qty of 0 is read as 1 to avoid dividing by
                                                            // zero, so each unit counts once; with Qty 2, 5
                                                            // units give promoCount 2.
                                                            Decimal requiredQty = productGroup.Qty;
                                                            if (requiredQty == Decimal.Zero)
                                                                requiredQty = Decimal.One;
                                                            int promoCount = (int)(qty / requiredQty);
                                                            // maxPromoCount 0 means no group has set it yet. In
                                                            // a combination the smallest count wins, so groups
                                                            // with counts 3 and 1 give 1; outside a combination
                                                            // the larger count wins.
                                                            if (maxPromoCount == 0 || !discountPromo.IsBuyCombination && promoCount > maxPromoCount || discountPromo.IsBuyCombination && promoCount < maxPromoCount)
                                                                maxPromoCount = promoCount;
                                                        }
                                                        else
                                                            maxPromoCount = 1;
                                                        // For every code except DQ, outside a combination,
                                                        // the scan stops at the first group that qualifies.
                                                        // That means both
                                                        // eligibleAmount and maxPromoCount cover only the
                                                        // groups up to that point. DQ keeps adding every
                                                        // group into its discount base.
                                                        if (!promo.Code.Equals("DQ") && !discountPromo.IsBuyCombination)
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        groupValid = true;
                                    // The group verdict replaces isValid; productGroupExist, set
                                    // above, then stops the combo, brand and product stages from
                                    // running even when this verdict is false.
                                    isValid = groupValid;
                                }
                                // Combo stage, reached only when the promo lists no product
                                // groups. It mirrors the group stage but matches lines by
                                // ProductComboId, which must be above 1, so standalone lines
                                // (ProductComboId 0) and this method's negatively tagged free
                                // lines never count.
                                if (isValid && !productGroupExist)
                                {
                                    bool comboValid = false;
                                    if (discountPromo.BuyProductCombos != null && discountPromo.BuyProductCombos.Count > 0)
                                    {
                                        productComboExist = true;
                                        // Pooled mode as for groups: all listed combos share one
                                        // total against BuyQty, so BuyQty 2 and 5 combo units give
                                        // a count of 2 for a multipliable promo.
                                        if (discountPromo.BuyQty > Decimal.Zero)
                                        {
                                            Decimal qty = new Decimal();
                                            foreach (DiscountPromoBuyProductCombo productCombo in discountPromo.BuyProductCombos)
                                            {
                                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                {
                                                    if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == productCombo.ProductComboId)
                                                    {
                                                        qty += activeOrderItem.Qty;
                                                        eligibleAmount += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                            if (qty < discountPromo.BuyQty)
                                            {
                                                comboValid = false;
                                            }
                                            else
                                            {
                                                comboValid = true;
                                                if (discountPromo.Multipliable)
                                                    maxPromoCount = (int)(qty / discountPromo.BuyQty);
                                                else
                                                    maxPromoCount = 1;
                                            }
                                        }
                                        else
                                        {
                                            // Per-entry mode for combos; with IsBuyCombination
                                            // every listed combo must reach its own Qty before the
                                            // counting pass runs.
                                            bool combinationMet = true;
                                            if (discountPromo.IsBuyCombination)
                                            {
                                                foreach (DiscountPromoBuyProductCombo productCombo in discountPromo.BuyProductCombos)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == productCombo.ProductComboId)
                                                            qty += activeOrderItem.Qty;
                                                    }
                                                    // Any listed combo short of its own Qty fails the
                                                    // combination.
                                                    if (qty < productCombo.Qty && discountPromo.IsBuyCombination)
                                                    {
                                                        combinationMet = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (combinationMet)
                                            {
                                                // Unlike the group check, this loop stops at the
                                                // first combo that qualifies, for every promo code,
                                                // unless it is a multipliable combination. Then the
                                                // smallest count across combos is kept.
                                                foreach (DiscountPromoBuyProductCombo productCombo in discountPromo.BuyProductCombos)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == productCombo.ProductComboId)
                                                        {
                                                            qty += activeOrderItem.Qty;
                                                            // As in the group pass, eligibleAmount includes
                                                            // every combo scanned up to the stop point,
                                                            // qualifying or not.
                                                            eligibleAmount += activeOrderItem.Amount;
                                                        }
                                                    }
                                                    if (qty >= productCombo.Qty)
                                                    {
                                                        comboValid = true;
                                                        if (discountPromo.Multipliable)
                                                        {
                                                            Decimal requiredQty = productCombo.Qty;
                                                            if (requiredQty == Decimal.Zero)
                                                                requiredQty = Decimal.One;
                                                            // With Qty 0 treated as 1, 4 combo units give 4
                                                            // rewards. Outside a combination, the scan stops
                                                            // here whichever branch runs.
                                                            int promoCount = (int)(qty / requiredQty);
                                                            // In a combination, combos with counts 4 and 2 end
                                                            // at 2; the continue skips the single-count lines
                                                            // below so the next combo is still checked.
                                                            if (maxPromoCount == 0 || !discountPromo.IsBuyCombination && promoCount > maxPromoCount || discountPromo.IsBuyCombination && promoCount < maxPromoCount)
                                                                maxPromoCount = promoCount;
                                                            if (!discountPromo.IsBuyCombination)
                                                                break;
                                                            continue;
                                                        }
                                                        // Non-multipliable: one qualifying combo fixes the
                                                        // count at 1 and ends the scan.
                                                        maxPromoCount = 1;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        comboValid = true;
                                    // As with groups, a non-empty combo list decides the promo on
                                    // its own, and the brand and product stages are skipped.
                                    isValid = comboValid;
                                }
                                // Brand stage, reached only when neither groups nor combos are
                                // listed. A line's brand comes from its product record:
                                // GetProductById loads the product, its Extra JSON is read as
                                // ProductExtra, and that BrandId is compared; a product with no
                                // Extra never matches.
                                if (isValid && !productGroupExist && !productComboExist)
                                {
                                    bool brandValid = false;
                                    if (discountPromo.BuyBrands != null && discountPromo.BuyBrands.Count > 0)
                                    {
                                        productBrandExist = true;
                                        // Pooled mode: lines of any listed brand add to one total
                                        // against BuyQty. The lookup runs once per line per brand,
                                        // so 3 listed brands on a 10-line order make up to 30
                                        // product lookups.
                                        if (discountPromo.BuyQty > Decimal.Zero)
                                        {
                                            Decimal qty = new Decimal();
                                            foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                            {
                                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                {
                                                    // Only lines with ProductId above 1 are looked up
                                                    // here; unlike the group and product stages,
                                                    // ProductComboId is not tested.
                                                    if (activeOrderItem.ProductId > 1L)
                                                    {
                                                        Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                        if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                        {
                                                            ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                            if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                            {
                                                                qty += activeOrderItem.Qty;
                                                                eligibleAmount += activeOrderItem.Amount;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            if (qty < discountPromo.BuyQty)
                                            {
                                                brandValid = false;
                                            }
                                            else
                                            {
                                                brandValid = true;
                                                if (discountPromo.Multipliable)
                                                    maxPromoCount = (int)(qty / discountPromo.BuyQty);
                                                else
                                                    maxPromoCount = 1;
                                            }
                                        }
                                        else
                                        {
                                            bool combinationMet = true;
                                            if (discountPromo.IsBuyCombination)
                                            {
                                                foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        // The combination pre-check looks up every active
                                                        // line, with no ProductId filter, and only adds up
                                                        // quantity.
                                                        Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                        if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                        {
                                                            ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                            if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                                qty += activeOrderItem.Qty;
                                                        }
                                                    }
                                                    // Any listed brand short of its own Qty fails the
                                                    // combination.
                                                    if (qty < buyBrand.Qty && discountPromo.IsBuyCombination)
                                                    {
                                                        combinationMet = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (combinationMet)
                                            {
                                                // Counting pass for brands. Both multipliable paths
                                                // break after the first brand that reaches its Qty,
                                                // so unlike combos a combination does not take a
                                                // minimum: the count comes from that first
                                                // qualifying brand, and eligibleAmount from the
                                                // brands scanned up to it.
                                                foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                        if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                        {
                                                            ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                            if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                            {
                                                                qty += activeOrderItem.Qty;
                                                                eligibleAmount += activeOrderItem.Amount;
                                                            }
                                                        }
                                                    }
                                                    if (qty >= buyBrand.Qty)
                                                    {
                                                        brandValid = true;
                                                        if (discountPromo.Multipliable)
                                                        {
                                                            Decimal requiredQty = buyBrand.Qty;
                                                            if (requiredQty == Decimal.Zero)
                                                                requiredQty = Decimal.One;
                                                            // With brand Qty 3 and 7 units, promoCount is 2, and
                                                            // that becomes maxPromoCount, since maxPromoCount is
                                                            // still 0 whenever this line is reached.
                                                            int promoCount = (int)(qty / requiredQty);
                                                            if (maxPromoCount == 0 || !discountPromo.IsBuyCombination && promoCount > maxPromoCount || discountPromo.IsBuyCombination && promoCount < maxPromoCount)
                                                            {
                                                                maxPromoCount = promoCount;
                                                                break;
                                                            }
                                                            break;
                                                        }
                                                        // Non-multipliable: one qualifying brand gives a
                                                        // count of 1.
                                                        maxPromoCount = 1;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        brandValid = true;
                                    // Brand verdict; a non-empty brand list means the product
                                    // stage is skipped.
                                    isValid = brandValid;
                                }
                                // Product stage, the last buy list, reached only when no groups,
                                // combos or brands are listed. A listed product with VariantId
                                // above 0 matches only lines of that variant, while VariantId 0
                                // matches any variant; as with groups, only standalone lines with
                                // ProductId above 1 count.
                                if (isValid && !productGroupExist && !productComboExist && !productBrandExist)
                                {
                                    bool productValid = false;
                                    if (discountPromo.BuyProducts != null && discountPromo.BuyProducts.Count > 0)
                                    {
                                        // Pooled mode: BuyQty 2 with one listed product at 3 units
                                        // and another at 1 unit gives 4 units, a count of 2 when
                                        // multipliable.
                                        if (discountPromo.BuyQty > Decimal.Zero)
                                        {
                                            Decimal qty = new Decimal();
                                            foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                            {
                                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                {
                                                    if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                    {
                                                        if (buyProduct.VariantId > 0L)
                                                        {
                                                            if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                            {
                                                                qty += activeOrderItem.Qty;
                                                                eligibleAmount += activeOrderItem.Amount;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            qty += activeOrderItem.Qty;
                                                            eligibleAmount += activeOrderItem.Amount;
                                                        }
                                                    }
                                                }
                                            }
                                            if (qty < discountPromo.BuyQty)
                                            {
                                                productValid = false;
                                            }
                                            else
                                            {
                                                productValid = true;
                                                if (discountPromo.Multipliable)
                                                    maxPromoCount = (int)(qty / discountPromo.BuyQty);
                                                else
                                                    maxPromoCount = 1;
                                            }
                                        }
                                        else
                                        {
                                            // Per-entry mode; with IsBuyCombination each listed
                                            // product or variant must reach its own Qty before
                                            // counting.
                                            bool combinationMet = true;
                                            if (discountPromo.IsBuyCombination)
                                            {
                                                foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                        {
                                                            if (buyProduct.VariantId > 0L)
                                                            {
                                                                if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                                    qty += activeOrderItem.Qty;
                                                            }
                                                            else
                                                                qty += activeOrderItem.Qty;
                                                        }
                                                    }
                                                    if (qty < buyProduct.Qty && discountPromo.IsBuyCombination)
                                                    {
                                                        combinationMet = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (combinationMet)
                                            {
                                                // Counting pass: as with brands, it stops at the
                                                // first listed product that reaches its Qty on both
                                                // the multipliable and single paths, so a
                                                // combination takes its count from that first
                                                // product.
                                                foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                                {
                                                    Decimal qty = new Decimal();
                                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                        {
                                                            if (buyProduct.VariantId > 0L)
                                                            {
                                                                if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                                {
                                                                    qty += activeOrderItem.Qty;
                                                                    eligibleAmount += activeOrderItem.Amount;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                qty += activeOrderItem.Qty;
                                                                eligibleAmount += activeOrderItem.Amount;
                                                            }
                                                        }
                                                    }
                                                    if (qty >= buyProduct.Qty)
                                                    {
                                                        productValid = true;
                                                        if (discountPromo.Multipliable)
                                                        {
                                                            Decimal requiredQty = buyProduct.Qty;
                                                            if (requiredQty == Decimal.Zero)
                                                                requiredQty = Decimal.One;
                                                            // Qty 0 is read as 1, so 5 units of a product listed
                                                            // with Qty 0 give promoCount 5.
                                                            int promoCount = (int)(qty / requiredQty);
                                                            if (maxPromoCount == 0 || !discountPromo.IsBuyCombination && promoCount > maxPromoCount || discountPromo.IsBuyCombination && promoCount < maxPromoCount)
                                                            {
                                                                maxPromoCount = promoCount;
                                                                break;
                                                            }
                                                            break;
                                                        }
                                                        maxPromoCount = 1;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        productValid = true;
                                    // Final buy-list verdict. A promo with all four lists empty
                                    // passes here with maxPromoCount and eligibleAmount both still
                                    // 0.
                                    isValid = productValid;
                                }
                                // Cleanup for a promo that failed a stage from the day check
                                // onward. If the order carries this promo's voucher id,
                                // ResetDiscount is called. Only BX free lines are removed in this
                                // block.
                                if (!isValid)
                                {
                                    if (salesOrder.DiscountVoucherId == promo.Id)
                                        salesOrder.ResetDiscount();
                                    // Scans OrderItems rather than ActiveOrderItems and finds free
                                    // lines by ProductComboId equal to the negated promo id, the
                                    // tag this method gives them on creation; promo 12's free
                                    // lines carry -12.
                                    foreach (SalesOrderItem salesOrderItem in salesOrder.OrderItems)
                                    {
                                        if (salesOrderItem.ProductComboId == -1L * promo.Id && promo.Code.Equals("BX"))
                                        {
                                            // The line is flagged and stamped in memory before
                                            // SoftDelete writes it through conn.
                                            salesOrderItem.Deleted = true;
                                            salesOrderItem.UpdatedAt = DateTime.Now;
                                            SalesOrderItemExtensions.SoftDelete(salesOrderItem, conn);
                                        }
                                    }
                                }
                                // BX applies its free products: each one either resizes the
                                // matching tagged line or, if none matches, gets a new line.
                                // Quantity is maxPromoCount times the free product's Qty, so a
                                // count of 2 and Qty 1 give 2 free units. BX does not return, so
                                // the scan goes on to later promos.
                                if (isValid && promo.Code.Equals("BX"))
                                {
                                    foreach (DiscountPromoFreeProduct freeProduct in discountPromo.FreeProducts)
                                    {
                                        bool found = false;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            // A free product with VariantId 0 matches a tagged
                                            // line of any variant; if several tagged lines match,
                                            // each is set to the same quantity.
                                            if (activeOrderItem.ProductComboId == -1L * promo.Id && freeProduct.ProductId == activeOrderItem.ProductId && (freeProduct.VariantId == 0L || freeProduct.VariantId == activeOrderItem.ProductVariantId))
                                            {
                                                found = true;
                                                activeOrderItem.Price = Decimal.Zero;
                                                // When maxPromoCount is still 0, as with a promo
                                                // that lists no buy items, the free line's quantity
                                                // becomes 0.
                                                activeOrderItem.Qty = maxPromoCount * freeProduct.Qty;
                                                // With Price zeroed, the amount is only the add-on
                                                // charge: 2 units with AddonPrice 3,000 give 6,000.
                                                activeOrderItem.Amount = activeOrderItem.Qty * (activeOrderItem.Price + activeOrderItem.AddonPrice);
                                                activeOrderItem.TotalWeight = activeOrderItem.Qty * activeOrderItem.Weight;
                                                activeOrderItem.UpdatedAt = DateTime.Now;
                                                // Expects Extra to hold a FreeItemBx entry, as lines
                                                // created by the BX branch below do. Flag becomes 2
                                                // when the new Qty is below the stored BaseQty and 1
                                                // otherwise, so BaseQty 4 to Qty 2 gives 2 and
                                                // BaseQty 2 to Qty 4 gives 1; BaseQty and PrintQty
                                                // then take the new Qty, which the next run compares
                                                // against.
                                                SalesOrderItemExtra salesOrderItemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(activeOrderItem.Extra);
                                                Decimal baseQty = salesOrderItemExtra.FreeItemBx.BaseQty;
                                                salesOrderItemExtra.FreeItemBx.Flag = baseQty > activeOrderItem.Qty ? 2 : 1;
                                                salesOrderItemExtra.FreeItemBx.PrintQty = activeOrderItem.Qty;
                                                salesOrderItemExtra.FreeItemBx.BaseQty = activeOrderItem.Qty;
                                                activeOrderItem.Extra = JsonConvert.SerializeObject(salesOrderItemExtra);
                                                SalesOrderItemExtensions.Update(activeOrderItem, conn);
                                            }
                                        }
                                        // No tagged line matched, so a new free line is built. A
                                        // product that cannot be loaded is skipped without error.
                                        // For a product with variants, the listed variant is used
                                        // if it loads, otherwise the first active variant; with
                                        // none, the line is made with a null variant.
                                        if (!found)
                                        {
                                            Product productById = this.GetProductById(freeProduct.ProductId);
                                            if (productById != null)
                                            {
                                                ProductVariant productVariant = null;
                                                if (productById.HasVariant)
                                                {
                                                    if (freeProduct.VariantId > 0L)
                                                        productVariant = this.GetProductVariantById(freeProduct.VariantId);
                                                    if (productVariant == null)
                                                    {
                                                        List<ProductVariant> activeProductVariants = this.GetActiveProductVariants(productById.Id);
                                                        if (activeProductVariants != null && activeProductVariants.Count > 0)
                                                            productVariant = activeProductVariants[0];
                                                    }
                                                }
                                                // The fields set after this call turn the fresh line
                                                // into this promo's free line.
                                                SalesOrderItem salesOrderItem = this.InstantiateOrderItemByProduct(store, deviceId, productById, productVariant);
                                                salesOrderItem.SalesOrderId = salesOrder.Id;
                                                // The negated promo id tags the line as this promo's
                                                // free item; later runs find it by this value to
                                                // resize or soft-delete it, and the group, combo and
                                                // product stages never count it.
                                                salesOrderItem.ProductComboId = -1L * promo.Id;
                                                // Copied before Price is zeroed, since afterwards
                                                // the list price is no longer on the line.
                                                salesOrderItem.OriginalPrice = salesOrderItem.Price;
                                                salesOrderItem.Price = Decimal.Zero;
                                                salesOrderItem.Qty = maxPromoCount * freeProduct.Qty;
                                                // Amount is Qty times a zero price, so a new line
                                                // starts at 0.
                                                salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                                                salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                                                salesOrderItem.Note = promo.Title;
                                                // Seeds the BX bookkeeping with Flag 1 and both
                                                // quantities equal to the new Qty, which the resize
                                                // path above reads back on the next run.
                                                SalesOrderItemExtra salesOrderItemExtra = new SalesOrderItemExtra()
                                                {
                                                    FreeItemBx = new BxInfo()
                                                    {
                                                        BaseQty = salesOrderItem.Qty,
                                                        Flag = 1,
                                                        PrintQty = salesOrderItem.Qty
                                                    }
                                                };
                                                salesOrderItem.Extra = JsonConvert.SerializeObject(salesOrderItemExtra);
                                                // Saved through conn and added to the in-memory
                                                // order, so the returned order includes the new
                                                // line.
                                                SalesOrderItemExtensions.Save(salesOrderItem, conn);
                                                salesOrder.OrderItems.Add(salesOrderItem);
                                            }
                                        }
                                    }
                                }
                                // Order-level codes. DA and FI replace the buy-list eligibleAmount
                                // with the total of the order's active non-deposit lines; DQ keeps
                                // the eligibleAmount and count from the buy lists.
                                if (isValid && (promo.Code.Equals("DA") || promo.Code.Equals("DQ") || promo.Code.Equals("FI")))
                                {
                                    if (promo.Code.Equals("DA") || promo.Code.Equals("FI"))
                                    {
                                        eligibleAmount = salesOrder.ActiveOrderItemsExcludeDeposit.Sum(x => x.Amount);
                                        // An order with no non-deposit amount makes this promo
                                        // invalid, so its free items and discount are cleared
                                        // below like any other promo that is no longer met.
                                        if (eligibleAmount == Decimal.Zero)
                                            isValid = false;
                                        // Below MinOrderAmount fails the promo. Otherwise a zero
                                        // minimum gives one application and a multipliable promo
                                        // gets one per full minimum, so MinOrderAmount 50,000 on a
                                        // 120,000 total gives 2. Any count from the buy lists is
                                        // replaced here.
                                        if (eligibleAmount < promo.MinOrderAmount)
                                        {
                                            isValid = false;
                                        }
                                        else if (promo.MinOrderAmount == Decimal.Zero)
                                            maxPromoCount = 1;
                                        else if (discountPromo.Multipliable)
                                            maxPromoCount = (int)(eligibleAmount / promo.MinOrderAmount);
                                        else
                                            maxPromoCount = 1;
                                    }
                                    if (isValid)
                                    {
                                        // FI adds free lines the same way as BX, tagged with the
                                        // negated promo id, but without the FreeItemBx bookkeeping
                                        // in Extra, and it does not return.
                                        if (promo.Code.Equals("FI"))
                                        {
                                            foreach (DiscountPromoFreeProduct freeProduct in discountPromo.FreeProducts)
                                            {
                                                bool found = false;
                                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                                {
                                                    if (activeOrderItem.ProductComboId == -1L * promo.Id && freeProduct.ProductId == activeOrderItem.ProductId && (freeProduct.VariantId == 0L || freeProduct.VariantId == activeOrderItem.ProductVariantId))
                                                    {
                                                        found = true;
                                                        activeOrderItem.Price = Decimal.Zero;
                                                        // Quantity is the count from the minimum-amount rule
                                                        // times the free product's Qty; a count of 2 with
                                                        // Qty 1 gives 2 units.
                                                        activeOrderItem.Qty = maxPromoCount * freeProduct.Qty;
                                                        activeOrderItem.Amount = activeOrderItem.Qty * (activeOrderItem.Price + activeOrderItem.AddonPrice);
                                                        activeOrderItem.TotalWeight = activeOrderItem.Qty * activeOrderItem.Weight;
                                                        activeOrderItem.UpdatedAt = DateTime.Now;
                                                        SalesOrderItemExtensions.Update(activeOrderItem, conn);
                                                    }
                                                }
                                                if (!found)
                                                {
                                                    // Variant choice and line setup follow the BX
                                                    // branch: the listed variant, else the first active
                                                    // one, with OriginalPrice keeping the list price
                                                    // before Price is zeroed.
                                                    Product productById = this.GetProductById(freeProduct.ProductId);
                                                    if (productById != null)
                                                    {
                                                        ProductVariant productVariant = null;
                                                        if (productById.HasVariant)
                                                        {
                                                            if (freeProduct.VariantId > 0L)
                                                                productVariant = this.GetProductVariantById(freeProduct.VariantId);
                                                            if (productVariant == null)
                                                            {
                                                                List<ProductVariant> activeProductVariants = this.GetActiveProductVariants(productById.Id);
                                                                if (activeProductVariants != null && activeProductVariants.Count > 0)
                                                                    productVariant = activeProductVariants[0];
                                                            }
                                                        }
                                                        SalesOrderItem orderItemByProduct = this.InstantiateOrderItemByProduct(store, deviceId, productById, productVariant);
                                                        orderItemByProduct.SalesOrderId = salesOrder.Id;
                                                        orderItemByProduct.ProductComboId = -1L * promo.Id;
                                                        orderItemByProduct.OriginalPrice = orderItemByProduct.Price;
                                                        orderItemByProduct.Price = Decimal.Zero;
                                                        orderItemByProduct.Qty = maxPromoCount * freeProduct.Qty;
                                                        orderItemByProduct.Amount = orderItemByProduct.Qty * orderItemByProduct.Price;
                                                        orderItemByProduct.TotalWeight = orderItemByProduct.Qty * orderItemByProduct.Weight;
                                                        orderItemByProduct.Note = promo.Title;
                                                        SalesOrderItemExtensions.Save(orderItemByProduct, conn);
                                                        salesOrder.OrderItems.Add(orderItemByProduct);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // DA and DQ. ResetDiscount runs before the new values
                                            // are worked out; rate, amount, voucher id, code and
                                            // name are then all written below.
                                            salesOrder.ResetDiscount();
                                            Decimal discountAmount = new Decimal();
                                            if (promo.DiscountRate > Decimal.Zero)
                                            {
                                                // A positive DiscountRate multiplies the eligible
                                                // amount directly, so a rate of 0.1 on 200,000 gives
                                                // 20,000, and maxPromoCount plays no part.
                                                discountAmount = promo.DiscountRate * eligibleAmount;
                                            }
                                            else
                                            {
                                                // A fixed amount per application, with at least one:
                                                // a count of 2 and DiscountAmount 10,000 give
                                                // 20,000, and a count of 0 still gives 10,000.
                                                if (maxPromoCount == 0)
                                                    maxPromoCount = 1;
                                                discountAmount = maxPromoCount * promo.DiscountAmount;
                                            }
                                            // Two caps in order: the rule's MaxDiscountAmount when
                                            // positive, then the eligible amount, so the discount
                                            // never exceeds its base. 30,000 with a maximum of
                                            // 25,000 and a base of 18,000 ends at 18,000; a DQ
                                            // promo with no buy list has base 0 and gives 0.
                                            if (discountPromo.MaxDiscountAmount > Decimal.Zero && discountAmount > discountPromo.MaxDiscountAmount)
                                                discountAmount = discountPromo.MaxDiscountAmount;
                                            if (discountAmount > eligibleAmount)
                                                discountAmount = eligibleAmount;
                                            // The rate is stored as 0 because the computed amount
                                            // already includes it; the order keeps a fixed amount
                                            // plus which promo produced it.
                                            salesOrder.DiscountRate = Decimal.Zero;
                                            salesOrder.DiscountAmount = discountAmount;
                                            salesOrder.DiscountVoucherId = promo.Id;
                                            salesOrder.DiscountVoucherCode = promo.Code;
                                            salesOrder.DiscountName = promo.Title;
                                            // Saving and returning here makes the first valid DA
                                            // or DQ promo final: promos after it in the list are
                                            // not checked, and their free lines are left as they
                                            // are.
                                            SalesOrderExtensions.Update(salesOrder, conn);
                                            return salesOrder;
                                        }
                                    }
                                    else
                                    {
                                        // Only a DA or FI promo that failed the amount check
                                        // reaches here; FI free lines tagged with its negated id
                                        // are soft-deleted, and a DA promo falls through to the
                                        // discount clearing below.
                                        foreach (SalesOrderItem salesOrderItem in salesOrder.OrderItems)
                                        {
                                            if (salesOrderItem.ProductComboId == -1L * promo.Id && promo.Code.Equals("FI"))
                                            {
                                                salesOrderItem.Deleted = true;
                                                salesOrderItem.UpdatedAt = DateTime.Now;
                                                SalesOrderItemExtensions.SoftDelete(salesOrderItem, conn);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached for any promo that ended invalid. If the order still names this
                    // promo as its voucher, its discount fields are cleared and saved and the
                    // method returns, so promos after it are not checked in this call.
                    if (!isValid && salesOrder.DiscountVoucherId == promo.Id)
                    {
                        salesOrder.DiscountRate = Decimal.Zero;
                        salesOrder.DiscountAmount = Decimal.Zero;
                        salesOrder.DiscountVoucherId = 0L;
                        salesOrder.DiscountVoucherCode = "";
                        salesOrder.DiscountName = "";
                        SalesOrderExtensions.Update(salesOrder, conn);
                        return salesOrder;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached after every promo has been checked without an early return, or after the
            // empty catch swallowed an exception; in that case the order comes back with whatever
            // changes were made before the failure, and this method undoes none of the writes
            // already sent through conn.
            return salesOrder;
        }
    }
}
