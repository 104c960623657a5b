/*
 * Decides whether one discount voucher's line-item promo applies to a single sales-order line and,
 * if it does, writes the discount onto that line. ApplyItemPromoPrice first strips any voucher
 * already recorded in the line's Extra JSON. It then runs customer checks, and reads a
 * DiscountPromo stored as a JSON string inside the voucher's Extra to check its weekday and time
 * window. After that it evaluates at most one target kind, in the fixed order product groups,
 * combos, brands, single products; a later kind runs only when every earlier list is empty. The
 * chosen kind computes a rate-based or fixed-amount discount capped by MaxDiscountAmount and saves
 * the line through Update(conn). The same orderItem object comes back, or null if anything throws.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Security.Cryptography;
using System.Windows;
using System.Data;
using Newtonsoft.Json;
using Dapper;
using RestSharp;
using MelbeZa.Model;
using MelbeZa.Model.db;
using Bugsnag;
using MessagingToolkit.QRCode.Codec;
using System.Drawing.Imaging;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Xml.Serialization;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Works on orderItem in place and returns that same instance, so the return value does not
        /// tell whether the voucher applied, only whether an exception occurred. A voucher that
        /// fails any check leaves the line as it was right after the opening reset. conn is handed
        /// to every Update call. salesOrder supplies the customer ids, the order time and, in some
        /// branches, ActiveOrderItems for totals across the whole order.
        /// </summary>
        private SalesOrderItem ApplyItemPromoPrice(SQLiteConnection conn, Store store, SalesOrder salesOrder, SalesOrderItem orderItem, DiscountVoucher discountVoucher)
        {
            // Every step runs inside this try. A non-numeric entry in an id list, a missing part
            // in a time string, malformed JSON or a null reached through a property all land in
            // the catch, which returns null. Update calls made before such an exception are not
            // undone here.
            try
            {
                // A voucher left on this line by an earlier application is cleared before anything
                // is checked. The line therefore holds at most one voucher, and an old voucher is
                // removed even when the new one is then rejected.
                if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                {
                    SalesOrderItemExtra soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                    // Only a positive DiscountVoucherId counts as an applied voucher. A line whose
                    // Extra holds no voucher keeps its current discount fields and is not saved at
                    // this point.
                    if (soiExtra.DiscountVoucherId > 0)
                    {
                        soiExtra.DiscountVoucherId = 0;
                        soiExtra.DiscountVoucherCode = "";
                        soiExtra.DiscountVoucherName = "";
                        orderItem.DiscountRate = 0;
                        orderItem.DiscountAmount = 0;
                        // Amount goes back to the undiscounted gross with add-ons. For example,
                        // Qty 3, Price 20000 and AddonPrice 5000 give 3 × 25000 = 75000.
                        orderItem.Amount = orderItem.Qty * (orderItem.Price + orderItem.AddonPrice);
                        orderItem.Extra = JsonConvert.SerializeObject(soiExtra);
                        // The reset is saved at once, so it stays in place even if the new voucher
                        // is rejected further down.
                        orderItem.Update(conn);
                    }
                }

                // The value from GetOjekOnlineId is only tested for being above zero, together
                // with an order that has no customer, in the check below.
                var ojekId = GetOjekOnlineId(salesOrder);

                // isValid is the one flag carried through every stage below. Each stage either
                // leaves it alone, clears it, or replaces it with that stage's own result.
                bool isValid = true;

                var product = GetProductById(orderItem.ProductId);

                // Only a voucher whose Code is exactly "DQ" passes this step. Any other code stays
                // rejected through the customer checks further down.
                if (discountVoucher.Code != "DQ")
                {
                    isValid = false;
                }

                // A voucher limited to certain customers is refused for an order with CustomerId
                // 0, unless ValidCustomerTypeIds is exactly "0". A null type list also counts as
                // not "0". When the list is "0", the order can go on to the type check, where it
                // matches an order whose CustomerTypeId is 0.
                if (discountVoucher.ValidForAllCustomers == false && salesOrder.CustomerId == 0)
                {
                    if (discountVoucher.ValidCustomerTypeIds != "0")
                    {
                        isValid = false;
                    }
                }

                // An order with a positive id from GetOjekOnlineId and CustomerId 0 is refused,
                // whatever the voucher allows.
                if (ojekId > 0 && salesOrder.CustomerId == 0)
                {
                    isValid = false;
                }

                // rejected keeps the outcome of the hard checks above before isValid is reused for
                // type and customer matching. The customer-id stage tests it, so a voucher that
                // failed a hard check cannot be turned back into a pass there.
                bool rejected = !isValid;

                if (isValid)
                {
                    // From this point isValid means a customer-type match was found, and it starts
                    // from false.
                    isValid = false;


                    // ValidCustomerTypeIds is a comma-separated list of numeric ids. Each entry is
                    // trimmed and converted with Convert.ToInt64, so "1, 3" works, but an empty or
                    // non-numeric entry throws and the method returns null. With "1, 3", an order
                    // of CustomerTypeId 3 matches, and the customer-id stage below is skipped
                    // because isValid is then true.
                    if (discountVoucher.ValidCustomerTypeIds != null && discountVoucher.ValidCustomerTypeIds.Length > 0)
                    {
                        foreach (var vctId in discountVoucher.ValidCustomerTypeIds.Split(','))
                        {
                            if (salesOrder.CustomerTypeId == Convert.ToInt64(vctId.Trim()))
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }
                }
                // This is reached only when the type list did not match. A voucher rejected by an
                // earlier check stays rejected.
                if (!isValid && !rejected)
                {
                    isValid = false;
                    // This stage is reached by a voucher that passed the hard checks but whose
                    // type list is empty or has no match. A non-empty ValidCustomerIds then
                    // decides on its own: an order with CustomerId 42 passes only if 42 is one of
                    // the trimmed, converted entries.
                    if (discountVoucher.ValidCustomerIds != null && discountVoucher.ValidCustomerIds.Length > 0)
                    {
                        foreach (var vcId in discountVoucher.ValidCustomerIds.Split(','))
                        {
                            if (salesOrder.CustomerId == Convert.ToInt64(vcId.Trim()))
                            {
                                isValid = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no customer list, the voucher passes if it is open to all
                        // customers, or if it lists neither customer ids nor customer types. &&
                        // binds tighter than ||, so the two empty-list tests form a single term. A
                        // voucher with ValidForAllCustomers false whose non-empty type list did
                        // not match fails here.
                        isValid = discountVoucher.ValidForAllCustomers || (discountVoucher.ValidCustomerIds == null || discountVoucher.ValidCustomerIds.Length == 0) && (discountVoucher.ValidCustomerTypeIds == null || discountVoucher.ValidCustomerTypeIds.Length == 0);
                    }

                }

                // If the voucher has no Extra, or any customer check failed, the promo rules are
                // skipped and the line keeps only the opening reset.
                if (isValid && discountVoucher.Extra != null && discountVoucher.Extra.Length > 0)
                {
                    // The promo is stored as a JSON string inside the voucher's Extra JSON, so it
                    // takes two deserializations: first DiscountVoucherExtra, then its Promo text
                    // into DiscountPromo.
                    DiscountVoucherExtra dvExtra = JsonConvert.DeserializeObject<DiscountVoucherExtra>(discountVoucher.Extra);
                    if (dvExtra.Promo != null && dvExtra.Promo.Length > 0)
                    {
                        DiscountPromo promo = JsonConvert.DeserializeObject<DiscountPromo>(dvExtra.Promo);
                       
                        // Only promos flagged ApplyLineItem are handled. For a null promo or any
                        // other promo, nothing more happens and the line is returned as it stood
                        // after the reset.
                        if (promo != null && promo.ApplyLineItem)
                        {
                            // ValidDays holds weekday numbers as .NET casts DayOfWeek, Sunday 0
                            // through Saturday 6, separated by commas. Entries are compared as
                            // exact strings without trimming, so "1,3,5" matches an order placed
                            // on a Wednesday (3) but " 3" would not. The weekday comes from
                            // salesOrder.OrderTime, not from the clock.
                            if (promo.ValidDays != null && promo.ValidDays.Length > 0)
                            {
                                isValid = false;
                                var validDays = promo.ValidDays.Split(',');
                                string dow = ((int)salesOrder.OrderTime.DayOfWeek).ToString();
                                if (validDays.Where(x => x.Equals(dow)).Count() > 0)
                                {
                                    isValid = true;
                                }
                            }

                            // The time window is checked for every line-item promo that gets this
                            // far, even one with no ValidDays. StartTime and EndTime must
                            // therefore both be present with three colon-separated parts,
                            // hours:minutes:seconds. A null string or a missing part throws, and
                            // the method returns null.
                            if (isValid)
                            {
                                var startTime = promo.StartTime.Split(':');
                                var endTime = promo.EndTime.Split(':');

                                // Both bounds are built on the order's calendar date, and each
                                // part is parsed with Convert.ToInt16, so "09:30:00" gives 9, 30
                                // and 0.
                                DateTime startDate = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, Convert.ToInt16(startTime[0]), Convert.ToInt16(startTime[1]), Convert.ToInt16(startTime[2]));
                                DateTime endDate = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, Convert.ToInt16(endTime[0]), Convert.ToInt16(endTime[1]), Convert.ToInt16(endTime[2]));

                                // When the end is earlier than the start, as for 22:00:00 to
                                // 02:00:00, the start moves to the previous day. Only TimeOfDay is
                                // compared below, so this shift does not affect the result; the
                                // overnight case is detected separately there.
                                if (endDate < startDate)
                                {
                                    startDate = startDate.AddDays(-1);
                                }

                                // The comparison uses the current clock time, not OrderTime, and
                                // compares time-of-day only. An overnight window such as 22:00 to
                                // 02:00 matches a time at or after 22:00 or at or before 02:00.
                                var now = DateTime.Now.TimeOfDay;
                                bool isOvernight = endDate.TimeOfDay < startDate.TimeOfDay;
                                // A same-day window includes both bounds. For 09:00:00 to
                                // 17:00:00, a clock time of 17:00:00 passes and 17:00:01 does not.
                                if (!(isOvernight ? (startDate.TimeOfDay <= now || now <= endDate.TimeOfDay) : (startDate.TimeOfDay <= now && now <= endDate.TimeOfDay)))
                                {
                                    isValid = false;
                                }
                            }

                            // multiplyQty is shared by the four target sections. In the
                            // shared-BuyQty branches it is the number of full BuyQty bundles
                            // found, and it caps how many bundles the fixed-amount discount may
                            // cover. The per-entry Qty branches also set it, but their discount
                            // uses modQty instead.
                            int multiplyQty = 0;

                            // isBuyProductGroup, like the matching flags for combos and brands,
                            // records that a section had a non-empty list. Once such a flag is set
                            // the later sections are skipped, so at most one target kind is
                            // evaluated even when the promo lists several.
                            bool isBuyProductGroup = false;
                            if (isValid)
                            {
                                bool IsOkProductGroup = false;
                                // If the group list is missing or empty, the else branch sets
                                // IsOkProductGroup to true, so isValid stays true and the combo
                                // section gets its turn.
                                if (promo.BuyProductGroups != null && promo.BuyProductGroups.Count > 0)
                                {
                                    isBuyProductGroup = true;

                                    // A positive BuyQty sets one quantity threshold for the whole
                                    // group list. BuyQty 0 switches to the per-group Qty rules in
                                    // the else branch.
                                    if (promo.BuyQty > 0)
                                    {
                                        decimal totalQty = 0;
                                        // Only this line is counted, once for each listed group it
                                        // belongs to. Combo lines (ProductComboId other than 0)
                                        // and lines with ProductId 1 or below never count. With
                                        // one listed group, BuyQty 2 and a line of Qty 5, totalQty
                                        // is 5.
                                        foreach (var bpg in promo.BuyProductGroups)
                                        {
                                            if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductGroupId == bpg.ProductGroupId)
                                            {
                                                totalQty += orderItem.Qty;
                                            }
                                        }

                                        // Reaching the threshold sets multiplyQty to the whole
                                        // number of times BuyQty fits, or to 1 when the promo is
                                        // not Multipliable. For example, Qty 5 over BuyQty 2 gives
                                        // (int)2.5 = 2.
                                        if (totalQty < promo.BuyQty)
                                        {
                                            IsOkProductGroup = false;
                                        }
                                        else
                                        {
                                            IsOkProductGroup = true;
                                            if (promo.Multipliable)
                                            {
                                                multiplyQty = (int)(totalQty / promo.BuyQty);
                                            }
                                            else
                                            {
                                                multiplyQty = 1;
                                            }
                                        }


                                        if (IsOkProductGroup)
                                        {
                                            // countApplyDiscountedItem adds up the bundles already
                                            // discounted in this loop, so that the matching
                                            // entries together never pass multiplyQty.
                                            decimal countApplyDiscountedItem = 0;
                                            foreach (var bpg in promo.BuyProductGroups)
                                            {
                                                if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductGroupId == bpg.ProductGroupId)
                                                {
                                                    // The voucher's rate is copied to the line before
                                                    // the amount is known. If the discount then works
                                                    // out to zero nothing is saved, but the returned
                                                    // object still carries the rate.
                                                    orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                    if (discountVoucher.DiscountRate > 0)
                                                    {
                                                        // A rate discount applies to Qty × Price only;
                                                        // AddonPrice is not discounted. A rate of 0.1 on Qty
                                                        // 3 at Price 20000 gives 6000, and a
                                                        // MaxDiscountAmount of 5000 would cut that to 5000.
                                                        // A MaxDiscountAmount of 0 or below means no cap.
                                                        decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }

                                                        orderItem.DiscountAmount = discAmount;
                                                    }
                                                    else
                                                    {
                                                        decimal discAmount = 0;
                                                        // With no rate, DiscountAmount is a fixed amount per
                                                        // bundle of BuyQty units. countItemPros can be
                                                        // fractional before clamping. Qty 5 over BuyQty 2
                                                        // gives 2.5, which is above multiplyQty 2, so it is
                                                        // clamped to 2 and the discount is 2 ×
                                                        // DiscountAmount. When the promo is not
                                                        // Multipliable, multiplyQty is 1 and at most one
                                                        // bundle is discounted.
                                                        decimal promoQty = promo.BuyQty == 0 ? 1 : promo.BuyQty;
                                                        decimal countItemPros = (orderItem.Qty / promoQty);
                                                        if ((multiplyQty - (countApplyDiscountedItem + countItemPros)) < 0)
                                                        {
                                                            countItemPros = multiplyQty - countApplyDiscountedItem;
                                                        }

                                                        countApplyDiscountedItem += countItemPros;

                                                        if (countItemPros > 0)
                                                        {
                                                            discAmount = discountVoucher.DiscountAmount * countItemPros;
                                                        }

                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }
                                                        orderItem.DiscountAmount = discAmount;
                                                    }


                                                    // Only a positive discount is recorded. Amount
                                                    // becomes the gross with add-ons minus the discount,
                                                    // and the voucher's Id, Code and Title go into Extra
                                                    // before the save. Qty 3, Price 20000, AddonPrice
                                                    // 5000 and a discount of 6000 give Amount 69000.
                                                    if (orderItem.DiscountAmount > 0)
                                                    {
                                                        orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                        SalesOrderItemExtra soiExtra = null;
                                                        // The line's Extra is read and written back rather
                                                        // than replaced, so the other fields that
                                                        // SalesOrderItemExtra defines are kept. A line with
                                                        // no Extra gets a new object.
                                                        if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                        {
                                                            soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                        }
                                                        else
                                                        {
                                                            soiExtra = new SalesOrderItemExtra();
                                                        }

                                                        soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                        soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                        soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                        orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                        orderItem.Update(conn);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With BuyQty 0, each listed group carries its own Qty
                                        // minimum. isQtyOk stays true unless IsBuyCombination
                                        // requires every group to be present in the order.
                                        bool isQtyOk = true;
                                       
                                        if (promo.IsBuyCombination)
                                        {                                       
                                            // totalQty is reset for every group and summed over
                                            // the order's active lines, so each listed group must
                                            // reach its minimum across the whole order.
                                            foreach (var bpg in promo.BuyProductGroups)
                                            {
                                                decimal totalQty = 0;
                                                foreach (var soi in salesOrder.ActiveOrderItems)
                                                {
                                                    if (soi.ProductComboId == 0 && soi.ProductId > 1 && soi.ProductGroupId == bpg.ProductGroupId)
                                                    {
                                                        totalQty += soi.Qty;
                                                    }
                                                }
                                                // For example, take group A with Qty 2 and group B
                                                // with Qty 1. An order holding 2 of A and none of B
                                                // fails here, and this line gets no discount from
                                                // the promo.
                                                if (totalQty < bpg.Qty && promo.IsBuyCombination)
                                                {
                                                    isQtyOk = false;
                                                    break;
                                                }
                                            }
                                        }

                                        // When isQtyOk is false this block is skipped,
                                        // IsOkProductGroup stays false, and isValid ends false.
                                        if (isQtyOk)
                                        {
                                            foreach (var bpg in promo.BuyProductGroups)
                                            {
                                                // Here totalQty counts only this line and restarts
                                                // for each group. It equals this line's Qty when the
                                                // line belongs to the current group and 0 otherwise.
                                                decimal totalQty = 0;
                                                if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductGroupId == bpg.ProductGroupId)
                                                {
                                                    totalQty += orderItem.Qty;
                                                }

                                                // IsOkProductGroup is overwritten on every pass.
                                                // After the loop it holds the outcome for the last
                                                // listed group, and that value becomes isValid
                                                // below.
                                                if(totalQty < bpg.Qty)
                                                {
                                                    IsOkProductGroup = false;
                                                }
                                                else
                                                {
                                                    IsOkProductGroup = true;
                                                    multiplyQty = 0;
                                                    // When Multipliable, multiplyQty becomes the whole
                                                    // number of times this group's Qty fits in the line,
                                                    // with a Qty of 0 treated as 1; otherwise it is 1.
                                                    // The discount below is worked out separately
                                                    // through modQty.
                                                    if (promo.Multipliable)
                                                    {
                                                        decimal pq = bpg.Qty;
                                                        if(pq == 0)
                                                        {
                                                            pq = 1;
                                                        }
                                                        int mq = (int)(totalQty / pq);
                                                        if (multiplyQty == 0 || (!promo.IsBuyCombination && mq > multiplyQty) || (promo.IsBuyCombination && mq < multiplyQty))
                                                        {
                                                            multiplyQty = mq;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multiplyQty = 1;
                                                    }
                                                }

                                                // The discount is applied within the same pass, only
                                                // when the line belongs to the current group and met
                                                // that group's Qty.
                                                if (IsOkProductGroup && orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductGroupId == bpg.ProductGroupId)
                                                {
                                                    orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                    if (discountVoucher.DiscountRate > 0)
                                                    {
                                                        decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }

                                                        orderItem.DiscountAmount = discAmount;
                                                    }
                                                    else
                                                    {
                                                        decimal discAmount = 0;
                                                        // The fixed amount is granted once per full multiple
                                                        // of the group's Qty in this line, with a group Qty
                                                        // of 0 treated as 1. Qty 5 against group Qty 2 gives
                                                        // modQty 2: 2 × DiscountAmount when Multipliable and
                                                        // 1 × otherwise, before the cap.
                                                        decimal promoQty = bpg.Qty == 0 ? 1 : bpg.Qty;
                                                        int modQty = (int)(orderItem.Qty / promoQty);
                                                        if (modQty >= 1)
                                                        {
                                                            if(!promo.Multipliable)
                                                            {
                                                                modQty = 1;
                                                            }
                                                            discAmount = discountVoucher.DiscountAmount * modQty;
                                                        }

                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }
                                                        orderItem.DiscountAmount = discAmount;
                                                    }

                                                     
                                                    // This is the same recording step as in the BuyQty
                                                    // branch: a positive discount only, Amount
                                                    // recomputed from the gross with add-ons, voucher
                                                    // details merged into Extra, then the line is saved.
                                                    if (orderItem.DiscountAmount > 0)
                                                    {
                                                        orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                        SalesOrderItemExtra soiExtra = null;
                                                        if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                        {
                                                            soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                        }
                                                        else
                                                        {
                                                            soiExtra = new SalesOrderItemExtra();
                                                        }

                                                        soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                        soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                        soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                        orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                        orderItem.Update(conn);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With no groups listed, this section neither passes nor
                                    // blocks the voucher, and the next section decides.
                                    IsOkProductGroup = true;
                                }
                                // isValid takes this section's result. With a non-empty group
                                // list, the later sections are skipped anyway because
                                // isBuyProductGroup is set.
                                isValid = IsOkProductGroup;
                            }


                            // The combo section runs only when the promo lists no product groups.
                            // A line matches a combo entry when its ProductComboId is above 1 and
                            // equals the entry's ProductComboId.
                            bool isBuyProductCombo = false;
                            if (isValid && !isBuyProductGroup)
                            {
                                bool IsOkProductCombo = false;
                                if (promo.BuyProductCombos != null && promo.BuyProductCombos.Count > 0)
                                {
                                    isBuyProductCombo = true;

                                    // The shared-BuyQty branch works like the group one. It counts
                                    // this line's Qty once per matching combo entry, derives
                                    // multiplyQty from totalQty over BuyQty, then applies the same
                                    // rate or clamped fixed-amount discount.
                                    if (promo.BuyQty > 0)
                                    {
                                        decimal totalQty = 0;
                                        foreach (var bpc in promo.BuyProductCombos)
                                        {
                                            if (orderItem.ProductComboId > 1 && orderItem.ProductComboId == bpc.ProductComboId)
                                            {
                                                totalQty += orderItem.Qty;
                                            }
                                        }

                                        if (totalQty < promo.BuyQty)
                                        {
                                            IsOkProductCombo = false;
                                        }
                                        else
                                        {
                                            IsOkProductCombo = true;
                                            if (promo.Multipliable)
                                            {
                                                multiplyQty = (int)(totalQty / promo.BuyQty);
                                            }
                                            else
                                            {
                                                multiplyQty = 1;
                                            }
                                        }


                                        if (IsOkProductCombo)
                                        {
                                            decimal countApplyDiscountedItem = 0;
                                            foreach (var bpc in promo.BuyProductCombos)
                                            {
                                                if (orderItem.ProductComboId > 1 && orderItem.ProductComboId == bpc.ProductComboId)
                                                {
                                                    orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                    if (discountVoucher.DiscountRate > 0)
                                                    {
                                                        // Rate discounts here also leave AddonPrice out and
                                                        // respect the MaxDiscountAmount cap when that cap is
                                                        // above 0.
                                                        decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }

                                                        orderItem.DiscountAmount = discAmount;
                                                    }
                                                    else
                                                    {
                                                        decimal discAmount = 0;
                                                        decimal promoQty = promo.BuyQty == 0 ? 1 : promo.BuyQty;
                                                        // For example, Qty 3 with BuyQty 1 and Multipliable
                                                        // gives multiplyQty 3 and countItemPros 3, so the
                                                        // discount is 3 × DiscountAmount before the cap.
                                                        decimal countItemPros = (orderItem.Qty / promoQty);
                                                        if ((multiplyQty - (countApplyDiscountedItem + countItemPros)) < 0)
                                                        {
                                                            countItemPros = multiplyQty - countApplyDiscountedItem;
                                                        }

                                                        countApplyDiscountedItem += countItemPros;

                                                        if (countItemPros > 0)
                                                        {
                                                            discAmount = discountVoucher.DiscountAmount * countItemPros;
                                                        }

                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }
                                                        orderItem.DiscountAmount = discAmount;
                                                    }


                                                    // The recording step is the same: positive discount
                                                    // only, Amount from the gross minus the discount,
                                                    // voucher details into Extra, then save.
                                                    if (orderItem.DiscountAmount > 0)
                                                    {
                                                        orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                        SalesOrderItemExtra soiExtra = null;
                                                        if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                        {
                                                            soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                        }
                                                        else
                                                        {
                                                            soiExtra = new SalesOrderItemExtra();
                                                        }

                                                        soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                        soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                        soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                        orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                        orderItem.Update(conn);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In the per-combo Qty branch, unlike the group branch,
                                        // the IsBuyCombination test counts only this line and not
                                        // ActiveOrderItems. It passes only when this line meets
                                        // the Qty of every listed combo whose Qty is above zero.
                                        // With two distinct combo ids listed, each needing at
                                        // least 1, it fails.
                                        bool isQtyOk = true;

                                        if (promo.IsBuyCombination)
                                        {
                                            foreach (var bpc in promo.BuyProductCombos)
                                            {
                                                decimal totalQty = 0;
                                                if (orderItem.ProductComboId > 1 && orderItem.ProductComboId == bpc.ProductComboId)
                                                {
                                                    totalQty += orderItem.Qty;
                                                }
                                                if (totalQty < bpc.Qty && promo.IsBuyCombination)
                                                {
                                                    isQtyOk = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (isQtyOk)
                                        {
                                            foreach (var bpc in promo.BuyProductCombos)
                                            {
                                                // As in the group branch, totalQty is this line's
                                                // Qty for the matching combo and 0 otherwise, and
                                                // IsOkProductCombo keeps only the last pass's
                                                // outcome.
                                                decimal totalQty = 0;
                                                if (orderItem.ProductComboId > 1 && orderItem.ProductComboId == bpc.ProductComboId)
                                                {
                                                    totalQty += orderItem.Qty;
                                                }

                                                if (totalQty < bpc.Qty)
                                                {
                                                    IsOkProductCombo = false;
                                                }
                                                else
                                                {
                                                    IsOkProductCombo = true;
                                                    multiplyQty = 0;
                                                    if (promo.Multipliable)
                                                    {
                                                        decimal pq = bpc.Qty;
                                                        if (pq == 0)
                                                        {
                                                            pq = 1;
                                                        }
                                                        // When Multipliable, multiplyQty is how many whole
                                                        // times the combo's Qty fits in the line, with 0
                                                        // treated as 1.
                                                        int mq = (int)(totalQty / pq);
                                                        if (multiplyQty == 0 || (!promo.IsBuyCombination && mq > multiplyQty) || (promo.IsBuyCombination && mq < multiplyQty))
                                                        {
                                                            multiplyQty = mq;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multiplyQty = 1;
                                                    }
                                                }

                                                if (IsOkProductCombo && (orderItem.ProductComboId > 1 && orderItem.ProductComboId == bpc.ProductComboId))
                                                {
                                                    orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                    if (discountVoucher.DiscountRate > 0)
                                                    {
                                                        decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }

                                                        orderItem.DiscountAmount = discAmount;
                                                    }
                                                    else
                                                    {
                                                        decimal discAmount = 0;
                                                        // The fixed amount is paid per full multiple of the
                                                        // combo's Qty. Qty 4 with a combo Qty of 2 gives
                                                        // modQty 2, which drops to 1 when the promo is not
                                                        // Multipliable.
                                                        decimal promoQty = bpc.Qty == 0 ? 1 : bpc.Qty;
                                                        int modQty = (int)(orderItem.Qty / promoQty);
                                                        if (modQty >= 1)
                                                        {
                                                            if (!promo.Multipliable)
                                                            {
                                                                modQty = 1;
                                                            }
                                                            discAmount = discountVoucher.DiscountAmount * modQty;
                                                        }

                                                        if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                        {
                                                            discAmount = promo.MaxDiscountAmount;
                                                        }
                                                        orderItem.DiscountAmount = discAmount;
                                                    }


                                                    // A positive discount is recorded on the line and
                                                    // saved exactly as in the other branches.
                                                    if (orderItem.DiscountAmount > 0)
                                                    {
                                                        orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                        SalesOrderItemExtra soiExtra = null;
                                                        if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                        {
                                                            soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                        }
                                                        else
                                                        {
                                                            soiExtra = new SalesOrderItemExtra();
                                                        }

                                                        soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                        soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                        soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                        orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                        orderItem.Update(conn);
                                                    }
                                                }
                                            }
                                        }
                                    }                                   
                                }
                                else
                                {
                                    // With no combos listed, this section leaves the decision to
                                    // the brand section.
                                    IsOkProductCombo = true;
                                }
                                isValid = IsOkProductCombo;
                            }


                            // The brand section runs only when neither groups nor combos are
                            // listed. The brand comes from the product record: GetProductById is
                            // called with the line's ProductId, and BrandId is read from that
                            // product's Extra JSON as ProductExtra. A product without Extra never
                            // matches a brand. This section has no ProductComboId test.
                            bool isBuyProductBrand = false;
                            if (isValid && !isBuyProductGroup && !isBuyProductCombo)
                            {
                                bool IsOkProductBrand = false;
                                if (promo.BuyBrands != null && promo.BuyBrands.Count > 0)
                                {
                                    isBuyProductBrand = true;

                                    if (promo.BuyQty > 0)
                                    {
                                        decimal totalQty = 0;
                                        // The product is fetched again for each brand entry. With
                                        // BuyQty 3 and a line of Qty 4 of a listed brand, totalQty
                                        // is 4, which gives multiplyQty 1 (4 / 3 truncated) when
                                        // Multipliable.
                                        foreach (var bpb in promo.BuyBrands)
                                        {
                                            if (orderItem.ProductId > 1)
                                            {
                                                product = GetProductById(orderItem.ProductId);
                                                if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                {

                                                    ProductExtra pe = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                                                    if (pe != null && pe.BrandId == bpb.BrandId)
                                                    {
                                                        totalQty += orderItem.Qty;
                                                    }
                                                }
                                            }
                                        }

                                        // Below BuyQty the brand section fails, and isValid ends
                                        // false.
                                        if (totalQty < promo.BuyQty)
                                        {
                                            IsOkProductBrand = false;
                                        }
                                        else
                                        {
                                            IsOkProductBrand = true;
                                            if (promo.Multipliable)
                                            {
                                                multiplyQty = (int)(totalQty / promo.BuyQty);
                                            }
                                            else
                                            {
                                                multiplyQty = 1;
                                            }
                                        }


                                        if (IsOkProductBrand)
                                        {
                                            // The bundle counter works as in the group section, so
                                            // the fixed amount never covers more than multiplyQty
                                            // bundles across the brand entries.
                                            decimal countApplyDiscountedItem = 0;
                                            foreach (var bpb in promo.BuyBrands)
                                            {
                                                if (orderItem.ProductId > 1)
                                                {
                                                    product = GetProductById(orderItem.ProductId);
                                                    if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                    {
                                                        if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                        {
                                                            ProductExtra pe = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                                                            if (pe != null && pe.BrandId == bpb.BrandId)
                                                            {
                                                                orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                                if (discountVoucher.DiscountRate > 0)
                                                                {
                                                                    // Rate discount on Qty × Price, without add-ons,
                                                                    // capped when MaxDiscountAmount is above 0.
                                                                    decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                                    if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                                    {
                                                                        discAmount = promo.MaxDiscountAmount;
                                                                    }

                                                                    orderItem.DiscountAmount = discAmount;
                                                                }
                                                                else
                                                                {
                                                                    decimal discAmount = 0;
                                                                    // This is the same clamped fixed-amount rule as the
                                                                    // group section, with BuyQty as the bundle size.
                                                                    decimal promoQty = promo.BuyQty == 0 ? 1 : promo.BuyQty;
                                                                    decimal countItemPros = (orderItem.Qty / promoQty);
                                                                    if ((multiplyQty - (countApplyDiscountedItem + countItemPros)) < 0)
                                                                    {
                                                                        countItemPros = multiplyQty - countApplyDiscountedItem;
                                                                    }

                                                                    countApplyDiscountedItem += countItemPros;

                                                                    if (countItemPros > 0)
                                                                    {
                                                                        discAmount = discountVoucher.DiscountAmount * countItemPros;
                                                                    }

                                                                    if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                                    {
                                                                        discAmount = promo.MaxDiscountAmount;
                                                                    }
                                                                    orderItem.DiscountAmount = discAmount;
                                                                }


                                                                // A positive discount is recorded and the line
                                                                // saved, as in the other sections.
                                                                if (orderItem.DiscountAmount > 0)
                                                                {
                                                                    orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                                    SalesOrderItemExtra soiExtra = null;
                                                                    if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                                    {
                                                                        soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                                    }
                                                                    else
                                                                    {
                                                                        soiExtra = new SalesOrderItemExtra();
                                                                    }

                                                                    soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                                    soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                                    soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                                    orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                                    orderItem.Update(conn);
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
                                        // In the per-brand Qty branch, the IsBuyCombination test
                                        // looks only at this line. Every listed brand with a Qty
                                        // above zero must therefore be this line's brand and be
                                        // met by its Qty. This path calls GetProductById without
                                        // the ProductId above 1 test used in the BuyQty branch.
                                        bool isQtyOk = true;

                                        if (promo.IsBuyCombination)
                                        {
                                            foreach (var bpb in promo.BuyBrands)
                                            {
                                                decimal totalQty = 0;
                                                product = GetProductById(orderItem.ProductId);
                                                if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                {
                                                    ProductExtra pe = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                                                    if (pe != null && pe.BrandId == bpb.BrandId)
                                                    {
                                                        totalQty += orderItem.Qty;
                                                    }
                                                }
                                                if (totalQty < bpb.Qty && promo.IsBuyCombination)
                                                {
                                                    isQtyOk = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (isQtyOk)
                                        {
                                            foreach (var bpb in promo.BuyBrands)
                                            {
                                                // totalQty is this line's Qty when its product's
                                                // brand equals the entry's brand and 0 otherwise.
                                                // IsOkProductBrand keeps only the last entry's
                                                // outcome.
                                                decimal totalQty = 0;
                                                product = GetProductById(orderItem.ProductId);
                                                if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                {
                                                    ProductExtra pe = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                                                    if (pe != null && pe.BrandId == bpb.BrandId)
                                                    {
                                                        totalQty += orderItem.Qty;
                                                    }
                                                }

                                                if (totalQty < bpb.Qty)
                                                {
                                                    IsOkProductBrand = false;
                                                }
                                                else
                                                {
                                                    IsOkProductBrand = true;
                                                    multiplyQty = 0;
                                                    if (promo.Multipliable)
                                                    {
                                                        decimal pq = bpb.Qty;
                                                        if (pq == 0)
                                                        {
                                                            pq = 1;
                                                        }
                                                        // When Multipliable, multiplyQty is how many whole
                                                        // times the brand entry's Qty fits in the line, with
                                                        // 0 treated as 1.
                                                        int mq = (int)(totalQty / pq);
                                                        if (multiplyQty == 0 || (!promo.IsBuyCombination && mq > multiplyQty) || (promo.IsBuyCombination && mq < multiplyQty))
                                                        {
                                                            multiplyQty = mq;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multiplyQty = 1;
                                                    }
                                                }

                                                // Before the discount is written, this step requires
                                                // ProductId above 1, reloads the product and repeats
                                                // the brand match.
                                                if (IsOkProductBrand && orderItem.ProductId > 1)
                                                {
                                                    product = GetProductById(orderItem.ProductId);
                                                    if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                    {
                                                        if (product != null && product.Extra != null && product.Extra.Length > 0)
                                                        {
                                                            ProductExtra pe = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                                                            if (pe != null && pe.BrandId == bpb.BrandId)
                                                            {
                                                                orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                                if (discountVoucher.DiscountRate > 0)
                                                                {
                                                                    decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                                    if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                                    {
                                                                        discAmount = promo.MaxDiscountAmount;
                                                                    }

                                                                    orderItem.DiscountAmount = discAmount;
                                                                }
                                                                else
                                                                {
                                                                    decimal discAmount = 0;
                                                                    // The fixed amount is paid per full multiple of the
                                                                    // brand entry's Qty in this line, limited to one
                                                                    // multiple when the promo is not Multipliable.
                                                                    decimal promoQty = bpb.Qty == 0 ? 1 : bpb.Qty;
                                                                    int modQty = (int)(orderItem.Qty / promoQty);
                                                                    if (modQty >= 1)
                                                                    {
                                                                        if (!promo.Multipliable)
                                                                        {
                                                                            modQty = 1;
                                                                        }
                                                                        discAmount = discountVoucher.DiscountAmount * modQty;
                                                                    }

                                                                    if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                                    {
                                                                        discAmount = promo.MaxDiscountAmount;
                                                                    }
                                                                    orderItem.DiscountAmount = discAmount;
                                                                }


                                                                // A positive discount is recorded and the line
                                                                // saved, as elsewhere.
                                                                if (orderItem.DiscountAmount > 0)
                                                                {
                                                                    orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                                    SalesOrderItemExtra soiExtra = null;
                                                                    if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                                    {
                                                                        soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                                    }
                                                                    else
                                                                    {
                                                                        soiExtra = new SalesOrderItemExtra();
                                                                    }

                                                                    soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                                    soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                                    soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                                    orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                                    orderItem.Update(conn);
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
                                    // With no brands listed, the single-product section decides
                                    // next.
                                    IsOkProductBrand = true;
                                }
                                // isValid takes the brand result. A non-empty brand list also sets
                                // isBuyProductBrand, which keeps the product section from running.
                                isValid = IsOkProductBrand;
                            }


                            // The single-product section runs only when no groups, combos or
                            // brands are listed, and needs no flag because nothing follows it. An
                            // entry matches a non-combo line with ProductId above 1 and the same
                            // ProductId. An entry with VariantId above 0 also needs the line's
                            // ProductVariantId to match; VariantId 0 accepts any variant.
                            if(isValid && !isBuyProductGroup && !isBuyProductCombo && !isBuyProductBrand)
                            {
                                bool IsOkProduct = false;
                                if (promo.BuyProducts != null && promo.BuyProducts.Count > 0)
                                {
                                    if (promo.BuyQty > 0)
                                    {
                                        // totalQty adds this line's Qty once per matching entry.
                                        // If the product is listed both with VariantId 0 and with
                                        // the line's variant, the Qty counts twice.
                                        decimal totalQty = 0;
                                        foreach (var bp in promo.BuyProducts)
                                        {
                                            if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductId == bp.ProductId)
                                            {
                                                if (bp.VariantId > 0)
                                                {
                                                    if (orderItem.ProductVariantId == bp.VariantId)
                                                    {
                                                        totalQty += orderItem.Qty;
                                                    } 
                                                }
                                                else
                                                {
                                                    totalQty += orderItem.Qty;
                                                }
                                            }
                                        }

                                        // The threshold and multiplyQty follow the same rule as
                                        // the other shared-BuyQty branches.
                                        if (totalQty < promo.BuyQty)
                                        {
                                            IsOkProduct = false;
                                        }
                                        else
                                        {
                                            IsOkProduct = true;
                                            if (promo.Multipliable)
                                            {
                                                multiplyQty = (int)(totalQty / promo.BuyQty);
                                            }
                                            else
                                            {
                                                multiplyQty = 1;
                                            }
                                        }


                                        if (IsOkProduct)
                                        {
                                            // The bundle counter limits the fixed amount across
                                            // matching entries to multiplyQty bundles.
                                            decimal countApplyDiscountedItem = 0;
                                            foreach (var bp in promo.BuyProducts)
                                            {
                                                if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductId == bp.ProductId)
                                                {
                                                    bool useIt = false;
                                                    if (bp.VariantId > 0)
                                                    {
                                                        if (orderItem.ProductVariantId == bp.VariantId)
                                                        {
                                                            useIt = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        useIt = true;
                                                    }
                                                    if (useIt)
                                                    {
                                                        // Unlike the other sections, the rate is copied to
                                                        // the line only after the new amount is compared
                                                        // with the amount already on it. If the line already
                                                        // holds a larger DiscountAmount, including one left
                                                        // from before this call, this entry is skipped with
                                                        // continue. Across two matching entries, the larger
                                                        // result stays.
                                                        if (discountVoucher.DiscountRate > 0)
                                                        {
                                                            decimal discAmount = discountVoucher.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                            if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                            {
                                                                discAmount = promo.MaxDiscountAmount;
                                                            }
                                                            if(orderItem.DiscountAmount > discAmount)
                                                            {
                                                                continue;
                                                            }
                                                            orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                            orderItem.DiscountAmount = discAmount;                                                            
                                                        }
                                                        else
                                                        {
                                                            // countApplyDiscountedItem grows before the
                                                            // comparison with the existing amount. An entry
                                                            // skipped by continue therefore still uses up part
                                                            // of multiplyQty for the entries after it.
                                                            decimal discAmount = 0;
                                                            decimal promoQty = promo.BuyQty == 0 ? 1 : promo.BuyQty;
                                                            decimal countItemPros = (orderItem.Qty / promoQty);
                                                            if ((multiplyQty - (countApplyDiscountedItem + countItemPros)) < 0)
                                                            {
                                                                countItemPros = multiplyQty - countApplyDiscountedItem;
                                                            }

                                                            countApplyDiscountedItem += countItemPros;

                                                            if (countItemPros > 0)
                                                            {
                                                                discAmount = discountVoucher.DiscountAmount * countItemPros;
                                                            }

                                                            if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                            {
                                                                discAmount = promo.MaxDiscountAmount;
                                                            }
                                                            if (orderItem.DiscountAmount > discAmount)
                                                            {
                                                                continue;
                                                            }

                                                            orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                            orderItem.DiscountAmount = discAmount;
                                                        }

                                                        // A positive discount is recorded and the line
                                                        // saved, as in the other sections.
                                                        if (orderItem.DiscountAmount > 0)
                                                        {
                                                            orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                            SalesOrderItemExtra soiExtra = null;
                                                            if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                            {
                                                                soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                            }
                                                            else
                                                            {
                                                                soiExtra = new SalesOrderItemExtra();
                                                            }

                                                            soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                            soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                            soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                            orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                            orderItem.Update(conn);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In the per-product Qty branch, the IsBuyCombination test
                                        // again counts only this line. It passes only when this
                                        // line meets the Qty of every listed entry whose Qty is
                                        // above zero.
                                        bool isQtyOk = true;
                                        if (promo.IsBuyCombination)
                                        {
                                            foreach (var bp in promo.BuyProducts)
                                            {
                                                decimal totalQty = 0;
                                                if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductId == bp.ProductId)
                                                {
                                                    if (bp.VariantId > 0)
                                                    {
                                                        if (orderItem.ProductVariantId == bp.VariantId)
                                                        {
                                                            totalQty += orderItem.Qty;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        totalQty += orderItem.Qty;
                                                    }
                                                }
                                                if (totalQty < bp.Qty && promo.IsBuyCombination)
                                                {
                                                    isQtyOk = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if(isQtyOk)
                                        {
                                            foreach (var bp in promo.BuyProducts)
                                            {
                                                // totalQty is this line's Qty when the entry matches
                                                // its product and variant, and 0 otherwise.
                                                // IsOkProduct keeps only the last entry's outcome.
                                                decimal totalQty = 0;
                                                if (orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductId == bp.ProductId)
                                                {
                                                    if (bp.VariantId > 0)
                                                    {
                                                        if (orderItem.ProductVariantId == bp.VariantId)
                                                        {
                                                            totalQty += orderItem.Qty;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        totalQty += orderItem.Qty;
                                                    }
                                                }

                                                if (totalQty < bp.Qty)
                                                {
                                                    IsOkProduct = false;
                                                }
                                                else
                                                {
                                                    IsOkProduct = true;
                                                    multiplyQty = 0;
                                                    if (promo.Multipliable)
                                                    {
                                                        decimal pq = bp.Qty;
                                                        if (pq == 0)
                                                        {
                                                            pq = 1;
                                                        }
                                                        // When Multipliable, multiplyQty is how many whole
                                                        // times the entry's Qty fits in the line, with 0
                                                        // treated as 1.
                                                        int mq = (int)(totalQty / pq);
                                                        if (multiplyQty == 0 || (!promo.IsBuyCombination && mq > multiplyQty) || (promo.IsBuyCombination && mq < multiplyQty))
                                                        {
                                                            multiplyQty = mq;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multiplyQty = 1;
                                                    }
                                                }

                                                // The discount is applied only when this pass met
                                                // the entry's Qty and the line matches the entry's
                                                // product.
                                                if (IsOkProduct && orderItem.ProductComboId == 0 && orderItem.ProductId > 1 && orderItem.ProductId == bp.ProductId)
                                                {
                                                    bool useIt = false;
                                                    if (bp.VariantId > 0)
                                                    {
                                                        if (orderItem.ProductVariantId == bp.VariantId)
                                                        {
                                                            // For an entry with Qty above 1, the total across
                                                            // the order is checked as well. Qty is summed over
                                                            // ActiveOrderItems with the entry's variant id, and
                                                            // the discount is given only if that total reaches
                                                            // the entry's Qty. An entry Qty of 1 or below needs
                                                            // no such check.
                                                            if(bp.Qty > 1)
                                                            {
                                                                decimal ttlQty = 0;
                                                                foreach(var soi in salesOrder.ActiveOrderItems)
                                                                {
                                                                    if(soi.ProductVariantId == bp.VariantId)
                                                                    {
                                                                        ttlQty += soi.Qty;
                                                                    }
                                                                }
                                                                if(ttlQty >= bp.Qty)
                                                                {
                                                                    useIt = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                useIt = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Without a variant on the entry, the total across
                                                        // the order is summed over ActiveOrderItems with the
                                                        // same ProductId instead.
                                                        if (bp.Qty > 1)
                                                        {
                                                            decimal ttlQty = 0;
                                                            foreach (var soi in salesOrder.ActiveOrderItems)
                                                            {
                                                                if (soi.ProductId == bp.ProductId)
                                                                {
                                                                    ttlQty += soi.Qty;
                                                                }
                                                            }
                                                            if (ttlQty >= bp.Qty)
                                                            {
                                                                useIt = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            useIt = true;
                                                        }
                                                    }
                                                    if (useIt)
                                                    {
                                                        orderItem.DiscountRate = discountVoucher.DiscountRate;
                                                        if (discountVoucher.DiscountRate > 0)
                                                        {
                                                            decimal discAmount = orderItem.DiscountRate * (orderItem.Qty * orderItem.Price);
                                                            if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                            {
                                                                discAmount = promo.MaxDiscountAmount;
                                                            }
                                                            orderItem.DiscountAmount = discAmount;
                                                        }
                                                        else
                                                        {
                                                            decimal discAmount = 0;
                                                            // The fixed amount is paid per full multiple of the
                                                            // entry's Qty in this line. Qty 6 with entry Qty 3
                                                            // gives 2 × DiscountAmount when Multipliable and 1 ×
                                                            // otherwise, before the cap.
                                                            decimal promoQty = bp.Qty == 0 ? 1 : bp.Qty;
                                                            int modQty = (int)(orderItem.Qty / promoQty);
                                                            if (modQty >= 1)
                                                            {
                                                                if (!promo.Multipliable)
                                                                {
                                                                    modQty = 1;
                                                                }
                                                                discAmount = discountVoucher.DiscountAmount * modQty;
                                                            }

                                                            if (promo.MaxDiscountAmount > 0 && discAmount > promo.MaxDiscountAmount)
                                                            {
                                                                discAmount = promo.MaxDiscountAmount;
                                                            }
                                                            orderItem.DiscountAmount = discAmount;
                                                        }


                                                        // A positive discount is recorded and the line
                                                        // saved, as in the other sections.
                                                        if (orderItem.DiscountAmount > 0)
                                                        {
                                                            orderItem.Amount = (orderItem.Qty * (orderItem.Price + orderItem.AddonPrice)) - orderItem.DiscountAmount;

                                                            SalesOrderItemExtra soiExtra = null;
                                                            if (orderItem.Extra != null && orderItem.Extra.Length > 0)
                                                            {
                                                                soiExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(orderItem.Extra);
                                                            }
                                                            else
                                                            {
                                                                soiExtra = new SalesOrderItemExtra();
                                                            }

                                                            soiExtra.DiscountVoucherId = discountVoucher.Id;
                                                            soiExtra.DiscountVoucherCode = discountVoucher.Code;
                                                            soiExtra.DiscountVoucherName = discountVoucher.Title;

                                                            orderItem.Extra = JsonConvert.SerializeObject(soiExtra);

                                                            orderItem.Update(conn);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }                                   
                                }
                                else
                                {
                                    // With no products listed either, the promo names no targets,
                                    // and no discount is written to the line.
                                    IsOkProduct = true;
                                }
                                // isValid is not returned. The caller sees the outcome only
                                // through the line's DiscountAmount, Amount and Extra.
                                isValid = IsOkProduct;
                            }

                            
                        }
                    }
                }


            }
            catch (Exception)
            {
                // Any exception ends the method with null instead of the line, so a caller must
                // check for null before using the result.
                return null;
            }
            // This is the same object that was passed in, changed in place. It carries a discount
            // only if one of the sections wrote one.
            return orderItem;
        }
    }
}
