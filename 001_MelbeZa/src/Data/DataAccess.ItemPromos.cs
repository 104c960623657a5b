/*
 * Recomputes the automatic per-line promotion discounts of a sales order and saves every changed
 * line through the given SQLite connection. A reset pass first removes automatic discounts. Then
 * each active item promotion is tried in list order. A promotion is filtered by a code literal,
 * the customer, the weekday and a clock-time window. It is then applied to the lines matched by
 * the first non-empty target list in its JSON rules: product groups, then combos, then brands,
 * then single products. Each discounted line gets a new Amount and has its extra JSON stamped with
 * the promotion's id, code and title, so a later promotion can replace an earlier one's result on
 * the same line.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using MelbeZa.Model.db;
using MelbeZa.Model;
using System.Net.NetworkInformation;
using System.Printing;
using System.Linq;
using System.Dynamic;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Recalculates the automatic line-item promotion on every active item of the order and
        /// writes each changed line back through conn. The same salesOrder instance is returned
        /// with its items changed in place. Any exception thrown during the run is caught and
        /// logged, so lines updated before the failure keep their new values and later lines are
        /// left untouched.
        /// </summary>
        private SalesOrder RecalculateItemPromoPrice(SQLiteConnection conn, Store store, SalesOrder salesOrder)
        {
            // The list is fetched before the try block, so a failure in this lookup reaches the
            // caller instead of being logged here. The same list has two uses. The reset pass uses
            // its ids to decide which stored discounts count as automatic and may be cleared. The
            // main loop then evaluates its entries one after another, in the order this call
            // returns them.
            List<DiscountVoucher> discountVoucherPromos = GetActiveDiscountVoucherPromosForItems(store.Id);

            try
            {
                // First pass: clear the discount on lines whose stored extra names no voucher (id
                // 0) or one of these promotions, and was not set manually. Lines with no extra
                // JSON at all are skipped and keep whatever discount they already hold.
                foreach (SalesOrderItem item in salesOrder.ActiveOrderItems)
                {
                    if (item.Extra != null && item.Extra.Length > 0)
                    {
                        // Malformed JSON in a line's Extra throws here and goes to the outer
                        // catch. That ends the whole recalculation before any promotion is
                        // evaluated, while lines already reset earlier in this loop stay saved.
                        SalesOrderItemExtra itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra);
                        // Lines carrying a chosen voucher or a manual flag are left as they are. The
                        // promotion passes below may still overwrite them, except in the product
                        // pass, which skips lines marked IsVoucherManual.
                        if ((itemExtra.DiscountVoucherId == 0 || discountVoucherPromos.Any(x => x.Id == itemExtra.DiscountVoucherId)) && itemExtra.DiscountVoucherManually == false)
                        {
                            itemExtra.DiscountVoucherId = 0;
                            itemExtra.DiscountVoucherCode = "";
                            itemExtra.DiscountVoucherName = "";
                            itemExtra.DiscountVoucherManually = false;

                            // Rate and amount drop to zero, and Amount returns to the undiscounted
                            // total that every promotion branch below also starts from. Example:
                            // Qty 2, Price 15000, AddonPrice 3000 gives Amount 2 × 18000 = 36000.
                            item.DiscountRate = 0;
                            item.DiscountAmount = 0;
                            item.Amount = item.Qty * (item.Price + item.AddonPrice);

                            // Each reset is written at once, one Update per line, rather than in a
                            // batch after the loop. Because of this, a later exception still
                            // leaves the earlier resets in storage.
                            SalesOrderItemExtensions.Update(item, conn);
                        }
                    }
                }


                // The id is fetched once per order and reused for every promotion. Any positive
                // value, together with CustomerId 0, rejects every promotion in the checks below.
                var ojekOnlineId = this.GetOjekOnlineId(salesOrder);

                // All promotions work on the same in-memory line objects. Each match overwrites
                // DiscountRate, DiscountAmount, Amount and the voucher fields in Extra, so on a
                // shared line the last matching promotion in list order wins. The only exception
                // is the pooled product rule, which keeps a larger existing discount.
                foreach (DiscountVoucher promo in discountVoucherPromos)
                {
                    // valid is the running verdict for the current promotion. The hard checks can
                    // only turn it false. The customer stages then recompute it, and every later
                    // stage can only confirm it or turn it false.
                    bool valid = true;

                    // Only a promotion whose Code equals this exact literal can go on; the string
                    // comparison is ordinal and case-sensitive. Every other code is marked
                    // rejected here and skips all later stages, whatever its other settings.
                    if(promo.Code != "DQ")
                    {
                        valid = false;
                    }

                    // Orders with CustomerId 0 are rejected when the promotion is not open to all
                    // customers, unless its ValidCustomerTypeIds is exactly the string "0".
                    // Example: ValidForAllCustomers false, CustomerId 0 and ValidCustomerTypeIds
                    // "3,5" give a rejection. The same with "0" lets the promotion go on to the
                    // type check.
                    if (!promo.ValidForAllCustomers && salesOrder.CustomerId == 0 && promo.ValidCustomerTypeIds != "0")
                    {
                        valid = false;
                    }

                    // This check ignores the promotion's own settings. No automatic line promotion
                    // applies while GetOjekOnlineId returns a positive id for the order and
                    // CustomerId is 0.
                    if (ojekOnlineId > 0 && salesOrder.CustomerId == 0)
                    {
                        valid = false;
                    }

                    // rejected keeps the outcome of the three hard checks. The customer-id
                    // fallback further down can then tell a hard rejection apart from a plain type
                    // mismatch, since both leave valid false.
                    bool rejected = !valid;

                    if (valid)
                    {
                        // Passing the hard checks is not enough. valid is reset here and must be
                        // earned again, either by a customer-type match or by the customer-id
                        // fallback below.
                        valid = false;

                        // A null or empty type list skips matching and leaves valid false, so the
                        // fallback decides on its own.
                        if (promo.ValidCustomerTypeIds != null && promo.ValidCustomerTypeIds.Length > 0)
                        {
                            // Each comma-separated entry is trimmed and parsed with
                            // Convert.ToInt64. A non-numeric entry, including the empty piece left
                            // by a trailing comma, throws FormatException. The outer catch then
                            // logs it, and this promotion and all later ones are abandoned.
                            foreach (string id in promo.ValidCustomerTypeIds.Split(','))
                            {
                                // Example: with ValidCustomerTypeIds "1, 4" and CustomerTypeId 4,
                                // the trimmed second entry matches and the loop breaks with valid
                                // true. With ValidCustomerTypeIds "0", an order whose
                                // CustomerTypeId is 0 matches here, which completes the exemption
                                // granted in the CustomerId 0 check.
                                if (salesOrder.CustomerTypeId == Convert.ToInt64(id.Trim()))
                                {
                                    valid = true;
                                    break;
                                }
                            }
                        }
                    }

                    // This block runs only when a customer-type match failed. A promotion
                    // rejected by an earlier check stays rejected.
                    if (!valid && !rejected)
                    {
                        // valid is already false on entry here. The assignment only restates the
                        // starting point for the customer-id fallback.
                        valid = false;

                        // A non-empty customer-id list decides on its own: the order's CustomerId
                        // must appear in it, and ValidForAllCustomers is not consulted in this
                        // branch. Entries are parsed like the type list, with the same throw on a
                        // non-numeric piece.
                        if (promo.ValidCustomerIds != null && promo.ValidCustomerIds.Length > 0)
                        {
                            foreach (string id in promo.ValidCustomerIds.Split(','))
                            {
                                // Example: ValidCustomerIds "12,40" with CustomerId 40 sets valid
                                // true. CustomerId 0 never matches unless the list itself holds a
                                // 0 entry.
                                if (salesOrder.CustomerId == Convert.ToInt64(id.Trim()))
                                {
                                    valid = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With no customer-id list, the promotion passes when it is open to
                            // all customers or when both lists are empty. Example:
                            // ValidForAllCustomers false, ValidCustomerTypeIds "2" and
                            // CustomerTypeId 3 give false, because the type list is non-empty and
                            // did not match. With no type list either, the result is true.
                            valid = promo.ValidForAllCustomers ||
                                    ((promo.ValidCustomerIds == null || promo.ValidCustomerIds.Length == 0) &&
                                    (promo.ValidCustomerTypeIds == null || promo.ValidCustomerTypeIds.Length == 0));
                        }
                    }
                    
                    // The rules sit in two JSON layers: Extra holds a DiscountVoucherExtra, whose
                    // Promo string is itself JSON for a DiscountPromo. A promotion applies to no
                    // line when it has no Extra, no Promo string, a null parse result or
                    // ApplyLineItem false. This holds even when the customer checks passed, and
                    // the reset pass has already cleared its old discounts.
                    if(valid && promo.Extra != null && promo.Extra.Length > 0)
                    {
                        // Malformed JSON at either layer throws into the outer catch. That stops
                        // this promotion and every promotion after it in the list.
                        DiscountVoucherExtra voucherInfo = JsonConvert.DeserializeObject<DiscountVoucherExtra>(promo.Extra);
                        if(voucherInfo.Promo != null && voucherInfo.Promo.Length > 0)
                        {
                            DiscountPromo promoData = JsonConvert.DeserializeObject<DiscountPromo>(voucherInfo.Promo);
                            if(promoData != null && promoData.ApplyLineItem)
                            {
                                // A missing or empty ValidDays allows every day. A non-empty list
                                // resets valid and requires the order's weekday to appear in it.
                                // The weekday check runs before the time window.
                                if(promoData.ValidDays != null && promoData.ValidDays.Length > 0)
                                {
                                    valid = false;
                                    string[] days = promoData.ValidDays.Split(',');

                                    // The cast maps Sunday to 0 through Saturday to 6, so
                                    // ValidDays entries must use those digits. Example: an order
                                    // placed on a Wednesday gives "3", which matches "1,3,5".
                                    int k = (int)salesOrder.OrderTime.DayOfWeek;
                                    string weekday = k.ToString();
                                    // Entries are compared exactly and are not trimmed, so "1, 3"
                                    // yields " 3", which does not match "3". The weekday comes
                                    // from OrderTime, while the window below reads the current
                                    // clock.
                                    if (days.Where(x => x.Equals(weekday)).Count() > 0)
                                    {
                                        valid = true;
                                    }
                                }

                                // The window is checked only when the day test passed or was
                                // skipped. A day mismatch leaves valid false, and with it the
                                // target passes below do nothing.
                                if(valid)
                                {
                                    // StartTime and EndTime must each split into at least three
                                    // parts: hours, minutes and seconds. A null value, or a
                                    // shorter string such as "10:00", throws. The catch then ends
                                    // the run for this and all remaining promotions.
                                    string[] st = promoData.StartTime.Split(':');
                                    string[] se = promoData.EndTime.Split(':');                                    
                                    // Both bounds are anchored to the order's calendar date.
                                    // Afterwards only their TimeOfDay parts, and whether their
                                    // dates differ, are used, so the date serves only to mark an
                                    // overnight window.
                                    DateTime startTime = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, Convert.ToInt16(st[0]), Convert.ToInt16(st[1]), Convert.ToInt16(st[2]));
                                    DateTime endTime = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, Convert.ToInt16(se[0]), Convert.ToInt16(se[1]), Convert.ToInt16(se[2]));

                                    // An end earlier than the start marks a window that crosses
                                    // midnight. Moving the start back one day makes startTime.Date
                                    // earlier than endTime.Date, which selects the either-side
                                    // test. Example: 22:00:00 to 02:00:00 becomes the previous day
                                    // at 22:00 to the order day at 02:00.
                                    if (endTime < startTime)
                                    {
                                        startTime = startTime.AddDays(-1);
                                    }

                                    // The window is compared against the current local clock time,
                                    // not the order time. Only the TimeOfDay parts are compared;
                                    // a shifted window passes when either side of midnight matches.
                                    TimeSpan ts = DateTime.Now.TimeOfDay;
                                    // Example: for 22:00:00–02:00:00, a clock time of 23:30 or
                                    // 01:15 passes and 12:00 fails. For 10:00:00–14:00:00 both
                                    // bounds must hold and both are inclusive, so 09:59 fails and
                                    // exactly 14:00:00 passes. Equal start and end times accept
                                    // only that exact instant.
                                    if (startTime.Date < endTime.Date ? !(startTime.TimeOfDay <= ts || ts <= endTime.TimeOfDay) : !(startTime.TimeOfDay <= ts && ts <= endTime.TimeOfDay))
                                    {
                                        // A failed window leaves valid false, so the target passes
                                        // below skip the promotion entirely and leave lines as the
                                        // reset pass and earlier promotions left them.
                                        valid = false;
                                    }
                                }

                                // minQtyCheck holds how many times the buy condition is met within
                                // one target pass. The pooled BuyQty rules use it as a cap on the
                                // total number of fixed-amount multiples handed out across lines.
                                int minQtyCheck = 0;
                                // isCheckProductGroup is set as soon as the group list is
                                // non-empty. It then shuts out the combo, brand and product passes
                                // for this promotion, even when the group condition fails.
                                bool isCheckProductGroup = false;
                                if (valid)
                                {
                                    // gotIt records whether the group condition was met, and it
                                    // becomes valid after this pass. With an empty group list it
                                    // is set true so the combo pass can run next.
                                    bool gotIt = false;

                                    // The four target lists form a strict precedence. Only the
                                    // first non-empty one, in the order BuyProductGroups,
                                    // BuyProductCombos, BuyBrands, BuyProducts, is evaluated, and
                                    // later lists are ignored for this promotion. If all four are
                                    // empty, valid stays true but no line is touched.
                                    if (promoData.BuyProductGroups != null && promoData.BuyProductGroups.Count > 0)
                                    {
                                        // check produk group
                                        isCheckProductGroup = true;

                                        // A positive BuyQty selects the pooled rule: quantities of
                                        // all listed groups are summed and compared with one
                                        // threshold. Zero or less selects the per-group rule in
                                        // the else branch, where each group has its own Qty.
                                        if(promoData.BuyQty > 0)
                                        {
                                            decimal alreadyHaveQty = 0;
                                            foreach (var group in promoData.BuyProductGroups)
                                            {
                                                foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                {
                                                    // Only stand-alone lines count: a line with a
                                                    // non-zero ProductComboId, or a ProductId of 1 or
                                                    // lower, is excluded from both the count and the
                                                    // discount. A group listed twice counts its lines
                                                    // twice.
                                                    if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                        order.ProductGroupId == group.ProductGroupId)
                                                    {
                                                        alreadyHaveQty += order.Qty;
                                                    }
                                                }
                                            }

                                            // Example: BuyQty 2 with matching lines of Qty 3 and 2
                                            // pools to 5, which meets the threshold. A pool of 1
                                            // fails, and then no line of the groups is discounted.
                                            if(alreadyHaveQty < promoData.BuyQty)
                                            {
                                                gotIt = false;
                                            }
                                            else
                                            {
                                                gotIt = true;
                                                if (promoData.Multipliable)
                                                {
                                                    // Integer truncation gives whole multiples: 5 / 2
                                                    // yields minQtyCheck 2. Without Multipliable, the
                                                    // promotion is granted once (minQtyCheck 1) however
                                                    // much more is bought.
                                                    minQtyCheck = (int)(alreadyHaveQty / promoData.BuyQty);
                                                }
                                                else
                                                {
                                                    minQtyCheck = 1;
                                                }
                                            }

                                            if (gotIt)
                                            {
                                                // maxQtyDiscount sums the multiples already handed
                                                // out, so their total never exceeds minQtyCheck. It
                                                // is declared outside the group loop, so the limit
                                                // is shared by all listed groups in this pass.
                                                decimal maxQtyDiscount = 0;

                                                foreach (var group in promoData.BuyProductGroups)
                                                {
                                                    foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                            order.ProductGroupId == group.ProductGroupId)
                                                        {
                                                            // update pricenya sesuai rate atau ga
                                                            order.DiscountRate = promo.DiscountRate;
                                                            // A positive DiscountRate selects the percentage
                                                            // rule, which ignores minQtyCheck and discounts
                                                            // every matching line. A rate of zero or less
                                                            // selects the fixed-amount rule, which grants
                                                            // promo.DiscountAmount per multiple of BuyQty.
                                                            if (promo.DiscountRate > 0)
                                                            {
                                                                // The rate is a fraction applied to Qty × Price
                                                                // only. AddonPrice is not discounted, although it is
                                                                // part of Amount. Example: rate 0.1, Qty 2 and Price
                                                                // 25000 give 5000; with MaxDiscountAmount 3000 the
                                                                // line gets 3000. The cap applies per line, so two
                                                                // lines can each receive the full cap.
                                                                decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                {
                                                                    setDiscAmount = promoData.MaxDiscountAmount;
                                                                }

                                                                order.DiscountAmount = setDiscAmount;
                                                            }
                                                            else
                                                            {
                                                                decimal setDiscAmount = 0;

                                                                decimal multipliable = promoData.BuyQty;
                                                                if (multipliable == 0)
                                                                {
                                                                    multipliable = 1;
                                                                }

                                                                // Each line takes its own, possibly fractional,
                                                                // share Qty / BuyQty, clipped so the running total
                                                                // stays at or below minQtyCheck. Example with BuyQty
                                                                // 2, minQtyCheck 2 and lines of Qty 3 then 2: the
                                                                // first line takes 1.5, the second would take 1 but
                                                                // is clipped to 0.5. The discounts are 1.5 and 0.5
                                                                // times promo.DiscountAmount.
                                                                decimal multiXProd = order.Qty / multipliable;
                                                                if ((decimal)minQtyCheck - (maxQtyDiscount + multiXProd) < 0)
                                                                {
                                                                    multiXProd = (decimal)minQtyCheck - maxQtyDiscount;
                                                                }
                                                                // Once the running total reaches minQtyCheck, every
                                                                // later line's share clips to exactly 0, never
                                                                // below, so the order in which ActiveOrderItems are
                                                                // listed decides which lines get the discount.
                                                                maxQtyDiscount += multiXProd;

                                                                // A share of 0 leaves setDiscAmount at 0, so the
                                                                // line is not saved below. Its in-memory
                                                                // DiscountRate and DiscountAmount still keep the
                                                                // values just assigned.
                                                                if (multiXProd > 0)
                                                                {
                                                                    setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                }

                                                                // The cap is applied after multiplying, so a large
                                                                // multiple is still limited to MaxDiscountAmount for
                                                                // this line. A MaxDiscountAmount of zero or less
                                                                // means no cap.
                                                                if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                {
                                                                    setDiscAmount = promoData.MaxDiscountAmount;
                                                                }

                                                                order.DiscountAmount = setDiscAmount;
                                                            }

                                                            // Only lines that end with a positive discount are
                                                            // recomputed, stamped and saved. Example: Qty 2,
                                                            // Price 15000, AddonPrice 3000 and a discount of
                                                            // 5000 give Amount 36000 − 5000 = 31000. Unlike the
                                                            // pooled product rule, no floor at zero is applied
                                                            // here.
                                                            if (order.DiscountAmount > 0)
                                                            {
                                                                order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                // The line's existing Extra is read back rather than
                                                                // rebuilt, so the other SalesOrderItemExtra fields
                                                                // it holds, such as DiscountVoucherManually, keep
                                                                // their values. Only the three voucher fields are
                                                                // replaced. A line without Extra gets a fresh
                                                                // object.
                                                                SalesOrderItemExtra itemExtra = null;
                                                                if (order.Extra != null && order.Extra.Length > 0)
                                                                {
                                                                    itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                }
                                                                else
                                                                {
                                                                    itemExtra = new SalesOrderItemExtra();
                                                                }

                                                                // Stamping the promotion's Id lets a later run's
                                                                // reset pass recognize this discount as automatic
                                                                // and clear it, provided the promotion is still in
                                                                // the active list and the manual flag is not set.
                                                                itemExtra.DiscountVoucherId = promo.Id;
                                                                itemExtra.DiscountVoucherCode = promo.Code;
                                                                itemExtra.DiscountVoucherName = promo.Title;
                                                                
                                                                order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                // Each line is saved as soon as it is discounted. A
                                                                // later promotion matching the same line issues
                                                                // another Update, which replaces this one's result.
                                                                SalesOrderItemExtensions.Update(order, conn);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            // Per-group rule. With IsBuyCombination, every listed
                                            // group must reach its own Qty; otherwise checkQty
                                            // stays false, nothing in this pass is discounted and
                                            // gotIt stays false. Without IsBuyCombination this
                                            // gate is skipped and each group qualifies on its own.
                                            bool checkQty = true;
                                            if (promoData.IsBuyCombination)
                                            {
                                                foreach (var group in promoData.BuyProductGroups)
                                                {
                                                    decimal alreadyHaveQty = 0;

                                                    foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                            order.ProductGroupId == group.ProductGroupId)
                                                        {
                                                            alreadyHaveQty += order.Qty;
                                                        }
                                                    }

                                                    // The first group short of its Qty ends the scan.
                                                    // Example: group A needs 2 and group B needs 1; with
                                                    // 2 units of A and none of B, checkQty becomes false
                                                    // and neither group is discounted.
                                                    if (alreadyHaveQty < group.Qty)
                                                    {
                                                        if (promoData.IsBuyCombination)
                                                        {
                                                            checkQty = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }

                                            if (checkQty)
                                            {
                                                foreach (var group in promoData.BuyProductGroups)
                                                {
                                                    decimal alreadyHaveQty = 0;

                                                    foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                            order.ProductGroupId == group.ProductGroupId)
                                                        {
                                                            alreadyHaveQty += order.Qty;
                                                        }
                                                    }

                                                    // Each group is judged separately in this loop, and
                                                    // gotIt is overwritten per group. After the loop
                                                    // gotIt holds the verdict for the last group listed,
                                                    // and that verdict becomes valid. A group that falls
                                                    // short gets no discount, while the other groups
                                                    // still may.
                                                    if (alreadyHaveQty < group.Qty)
                                                    {
                                                        gotIt = false;
                                                    }
                                                    else
                                                    {
                                                        gotIt = true;
                                                        // Since minQtyCheck is reset to 0 just before, the
                                                        // first condition of the test below always holds,
                                                        // and minQtyCheck takes this group's divider. The
                                                        // fixed-amount rule in this pass reads each line's
                                                        // own Qty instead of minQtyCheck.
                                                        minQtyCheck = 0;
                                                        if (promoData.Multipliable)
                                                        {
                                                            decimal multipliable = group.Qty;
                                                            if (multipliable == 0)
                                                            {
                                                                multipliable = 1;
                                                            }

                                                            // Example: group Qty 3 with 7 pooled units gives
                                                            // divider 2. A group Qty of 0 divides by 1, so the
                                                            // divider equals the pooled quantity.
                                                            int divider = (int)(alreadyHaveQty / multipliable);

                                                            if (minQtyCheck == 0 ||
                                                                (!promoData.IsBuyCombination && divider > minQtyCheck) ||
                                                                (promoData.IsBuyCombination && divider < minQtyCheck))
                                                            {
                                                                minQtyCheck = divider;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            minQtyCheck = 1;
                                                        }
                                                    }

                                                    // Lines are discounted inside the group loop, right
                                                    // after their group qualified, so groups are settled
                                                    // one at a time. A group listed twice processes its
                                                    // lines twice, and the second result replaces the
                                                    // first.
                                                    if (gotIt)
                                                    {
                                                        foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                        {
                                                            if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                                order.ProductGroupId == group.ProductGroupId)
                                                            {
                                                                // update pricenya sesuai rate atau ga
                                                                order.DiscountRate = promo.DiscountRate;
                                                                if (promo.DiscountRate > 0)
                                                                {
                                                                    // Same percentage rule as the pooled path: every
                                                                    // matching line of the qualified group gets the rate
                                                                    // on Qty × Price, capped per line, with no limit
                                                                    // from the group's Qty.
                                                                    decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                    {
                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                    }

                                                                    order.DiscountAmount = setDiscAmount;
                                                                }
                                                                else
                                                                {
                                                                    decimal setDiscAmount = 0;

                                                                    decimal multipliable = group.Qty;
                                                                    if (multipliable == 0)
                                                                    {
                                                                        multipliable = 1;
                                                                    }

                                                                    // Unlike the pooled path, the multiple here is whole
                                                                    // and per line: (int)(Qty / group.Qty). Example:
                                                                    // group Qty 2 and a line of Qty 5 give 2, or 1
                                                                    // without Multipliable. A line of Qty 1 gives 0 and
                                                                    // no discount, even when another line lifted the
                                                                    // group total to the threshold.
                                                                    int multiXProd = (int)(order.Qty / multipliable);
                                                                    if (multiXProd >= 1)
                                                                    {
                                                                        if (!promoData.Multipliable)
                                                                        {
                                                                            multiXProd = 1;
                                                                        }

                                                                        setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                    }

                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                    {
                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                    }

                                                                    order.DiscountAmount = setDiscAmount;
                                                                }

                                                                // As in the pooled path, a line whose computed
                                                                // discount is 0 is neither stamped nor saved. Its
                                                                // earlier stored state stays as the reset pass or an
                                                                // earlier promotion left it.
                                                                if (order.DiscountAmount > 0)
                                                                {
                                                                    order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                    SalesOrderItemExtra itemExtra = null;
                                                                    if (order.Extra != null && order.Extra.Length > 0)
                                                                    {
                                                                        itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                    }
                                                                    else
                                                                    {
                                                                        itemExtra = new SalesOrderItemExtra();
                                                                    }

                                                                    itemExtra.DiscountVoucherId = promo.Id;
                                                                    itemExtra.DiscountVoucherCode = promo.Code;
                                                                    itemExtra.DiscountVoucherName = promo.Title;
                                                                    
                                                                    order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                    SalesOrderItemExtensions.Update(order, conn);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An empty group list counts as satisfied, so the combo
                                        // pass can take over.
                                        gotIt = true;
                                    }

                                    // valid now reflects only the group pass. When
                                    // isCheckProductGroup is true, this value is final for the
                                    // promotion.
                                    valid = gotIt;

                                    bool checkProductComboAmount = false;
                                    if (valid && !isCheckProductGroup)
                                    {
                                        bool gotItProductCombo = false;

                                        // The combo pass mirrors the group pass with two
                                        // differences. Lines are matched on ProductComboId, and
                                        // only ids above 1 count. ProductId is not checked, so
                                        // every line carrying a listed combo id adds its Qty.
                                        if (promoData.BuyProductCombos != null && promoData.BuyProductCombos.Count > 0)
                                        {
                                            // check produk combo
                                            checkProductComboAmount = true;

                                            // Pooled combo rule: the Qty of all listed combos is
                                            // summed against BuyQty. Zero or less switches to
                                            // per-combo thresholds in the else branch.
                                            if (promoData.BuyQty > 0)
                                            {
                                                decimal alreadyHaveQty = 0;
                                                foreach (var combo in promoData.BuyProductCombos)
                                                {
                                                    foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                    {
                                                        if (order.ProductComboId > 1 &&
                                                            order.ProductComboId == combo.ProductComboId)
                                                        {
                                                            alreadyHaveQty += order.Qty;
                                                        }
                                                    }
                                                }

                                                if (alreadyHaveQty < promoData.BuyQty)
                                                {
                                                    gotItProductCombo = false;
                                                }
                                                else
                                                {
                                                    gotItProductCombo = true;
                                                    if (promoData.Multipliable)
                                                    {
                                                        // Example: BuyQty 3 and combo lines of Qty 2 and 5
                                                        // pool to 7, giving minQtyCheck 2 with Multipliable,
                                                        // or 1 without it.
                                                        minQtyCheck = (int)(alreadyHaveQty / promoData.BuyQty);
                                                    }
                                                    else
                                                    {
                                                        minQtyCheck = 1;
                                                    }
                                                }

                                                if (gotItProductCombo)
                                                {
                                                    decimal maxQtyDiscount = 0;

                                                    foreach (var combo in promoData.BuyProductCombos)
                                                    {
                                                        foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                        {
                                                            if (order.ProductComboId > 1 &&
                                                                order.ProductComboId == combo.ProductComboId)
                                                            {                                                                
                                                                // update pricenya sesuai rate atau ga
                                                                order.DiscountRate = promo.DiscountRate;
                                                                if (promo.DiscountRate > 0)
                                                                {
                                                                    // Example: rate 0.15 on a combo line of Qty 1 and
                                                                    // Price 40000 gives 6000 before the per-line cap.
                                                                    // The rate uses the combo line's own Price; its
                                                                    // AddonPrice stays undiscounted.
                                                                    decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                    {
                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                    }

                                                                    order.DiscountAmount = setDiscAmount;
                                                                }
                                                                else
                                                                {
                                                                    decimal setDiscAmount = 0;

                                                                    decimal multipliable = promoData.BuyQty;
                                                                    if (multipliable == 0)
                                                                    {
                                                                        multipliable = 1;
                                                                    }

                                                                    // Continuing the example with BuyQty 3 and
                                                                    // minQtyCheck 2: the Qty 2 line takes 2/3 ≈ 0.667 of
                                                                    // a multiple. The Qty 5 line would take 1.667 but is
                                                                    // clipped to about 1.333, so the two lines share
                                                                    // exactly two fixed amounts.
                                                                    decimal multiXProd = order.Qty / multipliable;
                                                                    if ((decimal)minQtyCheck - (maxQtyDiscount + multiXProd) < 0)
                                                                    {
                                                                        multiXProd = (decimal)minQtyCheck - maxQtyDiscount;
                                                                    }
                                                                    maxQtyDiscount += multiXProd;

                                                                    if (multiXProd > 0)
                                                                    {
                                                                        setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                    }

                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                    {
                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                    }

                                                                    order.DiscountAmount = setDiscAmount;
                                                                }

                                                                // As in the group pass, a combo line with a zero
                                                                // result is left unsaved, and a positive one is
                                                                // stamped with this promotion and saved.
                                                                if (order.DiscountAmount > 0)
                                                                {
                                                                    order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                    SalesOrderItemExtra itemExtra = null;
                                                                    if (order.Extra != null && order.Extra.Length > 0)
                                                                    {
                                                                        itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                    }
                                                                    else
                                                                    {
                                                                        itemExtra = new SalesOrderItemExtra();
                                                                    }

                                                                    itemExtra.DiscountVoucherId = promo.Id;
                                                                    itemExtra.DiscountVoucherCode = promo.Code;
                                                                    itemExtra.DiscountVoucherName = promo.Title;
                                                                    
                                                                    order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                    SalesOrderItemExtensions.Update(order, conn);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // Per-combo rule with each combo's own Qty. With
                                                // IsBuyCombination, every listed combo must reach
                                                // its Qty before any of them is discounted.
                                                bool checkQty = true;

                                                if (promoData.IsBuyCombination)
                                                {
                                                    foreach (var combo in promoData.BuyProductCombos)
                                                    {
                                                        decimal alreadyHaveQty = 0;

                                                        foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                        {
                                                            if (order.ProductComboId > 1 &&
                                                                order.ProductComboId == combo.ProductComboId)
                                                            {
                                                                alreadyHaveQty += order.Qty;
                                                            }
                                                        }

                                                        if (alreadyHaveQty < combo.Qty)
                                                        {
                                                            if (promoData.IsBuyCombination)
                                                            {
                                                                checkQty = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }

                                                if (checkQty)
                                                {
                                                    foreach (var combo in promoData.BuyProductCombos)
                                                    {
                                                        decimal alreadyHaveQty = 0;

                                                        foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                        {
                                                            if (order.ProductComboId > 1 &&
                                                                order.ProductComboId == combo.ProductComboId)
                                                            {
                                                                alreadyHaveQty += order.Qty;
                                                            }
                                                        }

                                                        // gotItProductCombo is rewritten for each combo, so
                                                        // valid after the loop follows the last combo
                                                        // listed, even if an earlier one qualified and was
                                                        // discounted.
                                                        if (alreadyHaveQty < combo.Qty)
                                                        {
                                                            gotItProductCombo = false;
                                                        }
                                                        else
                                                        {
                                                            gotItProductCombo = true;
                                                            minQtyCheck = 0;
                                                            if (promoData.Multipliable)
                                                            {
                                                                decimal multipliable = combo.Qty;
                                                                if (multipliable == 0)
                                                                {
                                                                    multipliable = 1;
                                                                }

                                                                // Example: combo Qty 2 with 5 units gives divider 2.
                                                                // As in the group pass, the reset just above means
                                                                // the divider is always taken.
                                                                int divider = (int)(alreadyHaveQty / multipliable);

                                                                if (minQtyCheck == 0 ||
                                                                    (!promoData.IsBuyCombination && divider > minQtyCheck) ||
                                                                    (promoData.IsBuyCombination && divider < minQtyCheck))
                                                                {
                                                                    minQtyCheck = divider;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                minQtyCheck = 1;
                                                            }
                                                        }

                                                        if (gotItProductCombo)
                                                        {
                                                            foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                            {
                                                                if (order.ProductComboId > 1 &&
                                                                    order.ProductComboId == combo.ProductComboId)
                                                                {
                                                                    // update pricenya sesuai rate atau ga
                                                                    order.DiscountRate = promo.DiscountRate;
                                                                    if (promo.DiscountRate > 0)
                                                                    {
                                                                        decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                        if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                        {
                                                                            setDiscAmount = promoData.MaxDiscountAmount;
                                                                        }

                                                                        order.DiscountAmount = setDiscAmount;
                                                                    }
                                                                    else
                                                                    {
                                                                        decimal setDiscAmount = 0;

                                                                        decimal multipliable = combo.Qty;
                                                                        if (multipliable == 0)
                                                                        {
                                                                            multipliable = 1;
                                                                        }

                                                                        // Example: combo Qty 2 and a line of Qty 3 give a
                                                                        // whole multiple of 1. The leftover unit earns
                                                                        // nothing, and it is not pooled with other lines.
                                                                        int multiXProd = (int)(order.Qty / multipliable);
                                                                        if (multiXProd >= 1)
                                                                        {
                                                                            if (!promoData.Multipliable)
                                                                            {
                                                                                multiXProd = 1;
                                                                            }

                                                                            setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                        }

                                                                        if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                        {
                                                                            setDiscAmount = promoData.MaxDiscountAmount;
                                                                        }

                                                                        order.DiscountAmount = setDiscAmount;
                                                                    }

                                                                    if (order.DiscountAmount > 0)
                                                                    {
                                                                        order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                        SalesOrderItemExtra itemExtra = null;
                                                                        if (order.Extra != null && order.Extra.Length > 0)
                                                                        {
                                                                            itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                        }
                                                                        else
                                                                        {
                                                                            itemExtra = new SalesOrderItemExtra();
                                                                        }

                                                                        itemExtra.DiscountVoucherId = promo.Id;
                                                                        itemExtra.DiscountVoucherCode = promo.Code;
                                                                        itemExtra.DiscountVoucherName = promo.Title;
                                                                        
                                                                        order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                        SalesOrderItemExtensions.Update(order, conn);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }


                                            }
                                        } else
                                        {
                                            // An empty combo list counts as satisfied, so the
                                            // brand pass can run.
                                            gotItProductCombo = true;
                                        }

                                        valid = gotItProductCombo;

                                        bool checkBrand = false;
                                        // The brand pass runs only when both the group and combo
                                        // lists were empty. A line's brand comes from its
                                        // product's Extra JSON, so every check calls
                                        // GetProductById and parses a ProductExtra. Products
                                        // without Extra never match any brand.
                                        if (valid && !isCheckProductGroup && !checkProductComboAmount)
                                        {
                                            bool gotItBrand = false;

                                            // check product Brand
                                            if (promoData.BuyBrands != null && promoData.BuyBrands.Count > 0)
                                            {
                                                checkBrand = true;
                                                // Pooled brand rule against BuyQty. Each listed
                                                // brand rescans every line, so the number of product
                                                // lookups grows with brands × lines.
                                                if (promoData.BuyQty > 0)
                                                {
                                                    decimal alreadyHaveQty = 0;
                                                    foreach (var brand in promoData.BuyBrands)
                                                    {
                                                        foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                        {
                                                            // The pooled count keeps lines with ProductId above
                                                            // 1 but, unlike the group pass, does not exclude
                                                            // combo lines.
                                                            if (order.ProductId > 1)
                                                            {
                                                                Product product = GetProductById(order.ProductId);
                                                                if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                                {
                                                                    // Malformed JSON in a product's Extra throws and
                                                                    // ends the run through the outer catch.
                                                                    Model.db.ProductExtra productExtra = JsonConvert.DeserializeObject<Model.db.ProductExtra>(product.Extra);
                                                                    if (productExtra != null && productExtra.BrandId == brand.BrandId)
                                                                    {
                                                                        alreadyHaveQty += order.Qty;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (alreadyHaveQty < promoData.BuyQty)
                                                    {
                                                        gotItBrand = false;
                                                    }
                                                    else
                                                    {
                                                        gotItBrand = true;
                                                        if (promoData.Multipliable)
                                                        {
                                                            // Example: BuyQty 4 with 9 units of the listed
                                                            // brands gives minQtyCheck 2, or 1 without
                                                            // Multipliable.
                                                            minQtyCheck = (int)(alreadyHaveQty / promoData.BuyQty);
                                                        }
                                                        else
                                                        {
                                                            minQtyCheck = 1;
                                                        }
                                                    }

                                                    if (gotItBrand)
                                                    {
                                                        decimal maxQtyDiscount = 0;

                                                        foreach (var brand in promoData.BuyBrands)
                                                        {
                                                            foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                            {
                                                                if (order.ProductId > 1)
                                                                {
                                                                    Product product = GetProductById(order.ProductId);
                                                                    if (product != null && product.Extra != null && product.Extra.Length > 0 )
                                                                    {
                                                                        if(product != null && product.Extra != null && product.Extra.Length > 0)
                                                                        {
                                                                            Model.db.ProductExtra productExtra = JsonConvert.DeserializeObject<Model.db.ProductExtra>(product.Extra);
                                                                            if (productExtra != null && productExtra.BrandId == brand.BrandId)
                                                                            {
                                                                                // update pricenya sesuai rate atau ga
                                                                                order.DiscountRate = promo.DiscountRate;
                                                                                if (promo.DiscountRate > 0)
                                                                                {
                                                                                    decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                    {
                                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                                    }

                                                                                    order.DiscountAmount = setDiscAmount;
                                                                                }
                                                                                else
                                                                                {
                                                                                    decimal setDiscAmount = 0;

                                                                                    decimal multipliable = promoData.BuyQty;
                                                                                    if (multipliable == 0)
                                                                                    {
                                                                                        multipliable = 1;
                                                                                    }

                                                                                    // Same fractional sharing as the group pass. With
                                                                                    // BuyQty 4, minQtyCheck 2 and brand lines of Qty 6
                                                                                    // then 3, the shares are 1.5, then 0.75 clipped to
                                                                                    // 0.5.
                                                                                    decimal multiXProd = order.Qty / multipliable;
                                                                                    if ((decimal)minQtyCheck - (maxQtyDiscount + multiXProd) < 0)
                                                                                    {
                                                                                        multiXProd = (decimal)minQtyCheck - maxQtyDiscount;
                                                                                    }
                                                                                    maxQtyDiscount += multiXProd;

                                                                                    if (multiXProd > 0)
                                                                                    {
                                                                                        setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                                    }

                                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                    {
                                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                                    }

                                                                                    order.DiscountAmount = setDiscAmount;
                                                                                }

                                                                                if (order.DiscountAmount > 0)
                                                                                {
                                                                                    order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                                    SalesOrderItemExtra itemExtra = null;
                                                                                    if (order.Extra != null && order.Extra.Length > 0)
                                                                                    {
                                                                                        itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        itemExtra = new SalesOrderItemExtra();
                                                                                    }

                                                                                    itemExtra.DiscountVoucherId = promo.Id;
                                                                                    itemExtra.DiscountVoucherCode = promo.Code;
                                                                                    itemExtra.DiscountVoucherName = promo.Title;
                                                                                    
                                                                                    order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                                    SalesOrderItemExtensions.Update(order, conn);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                }
                                                else
                                                {
                                                    // Per-brand rule. With IsBuyCombination, each listed
                                                    // brand must reach its own Qty before any of them is
                                                    // discounted.
                                                    bool checkQty = true;
                                                    if (promoData.IsBuyCombination)
                                                    {
                                                        foreach (var brand in promoData.BuyBrands)
                                                        {
                                                            decimal alreadyHaveQty = 0;

                                                            foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                            {
                                                                // These per-brand counting loops look up every line,
                                                                // with no ProductId or combo filter. Combo lines
                                                                // whose product carries the brand therefore add to
                                                                // the count, while the discount loop below only
                                                                // touches lines with ProductId above 1.
                                                                Product product = GetProductById(order.ProductId);
                                                                if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                                {
                                                                    Model.db.ProductExtra productExtra = JsonConvert.DeserializeObject<Model.db.ProductExtra>(product.Extra);
                                                                    if (productExtra != null && productExtra.BrandId == brand.BrandId)
                                                                    {
                                                                        alreadyHaveQty += order.Qty;
                                                                    }
                                                                }
                                                            }

                                                            if (alreadyHaveQty < brand.Qty)
                                                            {
                                                                if (promoData.IsBuyCombination)
                                                                {
                                                                    checkQty = false;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (checkQty)
                                                    {
                                                        foreach (var brand in promoData.BuyBrands)
                                                        {
                                                            decimal alreadyHaveQty = 0;

                                                            foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                            {
                                                                Product product = GetProductById(order.ProductId);
                                                                if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                                {
                                                                    Model.db.ProductExtra productExtra = JsonConvert.DeserializeObject<Model.db.ProductExtra>(product.Extra);
                                                                    if (productExtra != null && productExtra.BrandId == brand.BrandId)
                                                                    {
                                                                        alreadyHaveQty += order.Qty;
                                                                    }
                                                                }
                                                            }

                                                            // gotItBrand is rewritten per brand, so valid after
                                                            // the loop follows the last brand listed.
                                                            if (alreadyHaveQty < brand.Qty)
                                                            {
                                                                gotItBrand = false;
                                                            }
                                                            else
                                                            {
                                                                gotItBrand = true;
                                                                minQtyCheck = 0;
                                                                if (promoData.Multipliable)
                                                                {
                                                                    decimal multipliable = brand.Qty;
                                                                    if (multipliable == 0)
                                                                    {
                                                                        multipliable = 1;
                                                                    }

                                                                    // Example: brand Qty 3 with 10 units gives divider
                                                                    // 3.
                                                                    int divider = (int)(alreadyHaveQty / multipliable);

                                                                    if (minQtyCheck == 0 ||
                                                                        (!promoData.IsBuyCombination && divider > minQtyCheck) ||
                                                                        (promoData.IsBuyCombination && divider < minQtyCheck))
                                                                    {
                                                                        minQtyCheck = divider;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    minQtyCheck = 1;
                                                                }
                                                            }

                                                            if (gotItBrand)
                                                            {
                                                                foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                                {
                                                                    if (order.ProductId > 1)
                                                                    {
                                                                        Product product = GetProductById(order.ProductId);
                                                                        if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                                        {
                                                                            if(product != null && product.Extra != null && product.Extra.Length > 0)
                                                                            {
                                                                                Model.db.ProductExtra productExtra = JsonConvert.DeserializeObject<Model.db.ProductExtra>(product.Extra);
                                                                                if (productExtra != null && productExtra.BrandId == brand.BrandId)
                                                                                {
                                                                                    // update pricenya sesuai rate atau ga
                                                                                    order.DiscountRate = promo.DiscountRate;
                                                                                    if (promo.DiscountRate > 0)
                                                                                    {
                                                                                        decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                                        if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                        {
                                                                                            setDiscAmount = promoData.MaxDiscountAmount;
                                                                                        }
                                                                                        
                                                                                        order.DiscountAmount = setDiscAmount;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        decimal setDiscAmount = 0;

                                                                                        decimal multipliable = brand.Qty;
                                                                                        if (multipliable == 0)
                                                                                        {
                                                                                            multipliable = 1;
                                                                                        }

                                                                                        // Example: brand Qty 3 and a line of Qty 7 give
                                                                                        // multiple 2, or 1 without Multipliable. The
                                                                                        // discount is 2 × promo.DiscountAmount before the
                                                                                        // per-line cap.
                                                                                        int multiXProd = (int)(order.Qty / multipliable);
                                                                                        if (multiXProd >= 1)
                                                                                        {
                                                                                            if (!promoData.Multipliable)
                                                                                            {
                                                                                                multiXProd = 1;
                                                                                            }

                                                                                            setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                                        }

                                                                                        if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                        {
                                                                                            setDiscAmount = promoData.MaxDiscountAmount;
                                                                                        }

                                                                                        order.DiscountAmount = setDiscAmount;
                                                                                    }

                                                                                    if (order.DiscountAmount > 0)
                                                                                    {
                                                                                        order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                                        SalesOrderItemExtra itemExtra = null;
                                                                                        if (order.Extra != null && order.Extra.Length > 0)
                                                                                        {
                                                                                            itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            itemExtra = new SalesOrderItemExtra();
                                                                                        }

                                                                                        itemExtra.DiscountVoucherId = promo.Id;
                                                                                        itemExtra.DiscountVoucherCode = promo.Code;
                                                                                        itemExtra.DiscountVoucherName = promo.Title;
                                                                                        
                                                                                        order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                                        SalesOrderItemExtensions.Update(order, conn);
                                                                                    }
                                                                                }
                                                                            } 
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // An empty brand list counts as satisfied, so the
                                                // product pass can run.
                                                gotItBrand = true;
                                            }

                                            valid = gotItBrand;

                                            // The product pass runs only when groups, combos and
                                            // brands were all empty.
                                            if (valid && !isCheckProductGroup && !checkProductComboAmount && !checkBrand)
                                            {
                                                bool gotItProduct = false;

                                                // check product
                                                if (promoData.BuyProducts != null && promoData.BuyProducts.Count > 0)
                                                {
                                                    // Pooled product rule. An entry with VariantId above
                                                    // 0 counts only lines of that exact variant, while
                                                    // VariantId 0 or below counts every variant of the
                                                    // product. Combo lines and ProductId of 1 or lower
                                                    // are excluded.
                                                    if (promoData.BuyQty > 0)
                                                    {
                                                        decimal alreadyHaveQty = 0;
                                                        foreach (var product in promoData.BuyProducts)
                                                        {
                                                            foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                            {
                                                                if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                                    order.ProductId == product.ProductId)
                                                                {
                                                                    if (product.VariantId > 0)
                                                                    {
                                                                        if (order.ProductVariantId == product.VariantId)
                                                                        {
                                                                            alreadyHaveQty += order.Qty;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        alreadyHaveQty += order.Qty;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (alreadyHaveQty < promoData.BuyQty)
                                                        {
                                                            gotItProduct = false;
                                                        }
                                                        else
                                                        {
                                                            gotItProduct = true;
                                                            if (promoData.Multipliable)
                                                            {
                                                                // Example: BuyQty 2 with entries for product 7 (any
                                                                // variant) and product 9 variant 3. A line of
                                                                // product 7 with Qty 1 and a line of product 9
                                                                // variant 3 with Qty 3 pool to 4, giving minQtyCheck
                                                                // 2.
                                                                minQtyCheck = (int)(alreadyHaveQty / promoData.BuyQty);
                                                            }
                                                            else
                                                            {
                                                                minQtyCheck = 1;
                                                            }
                                                        }

                                                        if (gotItProduct)
                                                        {
                                                            decimal maxQtyDiscount = 0;

                                                            foreach (var product in promoData.BuyProducts)
                                                            {
                                                                foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                                {
                                                                    if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                                        order.ProductId == product.ProductId)
                                                                    {
                                                                        // valid_ repeats the variant match used while
                                                                        // counting, so only lines that were counted can be
                                                                        // discounted.
                                                                        bool valid_ = false;
                                                                        if (product.VariantId > 0)
                                                                        {
                                                                            if (order.ProductVariantId == product.VariantId)
                                                                            {
                                                                                valid_ = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            valid_ = true;
                                                                        }

                                                                        // IsVoucherManual is a property of the line itself.
                                                                        // It is separate from the DiscountVoucherManually
                                                                        // field in Extra that the reset pass reads.
                                                                        if (valid_ && order.IsVoucherManual == false)
                                                                        {
                                                                            // update pricenya sesuai rate atau ga
                                                                            if (promo.DiscountRate > 0)
                                                                            {
                                                                                decimal setDiscAmount = promo.DiscountRate * (order.Qty * order.Price);
                                                                                if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                {
                                                                                    setDiscAmount = promoData.MaxDiscountAmount;
                                                                                }

                                                                                // Here a larger existing discount wins: the line
                                                                                // keeps it and this promotion skips it. Example: a
                                                                                // line already at 8000 from an earlier promotion
                                                                                // ignores a new 5000. Equal amounts are overwritten.
                                                                                if (order.DiscountAmount > setDiscAmount)
                                                                                {
                                                                                    continue;
                                                                                }

                                                                                order.DiscountRate = promo.DiscountRate;
                                                                                order.DiscountAmount = setDiscAmount;
                                                                            }
                                                                            else
                                                                            {
                                                                                decimal setDiscAmount = 0;

                                                                                decimal multipliable = promoData.BuyQty;
                                                                                if (multipliable == 0)
                                                                                {
                                                                                    multipliable = 1;
                                                                                }

                                                                                decimal multiXProd = order.Qty / multipliable;
                                                                                if ((decimal)minQtyCheck - (maxQtyDiscount + multiXProd) < 0)
                                                                                {
                                                                                    multiXProd = (decimal)minQtyCheck - maxQtyDiscount;
                                                                                }
                                                                                // The share is added to maxQtyDiscount before the
                                                                                // comparison below. A line that keeps a larger
                                                                                // existing discount therefore still uses up its part
                                                                                // of minQtyCheck.
                                                                                maxQtyDiscount += multiXProd;

                                                                                if (multiXProd > 0)
                                                                                {
                                                                                    setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                                }

                                                                                if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                {
                                                                                    setDiscAmount = promoData.MaxDiscountAmount;
                                                                                }

                                                                                // DiscountRate and DiscountAmount are assigned only
                                                                                // after this check, so a skipped line keeps all of
                                                                                // its previous values, both in memory and in
                                                                                // storage.
                                                                                if (order.DiscountAmount > setDiscAmount)
                                                                                {
                                                                                    continue;
                                                                                }
                                                                                
                                                                                order.DiscountRate = promo.DiscountRate;
                                                                                order.DiscountAmount = setDiscAmount;
                                                                            }

                                                                            if (order.DiscountAmount > 0)
                                                                            {
                                                                                order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;
                                                                                // Only in this rule is Amount floored at 0 when the
                                                                                // discount exceeds the line total. Example: Qty 1,
                                                                                // Price 10000, AddonPrice 0 and a discount of 12000
                                                                                // give 0 rather than −2000.
                                                                                order.Amount = order.Amount < 0 ? 0 : order.Amount;

                                                                                SalesOrderItemExtra itemExtra = null;
                                                                                if (order.Extra != null && order.Extra.Length > 0)
                                                                                {
                                                                                    itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                                }
                                                                                else
                                                                                {
                                                                                    itemExtra = new SalesOrderItemExtra();
                                                                                }

                                                                                itemExtra.DiscountVoucherId = promo.Id;
                                                                                itemExtra.DiscountVoucherCode = promo.Code;
                                                                                itemExtra.DiscountVoucherName = promo.Title;
                                                                                
                                                                                order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                                SalesOrderItemExtensions.Update(order, conn);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Per-product rule. With IsBuyCombination, each
                                                        // listed entry must reach its own Qty before any of
                                                        // them is discounted.
                                                        bool checkQty = true;
                                                        if (promoData.IsBuyCombination)
                                                        {
                                                            foreach (var product in promoData.BuyProducts)
                                                            {
                                                                decimal alreadyHaveQty = 0;

                                                                foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                                {
                                                                    if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                                            order.ProductId == product.ProductId)
                                                                    {
                                                                        if (product.VariantId > 0)
                                                                        {
                                                                            if (order.ProductVariantId == product.VariantId)
                                                                            {
                                                                                alreadyHaveQty += order.Qty;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            alreadyHaveQty += order.Qty;
                                                                        }
                                                                    }
                                                                }

                                                                if (alreadyHaveQty < product.Qty)
                                                                {
                                                                    if (promoData.IsBuyCombination)
                                                                    {
                                                                        checkQty = false;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        if (checkQty)
                                                        {
                                                            foreach (var product in promoData.BuyProducts)
                                                            {
                                                                decimal alreadyHaveQty = 0;

                                                                foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                                {
                                                                    if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                                        order.ProductId == product.ProductId)
                                                                    {
                                                                        if (product.VariantId > 0)
                                                                        {
                                                                            if (order.ProductVariantId == product.VariantId)
                                                                            {
                                                                                alreadyHaveQty += order.Qty;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            alreadyHaveQty += order.Qty;
                                                                        }
                                                                    }
                                                                }

                                                                // gotItProduct is rewritten per entry, so valid
                                                                // after the loop follows the last entry listed.
                                                                if (alreadyHaveQty < product.Qty)
                                                                {
                                                                    gotItProduct = false;
                                                                }
                                                                else
                                                                {
                                                                    gotItProduct = true;
                                                                    minQtyCheck = 0;
                                                                    if (promoData.Multipliable)
                                                                    {
                                                                        decimal multipliable = product.Qty;
                                                                        if (multipliable == 0)
                                                                        {
                                                                            multipliable = 1;
                                                                        }

                                                                        // Example: entry Qty 2 with 5 counted units gives
                                                                        // divider 2.
                                                                        int divider = (int)(alreadyHaveQty / multipliable);

                                                                        if (minQtyCheck == 0 ||
                                                                            (!promoData.IsBuyCombination && divider > minQtyCheck) ||
                                                                            (promoData.IsBuyCombination && divider < minQtyCheck))
                                                                        {
                                                                            minQtyCheck = divider;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        minQtyCheck = 1;
                                                                    }
                                                                }

                                                                if (gotItProduct)
                                                                {
                                                                    foreach (SalesOrderItem order in salesOrder.ActiveOrderItems)
                                                                    {
                                                                        if (order.ProductComboId == 0 && order.ProductId > 1 &&
                                                                            order.ProductId == product.ProductId)
                                                                        {
                                                                            bool valid_ = false;
                                                                            if (product.VariantId > 0)
                                                                            {
                                                                                if (order.ProductVariantId == product.VariantId)
                                                                                {
                                                                                    // For entries needing more than one unit, this
                                                                                    // re-sums every active line of the variant, without
                                                                                    // the ProductId and combo filters used in counting.
                                                                                    // The line is discounted only when that total
                                                                                    // reaches the entry's Qty. Entries with Qty 1 or
                                                                                    // less accept every matching line.
                                                                                    if(product.Qty > 1)
                                                                                    {
                                                                                        decimal totalQty = 0;
                                                                                        foreach (SalesOrderItem order2 in salesOrder.ActiveOrderItems)
                                                                                        {
                                                                                            if (order2.ProductVariantId == product.VariantId)
                                                                                            {
                                                                                                totalQty += order2.Qty;
                                                                                            }
                                                                                        }

                                                                                        if(totalQty >= product.Qty)
                                                                                        {
                                                                                            valid_ = true;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        valid_ = true;
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Same re-sum for an entry without a variant,
                                                                                // matching lines only on ProductId, so combo lines
                                                                                // carrying that product id are included in the
                                                                                // total.
                                                                                if (product.Qty > 1)
                                                                                {
                                                                                    decimal totalQty = 0;
                                                                                    foreach (SalesOrderItem order2 in salesOrder.ActiveOrderItems)
                                                                                    {
                                                                                        if (order2.ProductId == product.ProductId)
                                                                                        {
                                                                                            totalQty += order2.Qty;
                                                                                        }
                                                                                    }

                                                                                    if (totalQty >= product.Qty)
                                                                                    {
                                                                                        valid_ = true;
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    valid_ = true;
                                                                                }
                                                                            }

                                                                            if (valid_)
                                                                            {
                                                                                // update pricenya sesuai rate atau ga
                                                                                order.DiscountRate = promo.DiscountRate;
                                                                                if (promo.DiscountRate > 0)
                                                                                {
                                                                                    decimal setDiscAmount = order.DiscountRate * (order.Qty * order.Price);
                                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                    {
                                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                                    }

                                                                                    order.DiscountAmount = setDiscAmount;
                                                                                }
                                                                                else
                                                                                {
                                                                                    decimal setDiscAmount = 0;

                                                                                    decimal multipliable = product.Qty;
                                                                                    if (multipliable == 0)
                                                                                    {
                                                                                        multipliable = 1;
                                                                                    }

                                                                                    // Example: entry Qty 2 and a line of Qty 5 give 2
                                                                                    // multiples, or 1 without Multipliable. A line of
                                                                                    // Qty 1 earns none, even though the entry's totals
                                                                                    // met its Qty.
                                                                                    int multiXProd = (int)(order.Qty / multipliable);
                                                                                    if (multiXProd >= 1)
                                                                                    {
                                                                                        if (!promoData.Multipliable)
                                                                                        {
                                                                                            multiXProd = 1;
                                                                                        }

                                                                                        setDiscAmount = promo.DiscountAmount * multiXProd;
                                                                                    }

                                                                                    if (promoData.MaxDiscountAmount > 0 && setDiscAmount > promoData.MaxDiscountAmount)
                                                                                    {
                                                                                        setDiscAmount = promoData.MaxDiscountAmount;
                                                                                    }

                                                                                    order.DiscountAmount = setDiscAmount;
                                                                                }

                                                                                if (order.DiscountAmount > 0)
                                                                                {
                                                                                    order.Amount = (order.Qty * (order.Price + order.AddonPrice)) - order.DiscountAmount;

                                                                                    SalesOrderItemExtra itemExtra = null;
                                                                                    if (order.Extra != null && order.Extra.Length > 0)
                                                                                    {
                                                                                        itemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(order.Extra);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        itemExtra = new SalesOrderItemExtra();
                                                                                    }

                                                                                    itemExtra.DiscountVoucherId = promo.Id;
                                                                                    itemExtra.DiscountVoucherCode = promo.Code;
                                                                                    itemExtra.DiscountVoucherName = promo.Title;
                                                                                    
                                                                                    order.Extra = JsonConvert.SerializeObject(itemExtra, Formatting.None);

                                                                                    SalesOrderItemExtensions.Update(order, conn);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // An empty product list leaves the promotion valid
                                                    // with no line changed.
                                                    gotItProduct = true;
                                                }

                                                // valid is reset at the top of the next iteration,
                                                // so its final value here only steers the nested
                                                // conditions above.
                                                valid = gotItProduct;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The exception is passed to Helper.MyTextLog.WriteError and not rethrown, so the
                // caller gets no sign of the failure beyond the log.
                Helper.MyTextLog.WriteError(ex);
            }
            // The order is returned even after a logged exception, with whatever lines were
            // updated and saved before it, as RecalculatePromos does.
            return salesOrder;
        }
    }
}
