/*
 * Recalculates the automatic promotions on a sales order and writes the winning one back through
 * the given SQLite connection. For each active promo of the store, the method checks customer
 * eligibility, minimum order amount, order type read from the remark, valid days and the time
 * window. It then evaluates a buy condition that yields rewardCount and qualifyingAmount. BX and
 * FI promos become zero-priced free-item lines, while DA and DQ promos become an order-level
 * discount amount. Across iterations appliedPromo and appliedValue hold the current winner, and a
 * later promo replaces it only with a strictly higher value; a final check can clear a promo the
 * order no longer qualifies for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using System.Data.SQLite;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace MelbeZa.Data
{
    public partial class DataAccess
    { 
        /// <summary>
        /// Returns the same salesOrder instance it received, changed in place. Changes are
        /// persisted through conn as soon as they are decided: soft deletes of old free lines,
        /// saved new free lines and order updates. Callers therefore see them even when an
        /// exception ends the pass early. store supplies the promo list and, with deviceId, is
        /// passed on when free lines are built.
        /// </summary>
        private SalesOrder RecalculatePromos(SQLiteConnection conn, Store store, string deviceId, SalesOrder salesOrder)
        {
            // Loaded before the try block, so a failure while loading promos reaches the caller
            // instead of being logged. List order matters: promos are evaluated in this order, and
            // a tie in value keeps the earlier one.
            List<DiscountVoucher> discountVoucherPromos = this.GetActiveDiscountVoucherPromos(store.Id);
            // Everything from here to the end of the loop is guarded by the catch below, which
            // logs and returns the order in whatever state it has reached.
            try
            {
                // Only the sign of this value is used below: a positive id makes every promo
                // reject an order that has no customer.
                int ojekOnlineId = this.GetOjekOnlineId(salesOrder);
                // Holds the free lines built for the promo under evaluation; a null value later
                // tells the apply step that the candidate is an order-level discount instead.
                List<SalesOrderItem> freeItems = new List<SalesOrderItem>();
                // appliedPromo and appliedValue persist across iterations and describe the promo
                // currently written to the order. candidatePromo and candidateValue describe the
                // promo being evaluated in this iteration.
                DiscountVoucher appliedPromo = null;
                DiscountVoucher candidatePromo = null;
                // The first valid promo is applied whatever its value, so this starting value of 0
                // only matters once a winner exists.
                decimal appliedValue = 0M;
                decimal candidateValue = 0M;
                // One instance is reused for every free line of every promo. Overwriting it does
                // not change earlier lines because each line serializes it into its own Extra
                // right after filling it.
                SalesOrderItemExtra salesOrderItemExtra = new SalesOrderItemExtra();
                // The same pair of reset calls runs again just before a winning promo is written,
                // so each application starts from the state these calls produce, not from a
                // previous winner's changes.
                salesOrder.ResetDiscount();
                salesOrder.ResetDiscountItems(conn, discountVoucherPromos);
                // Each promo either fails, loses to the current winner, or replaces it. The loop
                // can also end early through the final reset check or the zero-amount return in
                // the DA/FI block.
                foreach (DiscountVoucher promo in discountVoucherPromos)
                {
                    // A fresh list per promo keeps free lines built for a losing promo out of the
                    // next promo's apply step.
                    freeItems = new List<SalesOrderItem>();
                    // Starts true and is narrowed by each check in turn; a later check never
                    // restores it once a stage that requires it has been skipped.
                    bool promoValid = true;
                    // An absent or empty Extra gives default settings: no order-type limits and no
                    // variant or brand lists. Otherwise the JSON is parsed, and a malformed string
                    // throws and ends the whole recalculation through the catch.
                    DiscountVoucherExtra discountVoucherExtra = promo.Extra == null || promo.Extra.Length <= 0 ? new DiscountVoucherExtra() : JsonConvert.DeserializeObject<DiscountVoucherExtra>(promo.Extra);
                    // A walk-in order (CustomerId 0) is rejected here unless the promo is valid
                    // for all customers or its customer-type list is exactly the string "0".
                    if (!promo.ValidForAllCustomers && salesOrder.CustomerId == 0L && (promo.ValidCustomerTypeIds == null || promo.ValidCustomerTypeIds != "0"))
                        promoValid = false;
                    // An order with a positive ojekOnlineId and no customer is rejected regardless
                    // of how the promo's customer settings are configured.
                    if (ojekOnlineId > 0 && salesOrder.CustomerId == 0L)
                        promoValid = false;
                    // Surviving the checks above only admits the promo to the customer-type test.
                    // promoValid is set back to false and must be earned by a type match.
                    if (promoValid)
                    {
                        promoValid = false;
                        if (promo.ValidCustomerTypeIds != null && promo.ValidCustomerTypeIds.Length > 0)
                        {
                            // Entries are trimmed before conversion, so "2, 5" matches an order
                            // with CustomerTypeId 5. An empty list leaves promoValid false. A
                            // non-numeric entry throws in Convert.ToInt64 and ends the
                            // recalculation through the catch.
                            foreach (string customerTypeId in promo.ValidCustomerTypeIds.Split(','))
                            {
                                if (salesOrder.CustomerTypeId == Convert.ToInt64(customerTypeId.Trim()))
                                {
                                    promoValid = true;
                                    break;
                                }
                            }
                        }
                    }
                    // This second chance runs for orders that failed the type test and is skipped
                    // for ojek orders without a customer. If a customer-id list exists, the
                    // customer must appear in it. Otherwise the promo passes when it is for all
                    // customers or when neither a customer list nor a type list is set.
                    if (!promoValid && (ojekOnlineId <= 0 || salesOrder.CustomerId != 0L))
                    {
                        promoValid = false;
                        if (promo.ValidCustomerIds != null && promo.ValidCustomerIds.Length > 0)
                        {
                            // Example: ValidCustomerIds "101, 204" matches CustomerId 204 after
                            // trimming. As with types, a non-numeric entry throws and ends the
                            // pass.
                            foreach (string customerId in promo.ValidCustomerIds.Split(','))
                            {
                                if (salesOrder.CustomerId == Convert.ToInt64(customerId.Trim()))
                                {
                                    promoValid = true;
                                    break;
                                }
                            }
                        }
                        else
                            promoValid = promo.ValidForAllCustomers || (promo.ValidCustomerIds == null || promo.ValidCustomerIds.Length == 0) && (promo.ValidCustomerTypeIds == null || promo.ValidCustomerTypeIds.Length == 0);
                    }
                    // Compares against active order items, including deposit lines, unlike the
                    // later DA/FI check.
                    if (salesOrder.ActiveOrderItems.Sum(x => x.Amount) < promo.MinOrderAmount)
                        promoValid = false;
                    // The order-type filter only runs for promos still valid after the customer
                    // and amount checks.
                    if (promoValid)
                    {
                        // Builds a pipe-separated whitelist such as "DINEIN|TAKEAWAY|" from the
                        // voucher flags. When no flag is set the string stays empty and the order
                        // type is not restricted at all.
                        string allowedOrderTypes = "";
                        if (discountVoucherExtra.UseDineIn)
                            allowedOrderTypes = allowedOrderTypes + "DINEIN" + "|";
                        if (discountVoucherExtra.UseDelivery)
                            allowedOrderTypes = allowedOrderTypes + "DELIVERY" + "|";
                        if (discountVoucherExtra.UseTakeAway)
                            allowedOrderTypes = allowedOrderTypes + "TAKEAWAY" + "|";
                        if (discountVoucherExtra.UseReservation)
                            allowedOrderTypes = allowedOrderTypes + "RESERVATION" + "|";
                        if (!allowedOrderTypes.Equals(""))
                        {
                            // The remark is stripped of hyphens, underscores and spaces and
                            // upper-cased, so "Dine-in", "dine in" and "DINE_IN" all become
                            // DINEIN. A remark naming a type outside the whitelist rejects the
                            // promo; a remark naming no type passes. A null Remark makes
                            // Regex.Replace throw, which ends the recalculation through the catch.
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("DINEIN") && !allowedOrderTypes.Contains("DINEIN"))
                                promoValid = false;
                            // Each of the four keyword tests is independent, so a remark that
                            // mentions two types fails if either one is not whitelisted.
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("DELIVERY") && !allowedOrderTypes.Contains("DELIVERY"))
                                promoValid = false;
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("TAKEAWAY") && !allowedOrderTypes.Contains("TAKEAWAY"))
                                promoValid = false;
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("RESERVATION") && !allowedOrderTypes.Contains("RESERVATION"))
                                promoValid = false;
                        }
                    }
                    // Starts true and is set to false at the end when no variant list is
                    // configured, so only a configured list can hold this flag true.
                    bool listedVariantMissing = true;
                    // listedVariantMissing ends true only when none of the listed variants (entries
                    // shaped "x|variantId") is on the order. It feeds only the reset check at the end.
                    if (discountVoucherExtra != null && !string.IsNullOrEmpty(discountVoucherExtra.ValidProductVariantIds))
                    {
                        // Each comma entry is split on '|', and its second part, trimmed, is
                        // compared as text with the variant id of every item that has a variant.
                        // Example: entry "7|42" matches an item whose ProductVariantId is 42,
                        // while an entry without '|' can never match. All OrderItems are scanned,
                        // not only the active ones.
                        foreach (string variantEntry in discountVoucherExtra.ValidProductVariantIds.Split(','))
                        {
                            bool variantOnOrder = false;
                            string[] variantEntryParts = variantEntry.Split('|');
                            if (variantEntryParts.Count() > 1)
                            {
                                foreach (SalesOrderItem orderItem in salesOrder.OrderItems)
                                {
                                    if (orderItem.HasVariant)
                                    {
                                        // Overwritten for each variant item, and the loop breaks
                                        // on the first match, so it ends true only if some item
                                        // matched this entry.
                                        variantOnOrder = orderItem.ProductVariantId.ToString().Equals(variantEntryParts[1].Trim());
                                        if (variantOnOrder)
                                            break;
                                    }
                                }
                            }
                            // The first matching entry is enough to clear listedVariantMissing;
                            // remaining entries are not examined.
                            if (variantOnOrder)
                            {
                                listedVariantMissing = false;
                                break;
                            }
                        }
                    }
                    else
                        listedVariantMissing = false;
                    bool hasOffBrandItem = true;
                    // hasOffBrandItem ends true when some item's brand is not in ValidBrandIds. For a
                    // combo, one off-brand component makes the whole combo fail. Like
                    // listedVariantMissing, it only affects the final reset.
                    if (discountVoucherExtra != null && discountVoucherExtra.ValidForAllBrands != 1)
                    {
                        // Starts true and can only move to false, so one failing line fixes the
                        // result for the rest of the scan.
                        bool allOnValidBrand = true;
                        foreach (SalesOrderItem orderItem in salesOrder.OrderItems)
                        {
                            if (orderItem.ProductId > 0L)
                            {
                                // A product that cannot be found, has no Extra, has BrandId 0, or
                                // a voucher with no ValidBrandIds all leave brandMatches false,
                                // which counts as off-brand. Example: ValidBrandIds "3,8" and a
                                // product of brand 8 matches.
                                Product productById = Instance.GetProductById(orderItem.ProductId);
                                bool brandMatches = false;
                                // The product's Extra JSON is parsed for every line on every
                                // promo, so the brand scan costs one lookup and one parse per
                                // line.
                                ProductExtra productExtra = productById == null || productById.Extra == null || productById.Extra.Length <= 0 ? null : JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                if (productExtra != null && productExtra.BrandId > 0L && discountVoucherExtra.ValidBrandIds != null && discountVoucherExtra.ValidBrandIds.Length > 0)
                                {
                                    foreach (string validBrandId in discountVoucherExtra.ValidBrandIds.Split(','))
                                    {
                                        if (productExtra.BrandId == Convert.ToInt64(validBrandId.Trim()))
                                        {
                                            brandMatches = true;
                                            break;
                                        }
                                    }
                                }
                                allOnValidBrand &= brandMatches;
                            }
                            else if (orderItem.ProductComboId > 0L)
                            {
                                // The combo's Items JSON lists its component products, and each
                                // component is checked with the same brand rule as a plain product
                                // line. A combo with no Items passes this check because no
                                // component can fail.
                                ProductCombo productComboById = Instance.GetProductComboById(orderItem.ProductComboId);
                                List<ProductComboItem> productComboItemList = productComboById.Items == null || productComboById.Items.Length <= 0 ? new List<ProductComboItem>() : JsonConvert.DeserializeObject<List<ProductComboItem>>(productComboById.Items);
                                foreach (ProductComboItem productComboItem in productComboItemList)
                                {
                                    Product productById = Instance.GetProductById(productComboItem.ProductId);
                                    bool brandMatches = false;
                                    ProductExtra productExtra = productById == null || productById.Extra == null || productById.Extra.Length <= 0 ? null : JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                    if (productExtra != null && productExtra.BrandId > 0L && discountVoucherExtra.ValidBrandIds != null && discountVoucherExtra.ValidBrandIds.Length > 0)
                                    {
                                        foreach (string validBrandId in discountVoucherExtra.ValidBrandIds.Split(','))
                                        {
                                            brandMatches = productExtra.BrandId == Convert.ToInt64(validBrandId.Trim());
                                            if (brandMatches)
                                                break;
                                        }
                                    }
                                    allOnValidBrand &= brandMatches;
                                    // Stops at the first off-brand component, since
                                    // allOnValidBrand is already false and cannot recover.
                                    if (!brandMatches)
                                        break;
                                }
                            }
                            // Stops scanning once a line is off-brand. Lines that are neither a
                            // product nor a combo (both ids 0 or less) are skipped and never
                            // affect the result.
                            if (!allOnValidBrand)
                                break;
                        }
                        // Inverted so that true means the order contains at least one line outside
                        // the valid brands.
                        hasOffBrandItem = !allOnValidBrand;
                    }
                    else
                        hasOffBrandItem = false;
                    // PromoDeserialize supplies the structured promo rules. When it is null, or
                    // ApplyLineItem is true, the whole evaluation and apply block is skipped for
                    // this promo and only the final reset check runs.
                    DiscountPromo discountPromo = discountVoucherExtra?.PromoDeserialize;
                    if (discountPromo != null && !discountPromo.ApplyLineItem)
                    {
                        // ValidDays is a comma list of .NET DayOfWeek numbers, 0 for Sunday
                        // through 6 for Saturday, compared with the date of the order. Example:
                        // "1,2,3,4,5" allows Monday to Friday, so a Saturday order fails. Empty
                        // entries are ignored, and a non-numeric entry throws and ends the pass
                        // through the catch.
                        if (promoValid && discountPromo.ValidDays != null && discountPromo.ValidDays.Length > 0)
                        {
                            promoValid = false;
                            foreach (string validDay in discountPromo.ValidDays.Split(','))
                            {
                                if (validDay.Length > 0 && (DayOfWeek)Convert.ToInt16(validDay) == salesOrder.OrderTime.DayOfWeek)
                                {
                                    promoValid = true;
                                    break;
                                }
                            }
                            // Clearing both flags lets the final reset remove this promo from the
                            // order when the day no longer qualifies, even if a variant or brand
                            // rule would otherwise block that.
                            if (!promoValid)
                            {
                                listedVariantMissing = false;
                                hasOffBrandItem = false;
                            }
                        }
                        if (promoValid)
                        {
                            // StartTime and EndTime must each have three colon-separated numeric
                            // parts, as in "10:00:00". Fewer parts or non-numbers throw and end
                            // the recalculation through the catch. An out-of-range part, such as
                            // hour 25, also throws in the DateTime constructor.
                            string[] startTimeParts = discountPromo.StartTime.Split(':');
                            string[] endTimeParts = discountPromo.EndTime.Split(':');
                            // The order's own date anchors startTime and endTime, but only their
                            // TimeOfDay values are used in the comparison below.
                            DateTime startTime = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, Convert.ToInt16(startTimeParts[0]), Convert.ToInt16(startTimeParts[1]), Convert.ToInt16(startTimeParts[2]));
                            DateTime endTime = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, Convert.ToInt16(endTimeParts[0]), Convert.ToInt16(endTimeParts[1]), Convert.ToInt16(endTimeParts[2]));
                            // An end time earlier than the start time marks a window crossing
                            // midnight. Only TimeOfDay is compared below, and such a window
                            // matches from the start time onward or up to the end time.
                            if (endTime < startTime)
                                startTime = startTime.AddDays(-1.0);
                            // The window is tested against the local clock at the moment of
                            // recalculation, not against OrderTime. Recalculating the same order
                            // at a different hour can therefore give a different result.
                            TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
                            // Example: a window from 22:00:00 to 02:00:00 accepts 23:30 and 01:15
                            // but rejects 12:00. A window from 10:00:00 to 14:00:00 accepts 10:00
                            // and 14:00 themselves, since both bounds are inclusive.
                            if (!(endTime.TimeOfDay < startTime.TimeOfDay ? startTime.TimeOfDay <= timeOfDay || timeOfDay <= endTime.TimeOfDay : startTime.TimeOfDay <= timeOfDay && timeOfDay <= endTime.TimeOfDay))
                            {
                                // As with the day check, a failed time window clears both flags so
                                // the final reset can remove this promo's discount from the order.
                                promoValid = false;
                                listedVariantMissing = false;
                                hasOffBrandItem = false;
                            }
                        }
                        // rewardCount is the number of times the buy condition is met;
                        // qualifyingAmount is the amount of the qualifying items.
                        int rewardCount = 0;
                        // Set as soon as product groups are configured, which keeps every later
                        // kind of buy condition from being evaluated for this promo.
                        bool groupConditionSet = false;
                        Decimal qualifyingAmount = 0M;
                        // discountPromo is non-null here because this whole block sits inside the
                        // PromoDeserialize check.
                        if (promoValid)
                        {
                            bool conditionMet = false;
                            // Buy conditions are tried in priority order: product groups, combos,
                            // brands, products, then all products. groupConditionSet and
                            // itemConditionSet ensure that once a kind is configured, later kinds are
                            // ignored.
                            if (discountPromo.BuyProductGroups != null && discountPromo.BuyProductGroups.Count > 0)
                            {
                                groupConditionSet = true;
                                // With BuyQty set, quantities across all listed targets are
                                // pooled: 5 items with BuyQty 2 and multipliable gives
                                // rewardCount = 2.
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal matchedQty = 0M;
                                    foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            // Only plain product lines count. ProductComboId 0
                                            // excludes combo lines and also the free lines created
                                            // below, which carry a negative ProductComboId.
                                            // ProductId must also be above 1.
                                            if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                            {
                                                matchedQty += activeOrderItem.Qty;
                                                qualifyingAmount += activeOrderItem.Amount;
                                            }
                                        }
                                    }
                                    if (matchedQty < discountPromo.BuyQty)
                                    {
                                        conditionMet = false;
                                    }
                                    else
                                    {
                                        conditionMet = true;
                                        // Multipliable promos reward each full multiple of BuyQty,
                                        // truncated: 7 matched with BuyQty 3 gives 2. A
                                        // non-multipliable promo gets exactly 1 once the threshold
                                        // is reached.
                                        rewardCount = discountPromo.Multipliable ? (int)(matchedQty / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    // With BuyQty 0, each listed target has its own Qty.
                                    // IsBuyCombination makes every target required, checked first
                                    // by a pass that counts quantity only. Otherwise that pass is
                                    // skipped and one satisfied target is enough.
                                    bool allTargetsReached = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                    matchedQty += activeOrderItem.Qty;
                                            }
                                            // Without this pre-check qualifyingAmount would include
                                            // amounts from groups that were never checked.
                                            if (matchedQty < productGroup.Qty && discountPromo.IsBuyCombination)
                                            {
                                                allTargetsReached = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (allTargetsReached)
                                    {
                                        // This counting pass repeats the per-target count and also
                                        // adds each target's line amounts to qualifyingAmount
                                        // until the loop stops.
                                        foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                {
                                                    matchedQty += activeOrderItem.Qty;
                                                    qualifyingAmount += activeOrderItem.Amount;
                                                }
                                            }
                                            if (matchedQty >= productGroup.Qty)
                                            {
                                                conditionMet = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal requiredQty = productGroup.Qty;
                                                    // A target Qty of 0 is read as 1 so the division
                                                    // cannot fail. Such a target is satisfied even with
                                                    // no matching lines, since 0 is not below 0.
                                                    if (requiredQty == 0M)
                                                        requiredQty = 1M;
                                                    int timesMet = (int)(matchedQty / requiredQty);
                                                    // rewardCount 0 means not yet set. For a combination
                                                    // the smallest multiple across targets wins, and
                                                    // otherwise the largest. This comparison only
                                                    // matters for DQ, which keeps looping. Example for a
                                                    // DQ combination: group A needs 2 and has 5 (2
                                                    // times), group B needs 1 and has 1 (1 time), giving
                                                    // rewardCount = 1.
                                                    if (rewardCount == 0 || !discountPromo.IsBuyCombination && timesMet > rewardCount || discountPromo.IsBuyCombination && timesMet < rewardCount)
                                                        rewardCount = timesMet;
                                                }
                                                else
                                                    rewardCount = 1;
                                                // Except for DQ, counting stops at the first
                                                // satisfied group, so qualifyingAmount holds only amounts
                                                // up to that group.
                                                if (!promo.Code.Equals("DQ"))
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no group targets configured, the group stage passes and the
                                // later stages decide.
                                conditionMet = true;
                            }
                            // A failed group condition also blocks the later stages, because each
                            // of them requires promoValid.
                            promoValid = conditionMet;
                        }
                        // Shared by the combo, brand and product stages: the first of them with
                        // targets configured is the only one evaluated.
                        bool itemConditionSet = false;
                        if (promoValid && !groupConditionSet)
                        {
                            bool conditionMet = false;
                            if (discountPromo.BuyProductCombos != null && discountPromo.BuyProductCombos.Count > 0)
                            {
                                itemConditionSet = true;
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal matchedQty = 0M;
                                    foreach (DiscountPromoBuyProductCombo promoBuyProductCombo in discountPromo.BuyProductCombos)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            // Only genuine combo lines qualify. ProductComboId
                                            // above 1 excludes plain products (0) and the promos'
                                            // own free lines (negative).
                                            if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == promoBuyProductCombo.ProductComboId)
                                            {
                                                matchedQty += activeOrderItem.Qty;
                                                qualifyingAmount += activeOrderItem.Amount;
                                            }
                                        }
                                    }
                                    if (matchedQty < discountPromo.BuyQty)
                                    {
                                        conditionMet = false;
                                    }
                                    else
                                    {
                                        conditionMet = true;
                                        // Uses the same pooling as for groups: 4 matched combos
                                        // with BuyQty 2, multipliable, gives rewardCount = 2.
                                        rewardCount = discountPromo.Multipliable ? (int)(matchedQty / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    // Applies the same all-or-any rule as for groups, using each
                                    // listed combo's own Qty.
                                    bool allTargetsReached = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyProductCombo promoBuyProductCombo in discountPromo.BuyProductCombos)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == promoBuyProductCombo.ProductComboId)
                                                    matchedQty += activeOrderItem.Qty;
                                            }
                                            if (matchedQty < promoBuyProductCombo.Qty && discountPromo.IsBuyCombination)
                                            {
                                                allTargetsReached = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (allTargetsReached)
                                    {
                                        foreach (DiscountPromoBuyProductCombo promoBuyProductCombo in discountPromo.BuyProductCombos)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == promoBuyProductCombo.ProductComboId)
                                                {
                                                    matchedQty += activeOrderItem.Qty;
                                                    qualifyingAmount += activeOrderItem.Amount;
                                                }
                                            }
                                            if (matchedQty >= promoBuyProductCombo.Qty)
                                            {
                                                conditionMet = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal requiredQty = promoBuyProductCombo.Qty;
                                                    if (requiredQty == 0M)
                                                        requiredQty = 1M;
                                                    int timesMet = (int)(matchedQty / requiredQty);
                                                    // rewardCount is still 0 on entry to this stage,
                                                    // since only the group stage could have set it and
                                                    // that stage excludes this one. The first satisfied
                                                    // combo therefore sets rewardCount to its own
                                                    // multiple and the loop stops. Example: a combo
                                                    // needing 2 with 6 on the order, multipliable, gives
                                                    // 3.
                                                    if (rewardCount != 0 && (discountPromo.IsBuyCombination || timesMet <= rewardCount) && (!discountPromo.IsBuyCombination || timesMet >= rewardCount))
                                                        break;
                                                    rewardCount = timesMet;
                                                    break;
                                                }
                                                // A non-multipliable promo is rewarded once, and the
                                                // loop stops at the first satisfied combo.
                                                rewardCount = 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                conditionMet = true;
                            promoValid = conditionMet;
                        }
                        if (promoValid && !groupConditionSet && !itemConditionSet)
                        {
                            bool conditionMet = false;
                            // The brand stage is reached only when neither groups nor combos are
                            // configured.
                            if (discountPromo.BuyBrands != null && discountPromo.BuyBrands.Count > 0)
                            {
                                itemConditionSet = true;
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal matchedQty = 0M;
                                    foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L)
                                            {
                                                // Each active line with ProductId above 1 is looked
                                                // up and its Extra parsed to read BrandId. Products
                                                // without Extra never match, and lines whose product
                                                // lookup returns null are skipped.
                                                Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                {
                                                    ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                    if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                    {
                                                        matchedQty += activeOrderItem.Qty;
                                                        qualifyingAmount += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (matchedQty < discountPromo.BuyQty)
                                    {
                                        conditionMet = false;
                                    }
                                    else
                                    {
                                        conditionMet = true;
                                        // Example: 5 units of listed brands with BuyQty 2 gives
                                        // rewardCount 2 when multipliable, else 1.
                                        rewardCount = discountPromo.Multipliable ? (int)(matchedQty / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool allTargetsReached = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                // This quantity-only pass looks up the product of
                                                // every active line, without the ProductId filter
                                                // that the pooled count above applies.
                                                Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                {
                                                    ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                    if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                        matchedQty += activeOrderItem.Qty;
                                                }
                                            }
                                            if (matchedQty < buyBrand.Qty && discountPromo.IsBuyCombination)
                                            {
                                                allTargetsReached = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (allTargetsReached)
                                    {
                                        foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                {
                                                    ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                    if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                    {
                                                        matchedQty += activeOrderItem.Qty;
                                                        qualifyingAmount += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                            if (matchedQty >= buyBrand.Qty)
                                            {
                                                conditionMet = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal requiredQty = buyBrand.Qty;
                                                    if (requiredQty == 0M)
                                                        requiredQty = 1M;
                                                    int timesMet = (int)(matchedQty / requiredQty);
                                                    // As in the combo stage, rewardCount is 0 here, so
                                                    // the first satisfied brand decides rewardCount and
                                                    // ends the loop.
                                                    if (rewardCount != 0 && (discountPromo.IsBuyCombination || timesMet <= rewardCount) && (!discountPromo.IsBuyCombination || timesMet >= rewardCount))
                                                        break;
                                                    rewardCount = timesMet;
                                                    break;
                                                }
                                                rewardCount = 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                conditionMet = true;
                            promoValid = conditionMet;
                        }
                        if (promoValid && !groupConditionSet && !itemConditionSet)
                        {
                            bool conditionMet = false;
                            // The product stage is the last specific kind, reached only when no
                            // groups, combos or brands are configured.
                            if (discountPromo.BuyProducts != null && discountPromo.BuyProducts.Count > 0)
                            {
                                itemConditionSet = true;
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal matchedQty = 0M;
                                    foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                            {
                                                // A target with VariantId above 0 counts only lines
                                                // of that variant; VariantId 0 accepts every variant
                                                // of the product. Example: target product 10 with
                                                // variant 4 ignores a line of product 10 with
                                                // variant 5.
                                                if (buyProduct.VariantId > 0L)
                                                {
                                                    if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                    {
                                                        matchedQty += activeOrderItem.Qty;
                                                        qualifyingAmount += activeOrderItem.Amount;
                                                    }
                                                }
                                                else
                                                {
                                                    matchedQty += activeOrderItem.Qty;
                                                    qualifyingAmount += activeOrderItem.Amount;
                                                }
                                            }
                                        }
                                    }
                                    if (matchedQty < discountPromo.BuyQty)
                                    {
                                        conditionMet = false;
                                    }
                                    else
                                    {
                                        conditionMet = true;
                                        // Example: 3 matched units with BuyQty 3 and not
                                        // multipliable gives rewardCount 1. Six units with
                                        // multipliable set would give 2.
                                        rewardCount = discountPromo.Multipliable ? (int)(matchedQty / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool allTargetsReached = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                {
                                                    if (buyProduct.VariantId > 0L)
                                                    {
                                                        if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                            matchedQty += activeOrderItem.Qty;
                                                    }
                                                    else
                                                        matchedQty += activeOrderItem.Qty;
                                                }
                                            }
                                            if (matchedQty < buyProduct.Qty && discountPromo.IsBuyCombination)
                                            {
                                                allTargetsReached = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (allTargetsReached)
                                    {
                                        foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                {
                                                    if (buyProduct.VariantId > 0L)
                                                    {
                                                        if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                        {
                                                            matchedQty += activeOrderItem.Qty;
                                                            qualifyingAmount += activeOrderItem.Amount;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        matchedQty += activeOrderItem.Qty;
                                                        qualifyingAmount += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                            if (matchedQty >= buyProduct.Qty)
                                            {
                                                conditionMet = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal requiredQty = buyProduct.Qty;
                                                    if (requiredQty == 0M)
                                                        requiredQty = 1M;
                                                    int timesMet = (int)(matchedQty / requiredQty);
                                                    // The first satisfied product target fixes
                                                    // rewardCount, as in the combo and brand stages.
                                                    if (rewardCount != 0 && (discountPromo.IsBuyCombination || timesMet <= rewardCount) && (!discountPromo.IsBuyCombination || timesMet >= rewardCount))
                                                        break;
                                                    rewardCount = timesMet;
                                                    break;
                                                }
                                                rewardCount = 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                conditionMet = true;
                            promoValid = conditionMet;
                        }
                        // Reached only when no specific buy targets exist. Any code other than DQ,
                        // BX, FI and DA fails here. DQ and BX also fail unless ValidForAllProducts
                        // is set.
                        if (promoValid && !groupConditionSet && !itemConditionSet)
                        {
                            bool conditionMet = false;
                            // Counts every product and combo line; in the FI/DA block
                            // qualifyingAmount accumulates in both passes, so it may be doubled there
                            // before DA/FI overwrite it.
                            if (promo.ValidForAllProducts)
                            {
                                // Every product line (ProductId above 1) and every combo line
                                // counts toward one pooled quantity.
                                if (promo.Code.Equals("DQ") || promo.Code.Equals("BX"))
                                {
                                    if (discountPromo.BuyQty > 0M)
                                    {
                                        Decimal matchedQty = 0M;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                            {
                                                matchedQty += activeOrderItem.Qty;
                                                qualifyingAmount += activeOrderItem.Amount;
                                            }
                                        }
                                        if (matchedQty < discountPromo.BuyQty)
                                        {
                                            conditionMet = false;
                                        }
                                        else
                                        {
                                            conditionMet = true;
                                            rewardCount = discountPromo.Multipliable ? (int)(matchedQty / discountPromo.BuyQty) : 1;
                                        }
                                    }
                                    else
                                    {
                                        bool allTargetsReached = true;
                                        if (discountPromo.IsBuyCombination)
                                        {
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                                {
                                                    matchedQty += activeOrderItem.Qty;
                                                    qualifyingAmount += activeOrderItem.Amount;
                                                }
                                            }
                                            if (matchedQty < discountPromo.BuyQty && discountPromo.IsBuyCombination)
                                                allTargetsReached = false;
                                        }
                                        if (allTargetsReached)
                                        {
                                            // Cleared before the counting pass so the amount
                                            // summed by the combination pre-check is not added
                                            // twice for DQ and BX.
                                            qualifyingAmount = 0M;
                                            Decimal matchedQty = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                                {
                                                    matchedQty += activeOrderItem.Qty;
                                                    qualifyingAmount += activeOrderItem.Amount;
                                                }
                                            }
                                            // Here BuyQty is 0 or less, so with BuyQty 0 the test
                                            // passes for any non-negative total. requiredQty then
                                            // becomes 1, and a multipliable promo gets rewardCount
                                            // equal to the total quantity: 4 units give 4.
                                            if (matchedQty >= discountPromo.BuyQty)
                                            {
                                                conditionMet = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal requiredQty = discountPromo.BuyQty;
                                                    if (requiredQty == 0M)
                                                        requiredQty = 1M;
                                                    int timesMet = (int)(matchedQty / requiredQty);
                                                    if (rewardCount == 0 || (!discountPromo.IsBuyCombination && timesMet > rewardCount || discountPromo.IsBuyCombination && timesMet < rewardCount))
                                                        rewardCount = timesMet;
                                                }
                                                else
                                                    rewardCount = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            // Runs for FI and DA whether or not ValidForAllProducts is set, using
                            // the same pooled counting as the block above.
                            if (promo.Code.Equals("FI") || promo.Code.Equals("DA"))
                            {
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal matchedQty = 0M;
                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                    {
                                        if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                        {
                                            matchedQty += activeOrderItem.Qty;
                                            qualifyingAmount += activeOrderItem.Amount;
                                        }
                                    }
                                    if (matchedQty < discountPromo.BuyQty)
                                    {
                                        conditionMet = false;
                                    }
                                    else
                                    {
                                        conditionMet = true;
                                        // For FI and DA this rewardCount is provisional: the DA/FI
                                        // block below recomputes it from MinOrderAmount whenever
                                        // the order reaches that minimum.
                                        rewardCount = discountPromo.Multipliable ? (int)(matchedQty / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool allTargetsReached = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        Decimal matchedQty = 0M;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                            {
                                                matchedQty += activeOrderItem.Qty;
                                                qualifyingAmount += activeOrderItem.Amount;
                                            }
                                        }
                                        if (matchedQty < discountPromo.BuyQty && discountPromo.IsBuyCombination)
                                            allTargetsReached = false;
                                    }
                                    if (allTargetsReached)
                                    {
                                        Decimal matchedQty = 0M;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                            {
                                                matchedQty += activeOrderItem.Qty;
                                                qualifyingAmount += activeOrderItem.Amount;
                                            }
                                        }
                                        if (matchedQty >= discountPromo.BuyQty)
                                        {
                                            conditionMet = true;
                                            if (discountPromo.Multipliable)
                                            {
                                                Decimal requiredQty = discountPromo.BuyQty;
                                                if (requiredQty == 0M)
                                                    requiredQty = 1M;
                                                int timesMet = (int)(matchedQty / requiredQty);
                                                if (rewardCount == 0 || (!discountPromo.IsBuyCombination && timesMet > rewardCount || discountPromo.IsBuyCombination && timesMet < rewardCount))
                                                    rewardCount = timesMet;
                                            }
                                            else
                                                rewardCount = 1;
                                        }
                                    }
                                }
                            }
                            // For FI and DA, a failing quantity check here still lets the DA/FI
                            // amount block below run, but that block can only keep or clear
                            // promoValid, never set it.
                            promoValid = conditionMet;
                        }
                        // This block runs even when promoValid is already false, so the
                        // zero-amount return below can occur for a promo that has already failed.
                        if (promo.Code.Equals("DA") || promo.Code.Equals("FI"))
                        {
                            // For DA and FI the qualifying amount is replaced by the whole active
                            // order excluding deposits, overriding anything the buy-condition
                            // blocks added to qualifyingAmount.
                            qualifyingAmount = salesOrder.ActiveOrderItemsExcludeDeposit.Sum(x => x.Amount);
                            // When the non-deposit active items sum to 0 the method returns at
                            // once. Later promos are not evaluated, and the final reset check is
                            // skipped for this pass.
                            if (qualifyingAmount == 0M)
                                return salesOrder;
                            // Multiples of MinOrderAmount define how often a multipliable promo
                            // applies: 250,000 with a minimum of 100,000 gives rewardCount = 2
                            // (integer truncation). A zero minimum is handled first to avoid dividing
                            // by zero.
                            if (qualifyingAmount < promo.MinOrderAmount)
                                promoValid = false;
                            else if (promo.MinOrderAmount == 0M)
                                rewardCount = 1;
                            else if (discountPromo.Multipliable)
                                rewardCount = (int)(qualifyingAmount / promo.MinOrderAmount);
                            else
                                rewardCount = 1;
                        }
                        // Builds BX free lines; rewardCount comes from whichever buy stage was
                        // configured above.
                        if (promoValid && promo.Code.Equals("BX"))
                        {
                            // For each listed free product, earlier free lines of this promo for
                            // the same product and variant are soft-deleted, then a new line is
                            // built.
                            foreach (DiscountPromoFreeProduct freeProduct in discountPromo.FreeProducts)
                            {
                                bool freeItemExists = false;
                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                {
                                    // Free lines are tagged with the negated promo id in
                                    // ProductComboId, so promo 15 gives -15; this is how they are
                                    // found again here. A VariantId of 0 matches any variant. The
                                    // soft delete is persisted through conn before it is known
                                    // whether this promo will win.
                                    if (activeOrderItem.ProductComboId == -1L * promo.Id && freeProduct.ProductId == activeOrderItem.ProductId && (freeProduct.VariantId == 0L || freeProduct.VariantId == activeOrderItem.ProductVariantId))
                                    {
                                        activeOrderItem.Deleted = true;
                                        activeOrderItem.UpdatedAt = DateTime.Now;
                                        activeOrderItem.SoftDelete(conn);
                                    }
                                }
                                // freeItemExists is never set inside the loop above, so a fresh free
                                // item is always created for each free product after the old ones
                                // are removed.
                                if (!freeItemExists)
                                {
                                    // An unknown free product id adds no line for that entry and
                                    // leaves candidatePromo and candidateValue as they were.
                                    Product productById = this.GetProductById(freeProduct.ProductId);
                                    if (productById != null)
                                    {
                                        ProductVariant productVariant = null;
                                        // The variant is the requested one when it can be loaded,
                                        // otherwise the first active variant. A product without
                                        // variants gets none.
                                        if (productById.HasVariant)
                                        {
                                            if (freeProduct.VariantId > 0L)
                                                productVariant = this.GetProductVariantById(freeProduct.VariantId);
                                            if (productVariant == null)
                                            {
                                                List<ProductVariant> productVariantList = this.GetActiveProductVariants(productById.Id);
                                                if (productVariantList != null && productVariantList.Count > 0)
                                                    productVariant = productVariantList[0];
                                            }
                                        }
                                        // Built through InstantiateOrderItemByProduct, then
                                        // re-tagged with this order's id and the negated promo id.
                                        SalesOrderItem salesOrderItem = this.InstantiateOrderItemByProduct(store, deviceId, productById, productVariant);
                                        salesOrderItem.SalesOrderId = salesOrder.Id;
                                        salesOrderItem.ProductComboId = -1L * promo.Id;
                                        // OriginalPrice keeps the list price for display, while
                                        // Price 0 makes Amount 0. The line therefore adds quantity
                                        // and weight to the order but no charge.
                                        salesOrderItem.OriginalPrice = salesOrderItem.Price;
                                        salesOrderItem.Price = 0M;
                                        // Free quantity scales with how often the buy condition
                                        // was met: rewardCount = 2 and freeProduct.Qty = 1 gives 2
                                        // free items at price 0.
                                        salesOrderItem.Qty = (Decimal)rewardCount * freeProduct.Qty;
                                        salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                                        salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                                        // The note is the promo title followed by " @" and the
                                        // product's sell price as formatted by NumberFormat,
                                        // recording what the free item would normally cost.
                                        salesOrderItem.Note = promo.Title + string.Format(" @{0}", NumberFormat.ToString(productById.SellPrice));
                                        // The shared extra records which promo produced the line.
                                        // It is serialized into this line's Extra at once, so
                                        // later overwrites by other promos do not alter this line.
                                        salesOrderItemExtra.DiscountVoucherCode = promo.Code;
                                        salesOrderItemExtra.DiscountVoucherData = promo;
                                        salesOrderItemExtra.DiscountVoucherName = promo.Title;
                                        salesOrderItemExtra.DiscountVoucherId = promo.Id;
                                        salesOrderItem.Extra = JsonConvert.SerializeObject(salesOrderItemExtra);
                                        // The line is only collected here. It is saved and
                                        // attached to the order only if this promo wins the
                                        // comparison below.
                                        freeItems.Add(salesOrderItem);
                                        candidatePromo = promo;
                                        // The promo's value for comparison is the shelf value of
                                        // the free goods. Only the last free product's value is
                                        // kept, since candidateValue is overwritten for each.
                                        candidateValue = salesOrderItem.Qty * productById.SellPrice;
                                    }
                                }
                            }
                        }
                        // FI builds free lines the same way as BX, but its rewardCount comes from
                        // the MinOrderAmount multiples in the DA/FI block. Example: 250,000
                        // against a minimum of 100,000, multipliable, gives twice each free
                        // product's Qty.
                        if (promoValid && promo.Code.Equals("FI"))
                        {
                            foreach (DiscountPromoFreeProduct freeProduct in discountPromo.FreeProducts)
                            {
                                bool freeItemExists = false;
                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                {
                                    // Uses the same lookup by negated promo id as the BX branch,
                                    // and likewise soft-deletes through conn before the winner is
                                    // known.
                                    if (activeOrderItem.ProductComboId == -1L * promo.Id && freeProduct.ProductId == activeOrderItem.ProductId && (freeProduct.VariantId == 0L || freeProduct.VariantId == activeOrderItem.ProductVariantId))
                                    {
                                        activeOrderItem.Deleted = true;
                                        activeOrderItem.UpdatedAt = DateTime.Now;
                                        activeOrderItem.SoftDelete(conn);
                                    }
                                }
                                if (!freeItemExists)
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
                                                List<ProductVariant> productVariantList = this.GetActiveProductVariants(productById.Id);
                                                if (productVariantList != null && productVariantList.Count > 0)
                                                    productVariant = productVariantList[0];
                                            }
                                        }
                                        // Same construction as the BX branch: zero price, quantity
                                        // scaled by rewardCount, and a note carrying the sell
                                        // price.
                                        SalesOrderItem salesOrderItem = this.InstantiateOrderItemByProduct(store, deviceId, productById, productVariant);
                                        salesOrderItem.SalesOrderId = salesOrder.Id;
                                        salesOrderItem.ProductComboId = -1L * promo.Id;
                                        salesOrderItem.OriginalPrice = salesOrderItem.Price;
                                        salesOrderItem.Price = 0M;
                                        salesOrderItem.Qty = (Decimal)rewardCount * freeProduct.Qty;
                                        salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                                        salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                                        salesOrderItem.Note = promo.Title + string.Format(" @{0}", NumberFormat.ToString(productById.SellPrice));
                                        salesOrderItemExtra.DiscountVoucherCode = promo.Code;
                                        salesOrderItemExtra.DiscountVoucherData = promo;
                                        salesOrderItemExtra.DiscountVoucherName = promo.Title;
                                        salesOrderItemExtra.DiscountVoucherId = promo.Id;
                                        salesOrderItem.Extra = JsonConvert.SerializeObject(salesOrderItemExtra);
                                        freeItems.Add(salesOrderItem);
                                        candidatePromo = promo;
                                        // Example: a free Qty of 2 of an item selling at 15,000
                                        // gives candidateValue 30,000. Only the last free
                                        // product's value remains when several are listed.
                                        candidateValue = salesOrderItem.Qty * productById.SellPrice;
                                    }
                                }
                            }
                        }
                        // Apply step: discount promos compute their amount here, then any valid
                        // promo is compared with the current winner.
                        if (promoValid)
                        {
                            // DA and DQ become an order-level discount. BX and FI reach the
                            // comparison with the free lines already built above.
                            if (promo.Code.Equals("DA") || promo.Code.Equals("DQ"))
                            {
                                Decimal discountAmount = 0M;
                                if (promo.DiscountRate > 0M)
                                {
                                    // DiscountRate is used as a multiplier on the qualifying
                                    // amount, so it is a fraction: a rate of 0.1 on
                                    // qualifyingAmount = 200,000 gives 20,000.
                                    discountAmount = promo.DiscountRate * qualifyingAmount;
                                }
                                else
                                {
                                    // A rewardCount left at 0 by the buy stages is treated as one
                                    // application of the fixed amount.
                                    if (rewardCount == 0)
                                        rewardCount = 1;
                                    // With no rate, the fixed amount is multiplied by the number
                                    // of times the buy condition was met. Example: rewardCount = 3
                                    // and DiscountAmount = 5,000 gives 15,000, before the caps below.
                                    discountAmount = (Decimal)rewardCount * promo.DiscountAmount;
                                }
                                // The promo cap applies first, then the discount is never allowed
                                // above qualifyingAmount, so the order is never discounted below zero
                                // on that basis.
                                if (discountPromo.MaxDiscountAmount > 0M && discountAmount > discountPromo.MaxDiscountAmount)
                                    discountAmount = discountPromo.MaxDiscountAmount;
                                // Example: a rate of 0.2 on 500,000 gives 100,000; a
                                // MaxDiscountAmount of 50,000 lowers it to 50,000; a
                                // qualifyingAmount of 40,000 would then lower it to 40,000. A
                                // MaxDiscountAmount of 0 means no cap.
                                if (discountAmount > qualifyingAmount)
                                    discountAmount = qualifyingAmount;
                                // A null freeItems list is the signal below that this is an
                                // order-level discount rather than free items, so it must be set
                                // to null here.
                                freeItems = null;
                                // For a discount promo candidateValue is the money taken off. It
                                // is compared on the same scale as the shelf value of the free
                                // goods from BX and FI promos.
                                candidatePromo = promo;
                                candidateValue = discountAmount;
                            }
                            if (promoValid)
                            {
                                // The first valid promo is always applied; each later one must
                                // satisfy the replacement rule below.
                                bool noPromoApplied = appliedPromo == null;
                                // Replacement rule: a later promo only displaces the current one
                                // when it belongs to the same store, is a different promo, and its
                                // value candidateValue is strictly greater than appliedValue. A tie
                                // keeps the earlier promo, so list order from
                                // GetActiveDiscountVoucherPromos decides ties.
                                bool beatsAppliedPromo = appliedPromo != null && appliedPromo.StoreId == promo.StoreId && (appliedPromo.Id != promo.Id && appliedValue < candidateValue);
                                if (beatsAppliedPromo || noPromoApplied)
                                {
                                    // The previous winner's effects go through the same reset pair
                                    // used before the loop, before the new winner is written.
                                    salesOrder.ResetDiscount();
                                    salesOrder.ResetDiscountItems(conn, discountVoucherPromos);
                                    // Free lines are saved through conn and appended to
                                    // OrderItems. Otherwise the order gets a fixed DiscountAmount
                                    // with DiscountRate 0, even for a rate-based promo, since the
                                    // rate has already been turned into candidateValue.
                                    if (freeItems != null)
                                    {
                                        foreach (SalesOrderItem salesOrderItem in freeItems)
                                        {
                                            salesOrderItem.Save(conn);
                                            salesOrder.OrderItems.Add(salesOrderItem);
                                        }
                                    }
                                    else
                                    {
                                        salesOrder.DiscountRate = 0M;
                                        salesOrder.DiscountAmount = candidateValue;
                                        salesOrder.DiscountVoucherId = promo.Id;
                                        salesOrder.DiscountVoucherCode = promo.Code;
                                        salesOrder.DiscountName = promo.Title;
                                        salesOrder.Update(conn);
                                    }
                                    // Records the winner so each following promo is measured
                                    // against its value.
                                    appliedPromo = candidatePromo;
                                    appliedValue = candidateValue;
                                }
                            }
                        }
                    }
                    // Clears the order-level discount when this promo failed but is the one
                    // recorded on the order, unless the variant or brand flags are still set. The
                    // day and time checks clear those flags, so a promo outside its window is
                    // removed. Only the order's discount fields are reset here, not free lines.
                    if (!promoValid && !listedVariantMissing && (!hasOffBrandItem && salesOrder.DiscountVoucherId == promo.Id))
                    {
                        salesOrder.DiscountRate = 0M;
                        salesOrder.DiscountAmount = 0M;
                        salesOrder.DiscountVoucherId = 0L;
                        salesOrder.DiscountVoucherCode = "";
                        salesOrder.DiscountName = "";
                        salesOrder.Update(conn);
                        // Ends the loop, so promos after this one are not evaluated in this pass.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the loop is logged and absorbed. Changes already written
                // through conn stay in place, and the partially updated order is returned below.
                MyTextLog.WriteError(ex);
            }
            // The returned object is the caller's own salesOrder, so callers that keep their
            // reference already see every change made above.
            return salesOrder;
        }
    }
}
