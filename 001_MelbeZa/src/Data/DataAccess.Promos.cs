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
        /// Recomputes the automatic (non-line-item) promotions of one order and returns the same
        /// SalesOrder instance. Each active promo is tested in turn; a passing promo becomes the
        /// applied one only when none is applied yet or, for the same store and a different promo,
        /// its value is higher. Any exception is logged and swallowed, so the order comes back with
        /// whatever state had been written before the failure.
        /// </summary>
        private SalesOrder RecalculatePromos(SQLiteConnection conn, Store store, string deviceId, SalesOrder salesOrder)
        {
            List<DiscountVoucher> discountVoucherPromos = this.GetActiveDiscountVoucherPromos(store.Id);
            try
            {
                int ojekOnlineId = this.GetOjekOnlineId(salesOrder);
                List<SalesOrderItem> collection = new List<SalesOrderItem>();
                DiscountVoucher discountVoucher1 = (DiscountVoucher)null;
                DiscountVoucher discountVoucher2 = (DiscountVoucher)null;
                decimal num1 = 0M;
                decimal num2 = 0M;
                SalesOrderItemExtra salesOrderItemExtra = new SalesOrderItemExtra();
                salesOrder.ResetDiscount();
                salesOrder.ResetDiscountItems(conn, discountVoucherPromos);
                foreach (DiscountVoucher discountVoucher3 in discountVoucherPromos)
                {
                    collection = new List<SalesOrderItem>();
                    bool flag1 = true;
                    // A missing or empty Extra is treated as a default object so the checks below
                    // never see null from this path.
                    DiscountVoucherExtra discountVoucherExtra = discountVoucher3.Extra == null || discountVoucher3.Extra.Length <= 0 ? new DiscountVoucherExtra() : JsonConvert.DeserializeObject<DiscountVoucherExtra>(discountVoucher3.Extra);
                    // Walk-in orders (CustomerId 0) pass only if the promo is for all customers or
                    // its customer type list is exactly "0".
                    if (!discountVoucher3.ValidForAllCustomers && salesOrder.CustomerId == 0L && (discountVoucher3.ValidCustomerTypeIds == null || discountVoucher3.ValidCustomerTypeIds != "0"))
                        flag1 = false;
                    // Orders from an online delivery partner without a customer record are never
                    // eligible.
                    if (ojekOnlineId > 0 && salesOrder.CustomerId == 0L)
                        flag1 = false;
                    if (flag1)
                    {
                        // From here eligibility must be re-proven by a matching customer type; the
                        // previous result only gates whether this check runs.
                        flag1 = false;
                        if (discountVoucher3.ValidCustomerTypeIds != null && discountVoucher3.ValidCustomerTypeIds.Length > 0)
                        {
                            foreach (string str in discountVoucher3.ValidCustomerTypeIds.Split(','))
                            {
                                // Convert.ToInt64 throws on a non-numeric entry, which aborts the
                                // whole recalculation through the outer catch.
                                if (salesOrder.CustomerTypeId == Convert.ToInt64(str.Trim()))
                                {
                                    flag1 = true;
                                    break;
                                }
                            }
                        }
                    }
                    // Falls back to an explicit customer list; a promo with neither customer nor
                    // type lists is open to everyone.
                    if (!flag1 && (ojekOnlineId <= 0 || salesOrder.CustomerId != 0L))
                    {
                        flag1 = false;
                        if (discountVoucher3.ValidCustomerIds != null && discountVoucher3.ValidCustomerIds.Length > 0)
                        {
                            foreach (string str in discountVoucher3.ValidCustomerIds.Split(','))
                            {
                                if (salesOrder.CustomerId == Convert.ToInt64(str.Trim()))
                                {
                                    flag1 = true;
                                    break;
                                }
                            }
                        }
                        else
                            flag1 = discountVoucher3.ValidForAllCustomers || (discountVoucher3.ValidCustomerIds == null || discountVoucher3.ValidCustomerIds.Length == 0) && (discountVoucher3.ValidCustomerTypeIds == null || discountVoucher3.ValidCustomerTypeIds.Length == 0);
                    }
                    // Compares against active order items, including deposit lines, unlike the
                    // later DA/FI check.
                    if ((Decimal)salesOrder.ActiveOrderItems.Sum<SalesOrderItem>((Func<SalesOrderItem, Decimal>)(x => x.Amount)) < discountVoucher3.MinOrderAmount)
                        flag1 = false;
                    if (flag1)
                    {
                        string str1 = "";
                        if (discountVoucherExtra.UseDineIn)
                            str1 = str1 + "DINEIN" + "|";
                        if (discountVoucherExtra.UseDelivery)
                            str1 = str1 + "DELIVERY" + "|";
                        if (discountVoucherExtra.UseTakeAway)
                            str1 = str1 + "TAKEAWAY" + "|";
                        if (discountVoucherExtra.UseReservation)
                            str1 = str1 + "RESERVATION" + "|";
                        // With no order type ticked, the remark is not checked at all. Otherwise a
                        // remark naming a type not in the list disqualifies; hyphens, underscores
                        // and spaces are stripped so "Dine-In" matches DINEIN.
                        if (!str1.Equals(""))
                        {
                            // Remark must be non-null here or Regex.Replace throws.
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("DINEIN") && !str1.Contains("DINEIN"))
                                flag1 = false;
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("DELIVERY") && !str1.Contains("DELIVERY"))
                                flag1 = false;
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("TAKEAWAY") && !str1.Contains("TAKEAWAY"))
                                flag1 = false;
                            if (Regex.Replace(salesOrder.Remark, "[-_ ]", string.Empty).ToUpper().Contains("RESERVATION") && !str1.Contains("RESERVATION"))
                                flag1 = false;
                        }
                    }
                    bool flag2 = true;
                    // flag2 ends true only when none of the listed variants (entries shaped
                    // "x|variantId") is on the order. It feeds only the reset check at the end.
                    if (discountVoucherExtra != null && !string.IsNullOrEmpty(discountVoucherExtra.ValidProductVariantIds))
                    {
                        foreach (string str1 in discountVoucherExtra.ValidProductVariantIds.Split(','))
                        {
                            bool flag3 = false;
                            string[] strArray = str1.Split('|');
                            if (((IEnumerable<string>)strArray).Count<string>() > 1)
                            {
                                foreach (SalesOrderItem orderItem in salesOrder.OrderItems)
                                {
                                    if (orderItem.HasVariant)
                                    {
                                        // Only the part after the first '|' is compared, as text
                                        // against the variant Id.
                                        flag3 = orderItem.ProductVariantId.ToString().Equals(strArray[1].Trim());
                                        if (flag3)
                                            break;
                                    }
                                }
                            }
                            if (flag3)
                            {
                                flag2 = false;
                                break;
                            }
                        }
                    }
                    else
                        flag2 = false;
                    bool flag4 = true;
                    // flag4 ends true when some item's brand is not in ValidBrandIds. For a combo,
                    // one off-brand component makes the whole combo fail. Like flag2, it only
                    // affects the final reset.
                    if (discountVoucherExtra != null && discountVoucherExtra.ValidForAllBrands != 1)
                    {
                        bool flag3 = true;
                        foreach (SalesOrderItem orderItem in salesOrder.OrderItems)
                        {
                            if (orderItem.ProductId > 0L)
                            {
                                Product productById = Instance.GetProductById(orderItem.ProductId);
                                bool flag5 = false;
                                ProductExtra productExtra = productById == null || productById.Extra == null || productById.Extra.Length <= 0 ? (ProductExtra)null : JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                if (productExtra != null && productExtra.BrandId > 0L && discountVoucherExtra.ValidBrandIds != null && discountVoucherExtra.ValidBrandIds.Length > 0)
                                {
                                    foreach (string str1 in discountVoucherExtra.ValidBrandIds.Split(','))
                                    {
                                        if (productExtra.BrandId == Convert.ToInt64(str1.Trim()))
                                        {
                                            flag5 = true;
                                            break;
                                        }
                                    }
                                }
                                flag3 &= flag5;
                            }
                            else if (orderItem.ProductComboId > 0L)
                            {
                                ProductCombo productComboById = Instance.GetProductComboById(orderItem.ProductComboId);
                                // A null combo from GetProductComboById would throw here and end
                                // the recalculation.
                                List<ProductComboItem> productComboItemList = productComboById.Items == null || productComboById.Items.Length <= 0 ? new List<ProductComboItem>() : JsonConvert.DeserializeObject<List<ProductComboItem>>(productComboById.Items);
                                foreach (ProductComboItem productComboItem in productComboItemList)
                                {
                                    Product productById = Instance.GetProductById(productComboItem.ProductId);
                                    bool flag5 = false;
                                    ProductExtra productExtra = productById == null || productById.Extra == null || productById.Extra.Length <= 0 ? (ProductExtra)null : JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                    if (productExtra != null && productExtra.BrandId > 0L && discountVoucherExtra.ValidBrandIds != null && discountVoucherExtra.ValidBrandIds.Length > 0)
                                    {
                                        foreach (string str1 in discountVoucherExtra.ValidBrandIds.Split(','))
                                        {
                                            flag5 = productExtra.BrandId == Convert.ToInt64(str1.Trim());
                                            if (flag5)
                                                break;
                                        }
                                    }
                                    flag3 &= flag5;
                                    if (!flag5)
                                        break;
                                }
                            }
                            if (!flag3)
                                break;
                        }
                        flag4 = !flag3;
                    }
                    else
                        flag4 = false;
                    DiscountPromo discountPromo = discountVoucherExtra?.PromoDeserialize;
                    // Line-item promos are skipped entirely; only order-level promos are handled
                    // here.
                    if (discountPromo != null && !discountPromo.ApplyLineItem)
                    {
                        if (flag1 && discountPromo.ValidDays != null && discountPromo.ValidDays.Length > 0)
                        {
                            flag1 = false;
                            foreach (string str1 in discountPromo.ValidDays.Split(','))
                            {
                                // Day numbers follow DayOfWeek, where 0 is Sunday.
                                if (str1.Length > 0 && (DayOfWeek)Convert.ToInt16(str1) == salesOrder.OrderTime.DayOfWeek)
                                {
                                    flag1 = true;
                                    break;
                                }
                            }
                            if (!flag1)
                            {
                                flag2 = false;
                                flag4 = false;
                            }
                        }
                        if (flag1)
                        {
                            // Start and end times must be "H:M:S"; fewer parts throw
                            // IndexOutOfRange.
                            string[] strArray1 = discountPromo.StartTime.Split(':');
                            string[] strArray2 = discountPromo.EndTime.Split(':');
                            DateTime dateTime1 = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, (int)Convert.ToInt16(strArray1[0]), (int)Convert.ToInt16(strArray1[1]), (int)Convert.ToInt16(strArray1[2]));
                            DateTime dateTime2 = new DateTime(salesOrder.OrderTime.Year, salesOrder.OrderTime.Month, salesOrder.OrderTime.Day, (int)Convert.ToInt16(strArray2[0]), (int)Convert.ToInt16(strArray2[1]), (int)Convert.ToInt16(strArray2[2]));
                            // An end time earlier than the start time marks a window crossing
                            // midnight. Only TimeOfDay is compared below, and such a window
                            // matches from the start time onward or up to the end time.
                            if (dateTime2 < dateTime1)
                                dateTime1 = dateTime1.AddDays(-1.0);
                            TimeSpan timeOfDay = DateTime.Now.TimeOfDay;
                            // Uses the current clock, not the order time, so recalculating an old
                            // order judges it by now.
                            if (!(dateTime2.TimeOfDay < dateTime1.TimeOfDay ? dateTime1.TimeOfDay <= timeOfDay || timeOfDay <= dateTime2.TimeOfDay : dateTime1.TimeOfDay <= timeOfDay && timeOfDay <= dateTime2.TimeOfDay))
                            {
                                flag1 = false;
                                flag2 = false;
                                flag4 = false;
                            }
                        }
                        // num3 is the number of times the buy condition is met; num5 is the amount
                        // of the qualifying items.
                        int num3 = 0;
                        bool flag3 = false;
                        Decimal num5 = 0M;
                        if (flag1)
                        {
                            bool flag5 = false;
                            // Buy conditions are tried in priority order: product groups, combos,
                            // brands, products, then all products. flag3/flag7 ensure that once a
                            // kind is configured, later kinds are ignored.
                            if (discountPromo.BuyProductGroups != null && discountPromo.BuyProductGroups.Count > 0)
                            {
                                flag3 = true;
                                // With BuyQty set, quantities across all listed targets are
                                // pooled: 5 items with BuyQty 2 and multipliable gives num3 = 2.
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal num6 = 0M;
                                    foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            // ProductId > 1 excludes ids 0 and 1, and combo lines
                                            // are not counted as group items.
                                            if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && (long)activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                            {
                                                num6 += activeOrderItem.Qty;
                                                num5 += activeOrderItem.Amount;
                                            }
                                        }
                                    }
                                    if (num6 < discountPromo.BuyQty)
                                    {
                                        flag5 = false;
                                    }
                                    else
                                    {
                                        flag5 = true;
                                        num3 = discountPromo.Multipliable ? (int)(num6 / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool flag6 = true;
                                    // Combination mode first requires every listed target to reach
                                    // its own Qty before any counting.
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                    num6 += activeOrderItem.Qty;
                                            }
                                            // Without this pre-check num5 would include amounts
                                            // from groups that were never checked.
                                            if (num6 < productGroup.Qty && discountPromo.IsBuyCombination)
                                            {
                                                flag6 = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (flag6)
                                    {
                                        foreach (DiscountPromoBuyProductGroup productGroup in discountPromo.BuyProductGroups)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductGroupId == productGroup.ProductGroupId)
                                                {
                                                    num6 += activeOrderItem.Qty;
                                                    num5 += activeOrderItem.Amount;
                                                }
                                            }
                                            if (num6 >= productGroup.Qty)
                                            {
                                                flag5 = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal num7 = productGroup.Qty;
                                                    // Zero per-target quantity is treated as 1 to avoid
                                                    // dividing by zero.
                                                    if (num7 == 0M)
                                                        num7 = 1M;
                                                    int num8 = (int)(num6 / num7);
                                                    // In combination mode the lowest multiple among
                                                    // targets wins (all must be met); otherwise the
                                                    // highest multiple.
                                                    if (num3 == 0 || !discountPromo.IsBuyCombination && num8 > num3 || discountPromo.IsBuyCombination && num8 < num3)
                                                        num3 = num8;
                                                }
                                                else
                                                    num3 = 1;
                                                // Except for DQ, counting stops at the first
                                                // satisfied group, so num5 holds only amounts up to
                                                // that group.
                                                if (!discountVoucher3.Code.Equals("DQ"))
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                flag5 = true;
                            }
                            flag1 = flag5;
                        }
                        bool flag7 = false;
                        if (flag1 && !flag3)
                        {
                            bool flag8 = false;
                            if (discountPromo.BuyProductCombos != null && discountPromo.BuyProductCombos.Count > 0)
                            {
                                flag7 = true;
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal num6 = 0M;
                                    foreach (DiscountPromoBuyProductCombo promoBuyProductCombo in discountPromo.BuyProductCombos)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == promoBuyProductCombo.ProductComboId)
                                            {
                                                num6 += activeOrderItem.Qty;
                                                num5 += activeOrderItem.Amount;
                                            }
                                        }
                                    }
                                    if (num6 < discountPromo.BuyQty)
                                    {
                                        flag8 = false;
                                    }
                                    else
                                    {
                                        flag8 = true;
                                        num3 = discountPromo.Multipliable ? (int)(num6 / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool flag5 = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyProductCombo promoBuyProductCombo in discountPromo.BuyProductCombos)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == promoBuyProductCombo.ProductComboId)
                                                    num6 += activeOrderItem.Qty;
                                            }
                                            if (num6 < promoBuyProductCombo.Qty && discountPromo.IsBuyCombination)
                                            {
                                                flag5 = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (flag5)
                                    {
                                        foreach (DiscountPromoBuyProductCombo promoBuyProductCombo in discountPromo.BuyProductCombos)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId > 1L && activeOrderItem.ProductComboId == promoBuyProductCombo.ProductComboId)
                                                {
                                                    num6 += activeOrderItem.Qty;
                                                    num5 += activeOrderItem.Amount;
                                                }
                                            }
                                            if (num6 >= promoBuyProductCombo.Qty)
                                            {
                                                flag8 = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal num7 = promoBuyProductCombo.Qty;
                                                    if (num7 == 0M)
                                                        num7 = 1M;
                                                    int num8 = (int)(num6 / num7);
                                                    // Unlike the group block, the loop always stops at
                                                    // the first satisfied combo, so in combination mode
                                                    // only the first combo's multiple is used.
                                                    if (num3 != 0 && (discountPromo.IsBuyCombination || num8 <= num3) && (!discountPromo.IsBuyCombination || num8 >= num3))
                                                        break;
                                                    num3 = num8;
                                                    break;
                                                }
                                                num3 = 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                flag8 = true;
                            flag1 = flag8;
                        }
                        if (flag1 && !flag3 && !flag7)
                        {
                            bool flag8 = false;
                            if (discountPromo.BuyBrands != null && discountPromo.BuyBrands.Count > 0)
                            {
                                flag7 = true;
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal num6 = 0M;
                                    foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L)
                                            {
                                                Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                {
                                                    ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                    if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                    {
                                                        num6 += activeOrderItem.Qty;
                                                        num5 += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (num6 < discountPromo.BuyQty)
                                    {
                                        flag8 = false;
                                    }
                                    else
                                    {
                                        flag8 = true;
                                        num3 = discountPromo.Multipliable ? (int)(num6 / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool flag5 = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                // Here ProductId is not filtered, so lookups may run
                                                // for combo lines with id 0.
                                                Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                {
                                                    ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                    if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                        num6 += activeOrderItem.Qty;
                                                }
                                            }
                                            if (num6 < buyBrand.Qty && discountPromo.IsBuyCombination)
                                            {
                                                flag5 = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (flag5)
                                    {
                                        foreach (DiscountPromoBuyBrand buyBrand in discountPromo.BuyBrands)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                Product productById = this.GetProductById(activeOrderItem.ProductId);
                                                if (productById != null && productById.Extra != null && productById.Extra.Length > 0)
                                                {
                                                    ProductExtra productExtra = JsonConvert.DeserializeObject<ProductExtra>(productById.Extra);
                                                    if (productExtra != null && productExtra.BrandId == buyBrand.BrandId)
                                                    {
                                                        num6 += activeOrderItem.Qty;
                                                        num5 += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                            if (num6 >= buyBrand.Qty)
                                            {
                                                flag8 = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal num7 = buyBrand.Qty;
                                                    if (num7 == 0M)
                                                        num7 = 1M;
                                                    int num8 = (int)(num6 / num7);
                                                    if (num3 != 0 && (discountPromo.IsBuyCombination || num8 <= num3) && (!discountPromo.IsBuyCombination || num8 >= num3))
                                                        break;
                                                    num3 = num8;
                                                    break;
                                                }
                                                num3 = 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                flag8 = true;
                            flag1 = flag8;
                        }
                        if (flag1 && !flag3 && !flag7)
                        {
                            bool flag8 = false;
                            if (discountPromo.BuyProducts != null && discountPromo.BuyProducts.Count > 0)
                            {
                                flag7 = true;
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal num6 = 0M;
                                    foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                    {
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            // A buy product with VariantId 0 matches any variant
                                            // of that product.
                                            if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                            {
                                                if (buyProduct.VariantId > 0L)
                                                {
                                                    if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                    {
                                                        num6 += activeOrderItem.Qty;
                                                        num5 += activeOrderItem.Amount;
                                                    }
                                                }
                                                else
                                                {
                                                    num6 += activeOrderItem.Qty;
                                                    num5 += activeOrderItem.Amount;
                                                }
                                            }
                                        }
                                    }
                                    if (num6 < discountPromo.BuyQty)
                                    {
                                        flag8 = false;
                                    }
                                    else
                                    {
                                        flag8 = true;
                                        num3 = discountPromo.Multipliable ? (int)(num6 / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool flag5 = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                {
                                                    if (buyProduct.VariantId > 0L)
                                                    {
                                                        if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                            num6 += activeOrderItem.Qty;
                                                    }
                                                    else
                                                        num6 += activeOrderItem.Qty;
                                                }
                                            }
                                            if (num6 < buyProduct.Qty && discountPromo.IsBuyCombination)
                                            {
                                                flag5 = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (flag5)
                                    {
                                        foreach (DiscountPromoBuyProduct buyProduct in discountPromo.BuyProducts)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductComboId == 0L && activeOrderItem.ProductId > 1L && activeOrderItem.ProductId == buyProduct.ProductId)
                                                {
                                                    if (buyProduct.VariantId > 0L)
                                                    {
                                                        if (activeOrderItem.ProductVariantId == buyProduct.VariantId)
                                                        {
                                                            num6 += activeOrderItem.Qty;
                                                            num5 += activeOrderItem.Amount;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        num6 += activeOrderItem.Qty;
                                                        num5 += activeOrderItem.Amount;
                                                    }
                                                }
                                            }
                                            if (num6 >= buyProduct.Qty)
                                            {
                                                flag8 = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal num7 = buyProduct.Qty;
                                                    if (num7 == 0M)
                                                        num7 = 1M;
                                                    int num8 = (int)(num6 / num7);
                                                    if (num3 != 0 && (discountPromo.IsBuyCombination || num8 <= num3) && (!discountPromo.IsBuyCombination || num8 >= num3))
                                                        break;
                                                    num3 = num8;
                                                    break;
                                                }
                                                num3 = 1;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                                flag8 = true;
                            flag1 = flag8;
                        }
                        if (flag1 && !flag3 && !flag7)
                        {
                            bool flag8 = false;
                            // Counts every product and combo line; in the FI/DA block num5
                            // accumulates in both passes, so it may be doubled there before DA/FI
                            // overwrite it.
                            if (discountVoucher3.ValidForAllProducts)
                            {
                                if (discountVoucher3.Code.Equals("DQ") || discountVoucher3.Code.Equals("BX"))
                                {
                                    if (discountPromo.BuyQty > 0M)
                                    {
                                        Decimal num6 = 0M;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                            {
                                                num6 += activeOrderItem.Qty;
                                                num5 += activeOrderItem.Amount;
                                            }
                                        }
                                        if (num6 < discountPromo.BuyQty)
                                        {
                                            flag8 = false;
                                        }
                                        else
                                        {
                                            flag8 = true;
                                            num3 = discountPromo.Multipliable ? (int)(num6 / discountPromo.BuyQty) : 1;
                                        }
                                    }
                                    else
                                    {
                                        bool flag5 = true;
                                        if (discountPromo.IsBuyCombination)
                                        {
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                                {
                                                    num6 += activeOrderItem.Qty;
                                                    num5 += activeOrderItem.Amount;
                                                }
                                            }
                                            if (num6 < discountPromo.BuyQty && discountPromo.IsBuyCombination)
                                                flag5 = false;
                                        }
                                        if (flag5)
                                        {
                                            num5 = 0M;
                                            Decimal num6 = 0M;
                                            foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                            {
                                                if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                                {
                                                    num6 += activeOrderItem.Qty;
                                                    num5 += activeOrderItem.Amount;
                                                }
                                            }
                                            if (num6 >= discountPromo.BuyQty)
                                            {
                                                flag8 = true;
                                                if (discountPromo.Multipliable)
                                                {
                                                    Decimal num7 = discountPromo.BuyQty;
                                                    if (num7 == 0M)
                                                        num7 = 1M;
                                                    int num8 = (int)(num6 / num7);
                                                    if (num3 == 0 || (!discountPromo.IsBuyCombination && num8 > num3 || discountPromo.IsBuyCombination && num8 < num3))
                                                        num3 = num8;
                                                }
                                                else
                                                    num3 = 1;
                                            }
                                        }
                                    }
                                }
                            }
                            // This block sits outside the ValidForAllProducts check, so FI and DA
                            // are counted even when that flag is off.
                            if (discountVoucher3.Code.Equals("FI") || discountVoucher3.Code.Equals("DA"))
                            {
                                if (discountPromo.BuyQty > 0M)
                                {
                                    Decimal num6 = 0M;
                                    foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                    {
                                        if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                        {
                                            num6 += activeOrderItem.Qty;
                                            num5 += activeOrderItem.Amount;
                                        }
                                    }
                                    if (num6 < discountPromo.BuyQty)
                                    {
                                        flag8 = false;
                                    }
                                    else
                                    {
                                        flag8 = true;
                                        num3 = discountPromo.Multipliable ? (int)(num6 / discountPromo.BuyQty) : 1;
                                    }
                                }
                                else
                                {
                                    bool flag5 = true;
                                    if (discountPromo.IsBuyCombination)
                                    {
                                        Decimal num6 = 0M;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                            {
                                                num6 += activeOrderItem.Qty;
                                                num5 += activeOrderItem.Amount;
                                            }
                                        }
                                        if (num6 < discountPromo.BuyQty && discountPromo.IsBuyCombination)
                                            flag5 = false;
                                    }
                                    if (flag5)
                                    {
                                        Decimal num6 = 0M;
                                        foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                        {
                                            if (activeOrderItem.ProductId > 1L || activeOrderItem.ProductComboId > 0L)
                                            {
                                                num6 += activeOrderItem.Qty;
                                                num5 += activeOrderItem.Amount;
                                            }
                                        }
                                        if (num6 >= discountPromo.BuyQty)
                                        {
                                            flag8 = true;
                                            if (discountPromo.Multipliable)
                                            {
                                                Decimal num7 = discountPromo.BuyQty;
                                                if (num7 == 0M)
                                                    num7 = 1M;
                                                int num8 = (int)(num6 / num7);
                                                if (num3 == 0 || (!discountPromo.IsBuyCombination && num8 > num3 || discountPromo.IsBuyCombination && num8 < num3))
                                                    num3 = num8;
                                            }
                                            else
                                                num3 = 1;
                                        }
                                    }
                                }
                            }
                            flag1 = flag8;
                        }
                        if (discountVoucher3.Code.Equals("DA") || discountVoucher3.Code.Equals("FI"))
                        {
                            // For DA and FI the qualifying amount is replaced by the whole active
                            // order excluding deposits, overriding anything the buy-condition
                            // blocks added to num5.
                            num5 = salesOrder.ActiveOrderItemsExcludeDeposit.Sum<SalesOrderItem>((Func<SalesOrderItem, Decimal>)(x => x.Amount));
                            // An order with nothing chargeable stops the whole recalculation here
                            // and returns immediately, so later promos in the list are not
                            // evaluated at all.
                            if (num5 == 0M)
                                return salesOrder;
                            // Multiples of MinOrderAmount define how often a multipliable promo
                            // applies: 250,000 with a minimum of 100,000 gives num3 = 2 (integer
                            // truncation). A zero minimum is handled first to avoid dividing by
                            // zero.
                            if (num5 < discountVoucher3.MinOrderAmount)
                                flag1 = false;
                            else if (discountVoucher3.MinOrderAmount == 0M)
                                num3 = 1;
                            else if (discountPromo.Multipliable)
                                num3 = (int)(num5 / discountVoucher3.MinOrderAmount);
                            else
                                num3 = 1;
                        }
                        if (flag1 && discountVoucher3.Code.Equals("BX"))
                        {
                            foreach (DiscountPromoFreeProduct freeProduct in discountPromo.FreeProducts)
                            {
                                bool flag8 = false;
                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                {
                                    // Free items created earlier by this promo are tagged with
                                    // ProductComboId = -Id. They are soft-deleted here so a
                                    // recalculation replaces them instead of adding another copy.
                                    if (activeOrderItem.ProductComboId == -1L * discountVoucher3.Id && freeProduct.ProductId == activeOrderItem.ProductId && (freeProduct.VariantId == 0L || freeProduct.VariantId == activeOrderItem.ProductVariantId))
                                    {
                                        activeOrderItem.Deleted = true;
                                        activeOrderItem.UpdatedAt = DateTime.Now;
                                        activeOrderItem.SoftDelete(conn);
                                    }
                                }
                                // flag8 is never set inside the loop above, so a fresh free item
                                // is always created for each free product after the old ones are
                                // removed.
                                if (!flag8)
                                {
                                    Product productById = this.GetProductById(freeProduct.ProductId);
                                    if (productById != null)
                                    {
                                        ProductVariant productVariant = (ProductVariant)null;
                                        if (productById.HasVariant)
                                        {
                                            if (freeProduct.VariantId > 0L)
                                                productVariant = this.GetProductVariantById(freeProduct.VariantId);
                                            // When the configured variant is missing or not given,
                                            // the first active variant is used so a product that
                                            // requires a variant still gets one.
                                            if (productVariant == null)
                                            {
                                                List<ProductVariant> productVariantList = this.GetActiveProductVariants(productById.Id);
                                                if (productVariantList != null && productVariantList.Count > 0)
                                                    productVariant = productVariantList[0];
                                            }
                                        }
                                        SalesOrderItem salesOrderItem = this.InstantiateOrderItemByProduct(store, deviceId, productById, productVariant);
                                        salesOrderItem.SalesOrderId = salesOrder.Id;
                                        // The negative promo Id marks the line as generated by
                                        // this promo; this is what the removal loop above and
                                        // ResetDiscountItems rely on to find it again.
                                        salesOrderItem.ProductComboId = -1L * discountVoucher3.Id;
                                        salesOrderItem.OriginalPrice = salesOrderItem.Price;
                                        salesOrderItem.Price = 0M;
                                        // Free quantity scales with how often the buy condition
                                        // was met: num3 = 2 and freeProduct.Qty = 1 gives 2 free
                                        // items at price 0.
                                        salesOrderItem.Qty = (Decimal)num3 * freeProduct.Qty;
                                        salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                                        salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                                        salesOrderItem.Note = discountVoucher3.Title + string.Format(" @{0}", (object)NumberFormat.ToString(productById.SellPrice));
                                        // The same Extra object is reused for every generated
                                        // item; it is serialized immediately so each item stores
                                        // the values current at this moment.
                                        salesOrderItemExtra.DiscountVoucherCode = discountVoucher3.Code;
                                        salesOrderItemExtra.DiscountVoucherData = discountVoucher3;
                                        salesOrderItemExtra.DiscountVoucherName = discountVoucher3.Title;
                                        salesOrderItemExtra.DiscountVoucherId = discountVoucher3.Id;
                                        salesOrderItem.Extra = JsonConvert.SerializeObject((object)salesOrderItemExtra);
                                        collection.Add(salesOrderItem);
                                        discountVoucher2 = discountVoucher3;
                                        // The promo's value for comparison is the shelf value of
                                        // the free goods. Only the last free product's value is
                                        // kept, since num2 is overwritten for each.
                                        num2 = salesOrderItem.Qty * productById.SellPrice;
                                    }
                                }
                            }
                        }
                        if (flag1 && discountVoucher3.Code.Equals("FI"))
                        {
                            foreach (DiscountPromoFreeProduct freeProduct in discountPromo.FreeProducts)
                            {
                                bool flag8 = false;
                                foreach (SalesOrderItem activeOrderItem in salesOrder.ActiveOrderItems)
                                {
                                    if (activeOrderItem.ProductComboId == -1L * discountVoucher3.Id && freeProduct.ProductId == activeOrderItem.ProductId && (freeProduct.VariantId == 0L || freeProduct.VariantId == activeOrderItem.ProductVariantId))
                                    {
                                        activeOrderItem.Deleted = true;
                                        activeOrderItem.UpdatedAt = DateTime.Now;
                                        activeOrderItem.SoftDelete(conn);
                                    }
                                }
                                if (!flag8)
                                {
                                    Product productById = this.GetProductById(freeProduct.ProductId);
                                    if (productById != null)
                                    {
                                        ProductVariant productVariant = (ProductVariant)null;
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
                                        SalesOrderItem salesOrderItem = this.InstantiateOrderItemByProduct(store, deviceId, productById, productVariant);
                                        salesOrderItem.SalesOrderId = salesOrder.Id;
                                        salesOrderItem.ProductComboId = -1L * discountVoucher3.Id;
                                        salesOrderItem.OriginalPrice = salesOrderItem.Price;
                                        salesOrderItem.Price = 0M;
                                        salesOrderItem.Qty = (Decimal)num3 * freeProduct.Qty;
                                        salesOrderItem.Amount = salesOrderItem.Qty * salesOrderItem.Price;
                                        salesOrderItem.TotalWeight = salesOrderItem.Qty * salesOrderItem.Weight;
                                        salesOrderItem.Note = discountVoucher3.Title + string.Format(" @{0}", (object)NumberFormat.ToString(productById.SellPrice));
                                        salesOrderItemExtra.DiscountVoucherCode = discountVoucher3.Code;
                                        salesOrderItemExtra.DiscountVoucherData = discountVoucher3;
                                        salesOrderItemExtra.DiscountVoucherName = discountVoucher3.Title;
                                        salesOrderItemExtra.DiscountVoucherId = discountVoucher3.Id;
                                        salesOrderItem.Extra = JsonConvert.SerializeObject((object)salesOrderItemExtra);
                                        collection.Add(salesOrderItem);
                                        discountVoucher2 = discountVoucher3;
                                        num2 = salesOrderItem.Qty * productById.SellPrice;
                                    }
                                }
                            }
                        }
                        if (flag1)
                        {
                            if (discountVoucher3.Code.Equals("DA") || discountVoucher3.Code.Equals("DQ"))
                            {
                                Decimal num6 = 0M;
                                if (discountVoucher3.DiscountRate > 0M)
                                {
                                    // DiscountRate is used as a multiplier on the qualifying
                                    // amount, so it is a fraction: a rate of 0.1 on num5 = 200,000
                                    // gives 20,000.
                                    num6 = discountVoucher3.DiscountRate * num5;
                                }
                                else
                                {
                                    if (num3 == 0)
                                        num3 = 1;
                                    // With no rate, the fixed amount is multiplied by the number
                                    // of times the buy condition was met. Example: num3 = 3 and
                                    // DiscountAmount = 5,000 gives 15,000, before the caps below.
                                    num6 = (Decimal)num3 * discountVoucher3.DiscountAmount;
                                }
                                // The promo cap applies first, then the discount is never allowed
                                // above the qualifying amount num5, so the order is never
                                // discounted below zero on that basis.
                                if (discountPromo.MaxDiscountAmount > 0M && num6 > discountPromo.MaxDiscountAmount)
                                    num6 = discountPromo.MaxDiscountAmount;
                                if (num6 > num5)
                                    num6 = num5;
                                // A null collection is the signal below that this is an
                                // order-level discount rather than free items, so it must be set
                                // to null here.
                                collection = (List<SalesOrderItem>)null;
                                discountVoucher2 = discountVoucher3;
                                num2 = num6;
                            }
                            if (flag1)
                            {
                                bool flag8 = discountVoucher1 == null;
                                bool flag5;
                                // Replacement rule: a later promo only displaces the current one
                                // when it belongs to the same store, is a different promo, and its
                                // value num2 is strictly greater than num1. A tie keeps the
                                // earlier promo, so list order from GetActiveDiscountVoucherPromos
                                // decides ties.
                                int num6 = (flag5 = discountVoucher1 != null && discountVoucher1.StoreId == discountVoucher3.StoreId && (discountVoucher1.Id != discountVoucher3.Id && num1 < num2)) ? 1 : 0;
                                if (num6 != 0 || flag8)
                                {
                                    // Clearing again before applying is needed because the
                                    // previous winner's discount or free items may already be on
                                    // the order; without it two promos would stack.
                                    salesOrder.ResetDiscount();
                                    salesOrder.ResetDiscountItems(conn, discountVoucherPromos);
                                    if (collection != null)
                                    {
                                        // Free items are saved one by one and appended to
                                        // OrderItems, so they become visible to the checks of
                                        // later promos in this same loop.
                                        foreach (SalesOrderItem salesOrderItem in collection)
                                        {
                                            salesOrderItem.Save(conn);
                                            salesOrder.OrderItems.Add(salesOrderItem);
                                        }
                                    }
                                    else
                                    {
                                        salesOrder.DiscountRate = 0M;
                                        salesOrder.DiscountAmount = num2;
                                        salesOrder.DiscountVoucherId = discountVoucher3.Id;
                                        salesOrder.DiscountVoucherCode = discountVoucher3.Code;
                                        salesOrder.DiscountName = discountVoucher3.Title;
                                        salesOrder.Update(conn);
                                    }
                                    discountVoucher1 = discountVoucher2;
                                    num1 = num2;
                                }
                            }
                        }
                    }
                    // A promo that failed while recorded as the current order discount clears the
                    // order discount and ends the loop, so promos after it in the list are not
                    // evaluated.
                    if (!flag1 && !flag2 && (!flag4 && salesOrder.DiscountVoucherId == discountVoucher3.Id))
                    {
                        salesOrder.DiscountRate = 0M;
                        salesOrder.DiscountAmount = 0M;
                        salesOrder.DiscountVoucherId = 0L;
                        salesOrder.DiscountVoucherCode = "";
                        salesOrder.DiscountName = "";
                        salesOrder.Update(conn);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller gets the order as partly updated.
                MyTextLog.WriteError(ex);
            }
            return salesOrder;
        }
    }
}
