/*
 * Recomputes a sales order's totals from its active items and the store settings, then writes the
 * items and the order back through the given SQLite connection. RecalculateSalesOrder and
 * RecalculateSalesOrderManualServiceCharge follow the same path. They decide point eligibility
 * through ValidateEarnedLoyaltyPoints, walk the items once to sum amounts, weight, non-taxable and
 * point-qualifying totals, then derive discount, points, service charge, tax, total and rounding
 * in that order, because each step reads values set by the one before. Settings come both from the
 * passed store and from static Store members. The remaining methods look up a per-order markup for
 * items and add-ons in JSON held in product Extra fields, keyed by an id derived from the order's
 * Remark.
 */
using System;
using System.Windows;
using MelbeZa.Helper;
using System.Linq;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.Media;
using System.Printing;
using System.Drawing.Printing;
using System.Net.Sockets;
using MelbeZa.Model;
using MelbeZa.Data;
using MessagingToolkit.QRCode.Codec;
using System.Data.SQLite;
using MelbeZa.Model.db;
using Dapper;

namespace MelbeZa.Data
{
    public partial class DataAccess
    {
        /// <summary>
        /// Decides whether the order may earn points at all. The outer test passes when a customer
        /// is attached, the store has WithLpoint set and no points were redeemed, or whenever the
        /// static Store.IsEarnPointOnRedeem is set. With no customer type list, any order with a
        /// customer id above zero qualifies. Otherwise the order's CustomerTypeId must equal one
        /// entry of the comma-separated list, so "2,5" accepts types 2 and 5. A non-numeric entry
        /// makes Convert.ToInt64 throw, and nothing here catches it.
        /// </summary>
        private bool ValidateEarnedLoyaltyPoints(Store store, MelbeZa.Model.db.SalesOrder salesOrder)
        {
            if((salesOrder.CustomerId > 0 && store.WithLpoint && salesOrder.RedeemedPoints == 0) || (Store.IsEarnPointOnRedeem))
            {
                if(store.LpointValidCustomerTypeIds == null || store.LpointValidCustomerTypeIds.Length == 0)
                {
                    if(salesOrder.CustomerId > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                foreach (string customerTypeId in store.LpointValidCustomerTypeIds.Split(','))
                {
                    if(Convert.ToInt64(customerTypeId) == salesOrder.CustomerTypeId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Recalculates an order where the service charge depends on PriceServiceChargeIncluded and
        /// excludes items flagged NonServiceCharge. Each item is written during the loop, before
        /// the order totals are known, and the order is written last. Both writes go through conn.
        /// </summary>
        private MelbeZa.Model.db.SalesOrder RecalculateSalesOrder(SQLiteConnection conn, Store store, MelbeZa.Model.db.SalesOrder salesOrder)
        {
            decimal orderAmount = 0;
            decimal orderTaxableAmount = 0;
            decimal earnedPoints = 0;
            // Sum of item amounts that count toward earning by order amount. It is only added to
            // when earning is valid and Store.LpointEarnByOrderAmount is set.
            decimal qualifiedEarningPointsOrderAmount = 0;
            decimal totalWeight = 0;
            // Amounts of items whose product or combo Extra JSON flags them NonTaxable or
            // NonServiceCharge. These are later subtracted from the tax and service charge bases.
            decimal orderNonTaxAmount = 0;
            decimal orderNonServiceChargeAmount = 0;
            
            bool isValidEarnPoint = ValidateEarnedLoyaltyPoints(store, salesOrder);
            foreach (var orderItem in salesOrder.ActiveOrderItems)
            {
                // An item with ProductId 1 and a variant id above zero turns earning off for this
                // item, for every later item and for the order-level step after the loop. Items
                // already processed keep the qualifying amounts and points they were given.
                if(orderItem.ProductId == 1 && orderItem.ProductVariantId > 0)
                {
                    isValidEarnPoint = false;
                }

                orderAmount += orderItem.Amount;
                // Adds each item's DiscountAmount back onto its Amount. This sum is the tax base
                // when TaxBeforeDisc is set.
                orderTaxableAmount += orderItem.Amount + orderItem.DiscountAmount;
                totalWeight += orderItem.TotalWeight;

                // Reset first, so an item that matches none of the point lookups below ends with
                // zero points rather than a stale value.
                orderItem.LoyaltyPoints = 0;
                // Ids above 1 are looked up as products. Lower ids fall to the combo branch below.
                if (orderItem.ProductId > 1)
                {
                    var product = GetProductById(orderItem.ProductId);
                    if(product != null && product.Extra != null && product.Extra.Length > 0)
                    {
                        var productAdditionalInfo = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                        // The flags are compared with 1, so any other value leaves the item in
                        // both bases. Malformed Extra JSON throws out of this method.
                        if(productAdditionalInfo.NonTaxable == 1)
                        {
                            orderNonTaxAmount += orderItem.Amount;
                        }
                        if (productAdditionalInfo.NonServiceCharge == 1)
                        {
                            orderNonServiceChargeAmount += orderItem.Amount;
                        }    
                    }

                    // In order-amount mode with selective earning, only items whose variant, or
                    // whose product when there is no variant, has LoyaltyPoints above zero count.
                    // Without selective earning every item here counts.
                    if (isValidEarnPoint && Store.LpointEarnByOrderAmount)
                    {
                        if (Store.LpointEarnSelective)
                        {
                            if (orderItem.ProductVariantId > 0)
                            {
                                var productVariant = GetProductVariantById(orderItem.ProductVariantId);
                                if (productVariant != null && productVariant.LoyaltyPoints > 0)
                                {
                                    qualifiedEarningPointsOrderAmount += orderItem.Amount;
                                }
                            }
                            else
                            {
                                if (product != null && product.LoyaltyPoints > 0)
                                {
                                    qualifiedEarningPointsOrderAmount += orderItem.Amount;
                                }
                            }
                        }
                        else
                        {
                            qualifiedEarningPointsOrderAmount += orderItem.Amount;
                        }
                    }
                }
                else if (orderItem.ProductId != 1 || orderItem.ProductVariantId != 0) //Bukan Non Member or Custom product
                {
                    // Reached for ProductId 0 or below, or for ProductId 1 with a nonzero variant
                    // id. ProductId 1 with variant 0 skips both lookups. The item is looked up as
                    // a combo through ProductComboId.
                    var product = GetProductComboById(orderItem.ProductComboId);
                    if (product != null && product.Extra != null && product.Extra.Length > 0)
                    {
                        var productAdditionalInfo = JsonConvert.DeserializeObject<ProductComboExtra>(product.Extra);
                        if (productAdditionalInfo.NonTaxable == 1)
                        {
                            orderNonTaxAmount += orderItem.Amount;
                        }
                        if (productAdditionalInfo.NonServiceCharge == 1)
                        {
                            orderNonServiceChargeAmount += orderItem.Amount;
                        }
                    }

                    if (isValidEarnPoint && Store.LpointEarnByOrderAmount)
                    {
                        if (Store.LpointEarnSelective)
                        {
                            if (product != null && product.LoyaltyPoints > 0)
                            {
                                qualifiedEarningPointsOrderAmount += orderItem.Amount;
                            }
                        }
                        else
                        {
                            qualifiedEarningPointsOrderAmount += orderItem.Amount;
                        }
                    }
                }

                // In per-item mode the item's points come from its variant when it has one,
                // otherwise from its product. When ProductId is 1 or less and ProductComboId is
                // above zero, they come from its combo.
                if (isValidEarnPoint && !Store.LpointEarnByOrderAmount)
                {
                    if (orderItem.ProductId > 1)
                    {
                        if (orderItem.ProductVariantId > 0)
                        {
                            var productVariant = GetProductVariantById(orderItem.ProductVariantId);
                            if (productVariant != null)
                            {
                                orderItem.LoyaltyPoints = productVariant.LoyaltyPoints;
                            }
                        }
                        else
                        {
                            var product = GetProductById(orderItem.ProductId);
                            if (product != null)
                            {
                                orderItem.LoyaltyPoints = product.LoyaltyPoints;
                            }
                        }
                    }
                    else if (orderItem.ProductComboId > 0)
                    {
                        var product = GetProductComboById(orderItem.ProductComboId);
                        if(product != null)
                        {
                            orderItem.LoyaltyPoints = product.LoyaltyPoints;
                        }
                    }
                }
                
                // Qty 3 with 5 points each gives TotalLoyaltyPoints 15. In order-amount mode
                // LoyaltyPoints stays zero, so this adds nothing to earnedPoints.
                orderItem.TotalLoyaltyPoints = orderItem.Qty * orderItem.LoyaltyPoints;
                orderItem.UpdatedAt = DateTime.Now;
                orderItem.Update(conn);
                earnedPoints += orderItem.TotalLoyaltyPoints;
            }

            //Order Amount minus discount, minus rupiah redeem
            salesOrder.OrderAmount = orderAmount - salesOrder.RedeemedAmount;
            // OrderAmount is item amounts minus RedeemedAmount, e.g. 120,000 − 20,000 = 100,000.
            salesOrder.TotalWeight = totalWeight;

            // A positive DiscountRate replaces any stored DiscountAmount with rate × OrderAmount,
            // so 0.1 on 100,000 gives 10,000. With a zero rate the stored amount is kept, and the
            // cap below stops it from exceeding OrderAmount.
            if (salesOrder.DiscountRate > 0)
            {
                salesOrder.DiscountAmount = salesOrder.DiscountRate * salesOrder.OrderAmount;
            }
            if (salesOrder.OrderAmount < salesOrder.DiscountAmount)
            {
                salesOrder.DiscountAmount = salesOrder.OrderAmount;
            }

            // The order discount is taken off the qualifying amount before the threshold test.
            // With spend amount 50,000, 2 points and 175,000 qualifying, a multipliable store gets
            // (int)3.5 = 3 multiples and 6 points; otherwise it gets 2. This replaces
            // earnedPoints, which stays zero below the threshold.
            if(isValidEarnPoint && Store.LpointEarnByOrderAmount)
            {
                if(salesOrder.DiscountAmount > 0)
                {
                    qualifiedEarningPointsOrderAmount -= salesOrder.DiscountAmount;
                }

                if(Store.LpointEarnSpendAmount > 0 && Store.LpointEarnPoints > 0 && qualifiedEarningPointsOrderAmount >= Store.LpointEarnSpendAmount)
                {
                    int multiple = 1;
                    if(Store.LpointEarnMultipliable)
                    {
                        multiple = (int)(qualifiedEarningPointsOrderAmount / Store.LpointEarnSpendAmount);
                    }
                    earnedPoints = multiple * Store.LpointEarnPoints;
                }
            }

            salesOrder.EarnedPoints = earnedPoints;
            // With 40 beginning, 6 earned and 10 redeemed, BalancePoints is 36.
            salesOrder.BalancePoints = salesOrder.BeginningPoints + salesOrder.EarnedPoints - salesOrder.RedeemedPoints;
            

            // TaxBeforeDisc also picks the service charge base. It is either the gross item
            // subtotal Qty × (Price + AddonPrice) or OrderAmount after the order discount, and
            // both subtract NonServiceCharge amounts. When prices include the charge or the rate
            // is zero, the charge is zero.
            if (!store.PriceServiceChargeIncluded && salesOrder.ServiceChargeRate > 0)
            {
                if(Store.TaxBeforeDisc)
                {
                    decimal subTotalServiceChargeAmount = salesOrder.ActiveOrderItems.Sum(x => x.Qty * (x.Price + x.AddonPrice));
                    salesOrder.ServiceChargeAmount = salesOrder.ServiceChargeRate * (subTotalServiceChargeAmount - orderNonServiceChargeAmount);
                }
                else
                {
                    salesOrder.ServiceChargeAmount = salesOrder.ServiceChargeRate * (salesOrder.OrderAmount - salesOrder.DiscountAmount - orderNonServiceChargeAmount);
                }
            }
            else
            {
                salesOrder.ServiceChargeAmount = 0;
            }

            // Rates are multiplied directly, so they are fractions. Take TaxRate 0.1,
            // ServiceChargeRate 0.05, OrderAmount 100,000, DiscountAmount 10,000, nothing excluded
            // and both flags off. Service charge is 0.05 × 90,000 = 4,500, tax is 0.1 × (100,000 +
            // 4,500 − 10,000) = 9,450 and the total is 103,950 before rounding.
            if (salesOrder.TaxRate > 0)
            {
                // A non-taxable service charge stays out of the base, which is either the gross
                // item sum or OrderAmount after discount.
                if(Store.ServiceChargeNonTaxable)
                {
                    if(Store.TaxBeforeDisc)
                    {
                        salesOrder.TaxAmount = salesOrder.TaxRate * (orderTaxableAmount - orderNonTaxAmount);
                    }
                    else
                    {
                        salesOrder.TaxAmount = salesOrder.TaxRate * (salesOrder.OrderAmount - salesOrder.DiscountAmount - orderNonTaxAmount);
                    }
                }
                else
                {
                    if (Store.TaxBeforeDisc)
                    {
                        // The non-taxable amount is capped at the base so that only the service
                        // charge can remain taxable. The capped value is what gets stored in Extra
                        // later.
                        if(orderTaxableAmount < orderNonTaxAmount)
                        {
                            orderNonTaxAmount = orderTaxableAmount;
                        }
                        salesOrder.TaxAmount = salesOrder.TaxRate * (orderTaxableAmount + salesOrder.ServiceChargeAmount - orderNonTaxAmount);
                    }
                    else
                    {
                        if(salesOrder.OrderAmount - salesOrder.DiscountAmount < orderNonTaxAmount)
                        {
                            orderNonTaxAmount = salesOrder.OrderAmount - salesOrder.DiscountAmount;
                        }
                        salesOrder.TaxAmount = salesOrder.TaxRate * (salesOrder.OrderAmount + salesOrder.ServiceChargeAmount - salesOrder.DiscountAmount - orderNonTaxAmount);
                    }
                }

                // Any negative result, for example from non-taxable amounts larger than the base
                // in the branch above, becomes zero.
                if (salesOrder.TaxAmount < 0)
                {
                    salesOrder.TaxAmount = 0;
                }
            }
            else
            {
                salesOrder.TaxAmount = 0;
            }

            var onlineTransFeeAmt = salesOrder.OnlineTransFeeAmount;
            // OnlineTransFeeAmount and ShippingCost are added as stored, and the discount is
            // subtracted once here.
            salesOrder.TotalAmount = salesOrder.OrderAmount + salesOrder.ServiceChargeAmount + salesOrder.TaxAmount + salesOrder.ShippingCost - salesOrder.DiscountAmount + onlineTransFeeAmt;
            // Stays zero when no rounding branch below applies.
            salesOrder.RoundedAmount = 0;

            // For these four remarks, when the store's FoodDeliveryWithRounding is false, only the
            // fraction is dropped. The (long) cast truncates toward zero, so 12,345.67 becomes
            // 12,345 with RoundedAmount 0.67. PaymentChargeAmount is added after rounding and is
            // not rounded itself.
            if (store.FoodDeliveryWithRounding == false && salesOrder.Remark != null &&
                (salesOrder.Remark.Equals("GOFOOD") ||
                 salesOrder.Remark.Equals("GRABFOOD") ||
                 salesOrder.Remark.Equals("SHOPEEFOOD") ||
                 salesOrder.Remark.Equals("TRAVELOKA-EATS")))
            {
                decimal roundingValue = 1;

                decimal roundedTotalAmount = roundingValue * (long)((long)salesOrder.TotalAmount / roundingValue);
                salesOrder.RoundedAmount = salesOrder.TotalAmount - roundedTotalAmount; //Bisa negatif atau positif
                salesOrder.TotalAmount = roundedTotalAmount + salesOrder.PaymentChargeAmount;
            }
            else
            {
                // A positive CurrencyRounding rounds down to a multiple. With 100, 12,345.67
                // truncates to 12,345, 123.45 truncates to 123, and the result is 12,300 with
                // RoundedAmount 45.67. A zero CurrencyRounding leaves TotalAmount unrounded and
                // adds no PaymentChargeAmount.
                if (store.CurrencyRounding > 0)
                {
                    decimal roundingValue = 1;
                    roundingValue = store.CurrencyRounding;

                    //Bulatkan dgn kelipatan x
                    decimal roundedTotalAmount = roundingValue * (long)((long)salesOrder.TotalAmount / roundingValue);
                    salesOrder.RoundedAmount = salesOrder.TotalAmount - roundedTotalAmount; //Bisa negatif atau positif
                    salesOrder.TotalAmount = roundedTotalAmount + salesOrder.PaymentChargeAmount;
                }
                else if (store.CurrencyRounding < 0) // round up
                {
                    // Take CurrencyRounding −100 and RoundDownLess 50. For 12,345 the ceiling
                    // gives 12,400, and the excess over the lower multiple is 100 + (12,345 −
                    // 12,400) = 45. Since 45 ≤ 50 it drops to 12,300 with RoundedAmount 45. At
                    // 12,360 the excess is 60, so it keeps 12,400 and RoundedAmount is −40.
                    decimal roundUpValue = 1;
                    roundUpValue = store.CurrencyRounding * (-1);
                    decimal roundedTotalAmount = Math.Ceiling(salesOrder.TotalAmount / roundUpValue) * roundUpValue;

                    // Nilai di bawah N rupiah, rounddown
                    decimal roundDownLess = store.RoundDownLess;
                    if ((roundUpValue + (salesOrder.TotalAmount - roundedTotalAmount)) <= roundDownLess)
                    {
                        roundedTotalAmount = roundUpValue * (long)((long)salesOrder.TotalAmount / roundUpValue);
                    }

                    salesOrder.RoundedAmount = salesOrder.TotalAmount - roundedTotalAmount; //Bisa negatif atau positif
                    salesOrder.TotalAmount = roundedTotalAmount + salesOrder.PaymentChargeAmount;
                }
            }
            


            // Stored Extra JSON is read back so other SalesOrderExtra properties keep their
            // values. NonTaxAmount is only overwritten when positive, so an older value remains if
            // this order now has none.
            var additionalOrderInfo = new SalesOrderExtra();
            if (salesOrder.Extra != null && salesOrder.Extra.Length > 0)
            {
                additionalOrderInfo = JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra);
            }
            else
            {
                additionalOrderInfo = new SalesOrderExtra();
            }

            if (orderNonTaxAmount > 0)
            {
                additionalOrderInfo.NonTaxAmount = orderNonTaxAmount;
            }
            if (store.IsTax11_12)
            {
                additionalOrderInfo.IsTax1112 = true;
            }
            else
            {
                additionalOrderInfo.IsTax1112 = false;
            }
            // Serialized back before the single order update, so Extra and the new totals are
            // written together.
            salesOrder.Extra = JsonConvert.SerializeObject(additionalOrderInfo);
            salesOrder.UpdatedAt = DateTime.Now;
            salesOrder.Update(conn);
            
            return salesOrder;
        }

        /// <summary>
        /// Follows the same sequence as RecalculateSalesOrder, with two differences. No
        /// NonServiceCharge amounts are collected or subtracted. The service charge is computed
        /// whatever PriceServiceChargeIncluded says, so only ServiceChargeRate decides whether it
        /// is zero.
        /// </summary>
        private MelbeZa.Model.db.SalesOrder RecalculateSalesOrderManualServiceCharge(SQLiteConnection conn, Store store, MelbeZa.Model.db.SalesOrder salesOrder)
        {
            decimal orderAmount = 0;
            decimal orderTaxableAmount = 0;
            decimal earnedPoints = 0;
            decimal qualifiedEarningPointsOrderAmount = 0;
            decimal totalWeight = 0;
            decimal orderNonTaxAmount = 0;

            bool isValidEarnPoint = ValidateEarnedLoyaltyPoints(store, salesOrder);
            foreach (var orderItem in salesOrder.ActiveOrderItems)
            {
                // Same rule as the other recalculation: this turns earning off for this item,
                // later items and the order-level step.
                if (orderItem.ProductId == 1 && orderItem.ProductVariantId > 0)
                {
                    isValidEarnPoint = false;
                }

                orderAmount += orderItem.Amount;
                // Gross item base used for tax when TaxBeforeDisc is set.
                orderTaxableAmount += orderItem.Amount + orderItem.DiscountAmount;
                totalWeight += orderItem.TotalWeight;

                orderItem.LoyaltyPoints = 0;
                if (orderItem.ProductId > 1)
                {
                    var product = GetProductById(orderItem.ProductId);
                    if (product != null && product.Extra != null && product.Extra.Length > 0)
                    {
                        var productAdditionalInfo = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                        if (productAdditionalInfo.NonTaxable == 1)
                        {
                            orderNonTaxAmount += orderItem.Amount;
                        }
                    }

                    if (isValidEarnPoint && Store.LpointEarnByOrderAmount)
                    {
                        if (Store.LpointEarnSelective)
                        {
                            if (orderItem.ProductVariantId > 0)
                            {
                                var productVariant = GetProductVariantById(orderItem.ProductVariantId);
                                if (productVariant != null && productVariant.LoyaltyPoints > 0)
                                {
                                    qualifiedEarningPointsOrderAmount += orderItem.Amount;
                                }
                            }
                            else
                            {
                                if (product != null && product.LoyaltyPoints > 0)
                                {
                                    qualifiedEarningPointsOrderAmount += orderItem.Amount;
                                }
                            }
                        }
                        else
                        {
                            qualifiedEarningPointsOrderAmount += orderItem.Amount;
                        }
                    }
                }
                else if (orderItem.ProductId != 1 || orderItem.ProductVariantId != 0) //Bukan Non Member or Custom product
                {
                    // Reached for ProductId 0 or below, or for ProductId 1 with a nonzero variant.
                    // The item's ProductComboId is looked up as a combo.
                    var product = GetProductComboById(orderItem.ProductComboId);
                    if (product != null && product.Extra != null && product.Extra.Length > 0)
                    {
                        var productAdditionalInfo = JsonConvert.DeserializeObject<ProductComboExtra>(product.Extra);
                        if (productAdditionalInfo.NonTaxable == 1)
                        {
                            orderNonTaxAmount += orderItem.Amount;
                        }
                    }

                    if (isValidEarnPoint && Store.LpointEarnByOrderAmount)
                    {
                        if (Store.LpointEarnSelective)
                        {
                            if (product != null && product.LoyaltyPoints > 0)
                            {
                                qualifiedEarningPointsOrderAmount += orderItem.Amount;
                            }
                        }
                        else
                        {
                            qualifiedEarningPointsOrderAmount += orderItem.Amount;
                        }
                    }
                }

                // In per-item mode points come from the variant, the product or the combo, in that
                // order of preference.
                if (isValidEarnPoint && !Store.LpointEarnByOrderAmount)
                {
                    if (orderItem.ProductId > 1)
                    {
                        if (orderItem.ProductVariantId > 0)
                        {
                            var productVariant = GetProductVariantById(orderItem.ProductVariantId);
                            if (productVariant != null)
                            {
                                orderItem.LoyaltyPoints = productVariant.LoyaltyPoints;
                            }
                        }
                        else
                        {
                            var product = GetProductById(orderItem.ProductId);
                            if (product != null)
                            {
                                orderItem.LoyaltyPoints = product.LoyaltyPoints;
                            }
                        }
                    }
                    else if (orderItem.ProductComboId > 0)
                    {
                        var product = GetProductComboById(orderItem.ProductComboId);
                        if (product != null)
                        {
                            orderItem.LoyaltyPoints = product.LoyaltyPoints;
                        }
                    }
                }

                // Each item is written here, before the order totals are final.
                orderItem.TotalLoyaltyPoints = orderItem.Qty * orderItem.LoyaltyPoints;
                orderItem.UpdatedAt = DateTime.Now;
                orderItem.Update(conn);
                earnedPoints += orderItem.TotalLoyaltyPoints;
            }

            //Order Amount minus discount, minus rupiah redeem
            salesOrder.OrderAmount = orderAmount - salesOrder.RedeemedAmount;

            if (salesOrder.DiscountRate > 0)
            {
                salesOrder.DiscountAmount = salesOrder.DiscountRate * salesOrder.OrderAmount;
            }
            if (salesOrder.OrderAmount < salesOrder.DiscountAmount)
            {
                salesOrder.DiscountAmount = salesOrder.OrderAmount;
            }

            // The qualifying amount minus the discount is checked against LpointEarnSpendAmount,
            // as in the other recalculation.
            if (isValidEarnPoint && Store.LpointEarnByOrderAmount)
            {
                if (salesOrder.DiscountAmount > 0)
                {
                    qualifiedEarningPointsOrderAmount -= salesOrder.DiscountAmount;
                }

                if (Store.LpointEarnSpendAmount > 0 && Store.LpointEarnPoints > 0 && qualifiedEarningPointsOrderAmount >= Store.LpointEarnSpendAmount)
                {
                    int multiple = 1;
                    if (Store.LpointEarnMultipliable)
                    {
                        multiple = (int)(qualifiedEarningPointsOrderAmount / Store.LpointEarnSpendAmount);
                    }
                    earnedPoints = multiple * Store.LpointEarnPoints;
                }
            }

            salesOrder.EarnedPoints = earnedPoints;
            salesOrder.BalancePoints = salesOrder.BeginningPoints + salesOrder.EarnedPoints - salesOrder.RedeemedPoints;
            // Set after points here. Nothing between reads it, so the result matches the other
            // method.
            salesOrder.TotalWeight = totalWeight;

            // Both arms of this test compute the same formulas. A zero ServiceChargeRate still
            // yields a zero charge.
            if (!store.PriceServiceChargeIncluded && salesOrder.ServiceChargeRate > 0)
            {
                if (Store.TaxBeforeDisc)
                {
                    decimal subTotalServiceChargeAmount = salesOrder.ActiveOrderItems.Sum(x => x.Qty * (x.Price + x.AddonPrice));
                    salesOrder.ServiceChargeAmount = salesOrder.ServiceChargeRate * subTotalServiceChargeAmount;
                }
                else
                {
                    salesOrder.ServiceChargeAmount = salesOrder.ServiceChargeRate * (salesOrder.OrderAmount - salesOrder.DiscountAmount);
                }
            }
            else
            {
                if (Store.TaxBeforeDisc)
                {
                    decimal subTotalServiceChargeAmount = salesOrder.ActiveOrderItems.Sum(x => x.Qty * (x.Price + x.AddonPrice));
                    salesOrder.ServiceChargeAmount = salesOrder.ServiceChargeRate * subTotalServiceChargeAmount;
                }
                else
                {
                    salesOrder.ServiceChargeAmount = salesOrder.ServiceChargeRate * (salesOrder.OrderAmount - salesOrder.DiscountAmount);
                }
            }

            // The tax rules match the other recalculation. The service charge here has no
            // NonServiceCharge deduction, so a taxable service charge can be larger.
            if (salesOrder.TaxRate > 0)
            {
                
                if (Store.ServiceChargeNonTaxable)
                {
                    if (Store.TaxBeforeDisc)
                    {
                        salesOrder.TaxAmount = salesOrder.TaxRate * (orderTaxableAmount - orderNonTaxAmount);
                    }
                    else
                    {
                        salesOrder.TaxAmount = salesOrder.TaxRate * (salesOrder.OrderAmount - salesOrder.DiscountAmount - orderNonTaxAmount);
                    }
                }
                else
                {
                    if (Store.TaxBeforeDisc)
                    {
                        if (orderTaxableAmount < orderNonTaxAmount)
                        {
                            orderNonTaxAmount = orderTaxableAmount;
                        }
                        // The non-taxable amount has been capped at orderTaxableAmount, so the
                        // base never falls below the service charge.
                        salesOrder.TaxAmount = salesOrder.TaxRate * (orderTaxableAmount + salesOrder.ServiceChargeAmount - orderNonTaxAmount);
                    }
                    else
                    {
                        if (salesOrder.OrderAmount - salesOrder.DiscountAmount < orderNonTaxAmount)
                        {
                            orderNonTaxAmount = salesOrder.OrderAmount - salesOrder.DiscountAmount;
                        }
                        salesOrder.TaxAmount = salesOrder.TaxRate * (salesOrder.OrderAmount + salesOrder.ServiceChargeAmount - salesOrder.DiscountAmount - orderNonTaxAmount);
                    }
                }

                if (salesOrder.TaxAmount < 0)
                {
                    salesOrder.TaxAmount = 0;
                }
            }
            else
            {
                salesOrder.TaxAmount = 0;
            }

            var onlineTransFeeAmt = salesOrder.OnlineTransFeeAmount;
            salesOrder.TotalAmount = salesOrder.OrderAmount + salesOrder.ServiceChargeAmount + salesOrder.TaxAmount + salesOrder.ShippingCost - salesOrder.DiscountAmount + onlineTransFeeAmt;
            salesOrder.RoundedAmount = 0;

            // For these remarks without food delivery rounding, only the fraction is dropped.
            // PaymentChargeAmount is then added unrounded.
            if (store.FoodDeliveryWithRounding == false && salesOrder.Remark != null &&
                (salesOrder.Remark.Equals("GOFOOD") ||
                 salesOrder.Remark.Equals("GRABFOOD") ||
                 salesOrder.Remark.Equals("SHOPEEFOOD") ||
                 salesOrder.Remark.Equals("TRAVELOKA-EATS")))
            {
                decimal roundingValue = 1;

                decimal roundedTotalAmount = roundingValue * (long)((long)salesOrder.TotalAmount / roundingValue);
                salesOrder.RoundedAmount = salesOrder.TotalAmount - roundedTotalAmount; //Bisa negatif atau positif
                salesOrder.TotalAmount = roundedTotalAmount + salesOrder.PaymentChargeAmount;
            }
            else
            {
                // With CurrencyRounding 500, 12,345 becomes 12,000 with RoundedAmount 345.
                if (store.CurrencyRounding > 0)
                {
                    decimal roundingValue = 1;
                    roundingValue = store.CurrencyRounding;

                    //Bulatkan dgn kelipatan x
                    decimal roundedTotalAmount = roundingValue * (long)((long)salesOrder.TotalAmount / roundingValue);
                    salesOrder.RoundedAmount = salesOrder.TotalAmount - roundedTotalAmount; //Bisa negatif atau positif
                    salesOrder.TotalAmount = roundedTotalAmount + salesOrder.PaymentChargeAmount;
                }
                else if (store.CurrencyRounding < 0) // round up
                {
                    // This is the round-up branch with the RoundDownLess fallback, the same as in
                    // RecalculateSalesOrder.
                    decimal roundUpValue = 1;
                    roundUpValue = store.CurrencyRounding * (-1);
                    decimal roundedTotalAmount = Math.Ceiling(salesOrder.TotalAmount / roundUpValue) * roundUpValue;

                    // Nilai di bawah N rupiah, rounddown
                    decimal roundDownLess = store.RoundDownLess;
                    if ((roundUpValue + (salesOrder.TotalAmount - roundedTotalAmount)) <= roundDownLess)
                    {
                        roundedTotalAmount = roundUpValue * (long)((long)salesOrder.TotalAmount / roundUpValue);
                    }

                    salesOrder.RoundedAmount = salesOrder.TotalAmount - roundedTotalAmount; //Bisa negatif atau positif
                    salesOrder.TotalAmount = roundedTotalAmount + salesOrder.PaymentChargeAmount;
                }
            }
            
            // Carries over stored SalesOrderExtra values and records NonTaxAmount, when positive,
            // and the store's IsTax11_12 setting.
            var additionalOrderInfo = new SalesOrderExtra();
            if (salesOrder.Extra != null && salesOrder.Extra.Length > 0)
            {
                additionalOrderInfo = JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra);
            }
            else
            {
                additionalOrderInfo = new SalesOrderExtra();
            }

            if (orderNonTaxAmount > 0)
            {
                additionalOrderInfo.NonTaxAmount = orderNonTaxAmount;
            }
            if (store.IsTax11_12)
            {
                additionalOrderInfo.IsTax1112 = true;
            }
            else
            {
                additionalOrderInfo.IsTax1112 = false;
            }
            salesOrder.Extra = JsonConvert.SerializeObject(additionalOrderInfo);
            salesOrder.UpdatedAt = DateTime.Now;
            salesOrder.Update(conn);

            return salesOrder;
        }

        /// <summary>
        /// Returns only the markup for one item, not the full price, and returns 0 when the remark
        /// maps to no id. The product's Extra is searched first for an entry matching the id,
        /// product id and variant; the combo is checked only when the product is null or its Extra
        /// is empty. The first match wins: a nonzero MarkingRate gives Price × rate (20,000 × 0.2 =
        /// 4,000), otherwise the fixed MarkingPrice is used. Any exception, such as malformed JSON,
        /// also returns 0.
        /// </summary>
        private decimal GetOjekOnlineMarkingPrice(MelbeZa.Model.db.SalesOrder salesOrder, MelbeZa.Model.db.SalesOrderItem orderItem, MelbeZa.Model.db.Product product, long productVariantId, MelbeZa.Model.db.ProductCombo productCombo)
        {
            try
            {
                int ojekOnlineId = GetOjekOnlineId(salesOrder);
                if (ojekOnlineId > 0)
                {
                    if (product != null && product.Extra != null && product.Extra.Length > 0)
                    {
                        var productExtra = JsonConvert.DeserializeObject<ProductExtra>(product.Extra);
                        if (productExtra.OjekOnlineMarkingPrices != null)
                        {
                            foreach (var markingPrice in productExtra.OjekOnlineMarkingPrices)
                            {
                                if (markingPrice.OjekOnlineId == ojekOnlineId &&
                                    markingPrice.ProductId == product.Id &&
                                    markingPrice.ProductVariantId == productVariantId)
                                {
                                    if (markingPrice.MarkingRate != 0)
                                    {                                        
                                        return (orderItem.Price) * markingPrice.MarkingRate;
                                    }
                                    return markingPrice.MarkingPrice;
                                }
                            }
                        }
                    }
                    else if (productCombo != null && productCombo.Extra != null && productCombo.Extra.Length > 0)
                    {
                        var comboProductExtra = JsonConvert.DeserializeObject<ProductComboExtra>(productCombo.Extra);
                        if (comboProductExtra.OjekOnlineMarkingPrices != null)
                        {
                            foreach (var markingPrice in comboProductExtra.OjekOnlineMarkingPrices)
                            {
                                if (markingPrice.OjekOnlineId == ojekOnlineId &&
                                    markingPrice.ProductComboId == productCombo.Id)
                                {
                                    if (markingPrice.MarkingRate != 0)
                                    {                                        
                                        return (orderItem.Price) * markingPrice.MarkingRate;
                                    }
                                    return markingPrice.MarkingPrice;
                                }
                            }
                        }
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Unlike the item version, returns quantity × (add-on price + markup). With Price 5,000,
        /// rate 0.1 and Qty 2 that is 2 × 5,500 = 11,000. With rate 0 and MarkingPrice 1,000 it is
        /// 12,000.
        /// </summary>
        public decimal GetOjekOnlineMarkingPriceAddon(MelbeZa.Model.db.SalesOrder salesOrder, MelbeZa.Model.db.SalesOrderItem orderItem, MelbeZa.Model.db.Product product, long productVariantId, MelbeZa.Model.db.ProductCombo productCombo, long addonId)
        {
            try
            {
                int ojekOnlineId = GetOjekOnlineId(salesOrder);
                // The add-on comes from product.ListAddOn and the quantity from the item's
                // OrderItemAddons. A null product, a missing add-on or an add-on absent from the
                // item throws here and returns 0 through the catch.
                var prodAddon = product.ListAddOn.FirstOrDefault(a => a.Id == addonId);
                var prodQty = orderItem.OrderItemAddons.FirstOrDefault(a => a.ProductAddonId == addonId).Qty;
                if (ojekOnlineId > 0)
                {
                    // The first entry matching the id is used. No match returns 0, the same as a
                    // zero id.
                    foreach (var markingPrice in prodAddon.OjekOnlineMarkingPrices)
                    {
                        if (markingPrice.OjekOnlineId == ojekOnlineId)
                        {
                            decimal prodPrice = prodAddon.Price + ((markingPrice.MarkingRate != 0) ? (prodAddon.Price * markingPrice.MarkingRate) : markingPrice.MarkingPrice);
                            return prodQty * prodPrice;
                        }
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps Remark, by exact case-sensitive comparison, to ids 1 to 4 in the order tested. Any
        /// other remark, null or empty gives 0, which both marking price methods treat as no
        /// markup.
        /// </summary>
        private int GetOjekOnlineId(MelbeZa.Model.db.SalesOrder salesOrder)
        {
            int ojekOnlineId = 0;
            if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
            {
                if (salesOrder.Remark.Equals("GOFOOD"))
                {
                    ojekOnlineId = 1;
                }
                else if (salesOrder.Remark.Equals("GRABFOOD"))
                {
                    ojekOnlineId = 2;
                }
                else if (salesOrder.Remark.Equals("SHOPEEFOOD"))
                {
                    ojekOnlineId = 3;
                }
                else if (salesOrder.Remark.Equals("TRAVELOKA-EATS"))
                {
                    ojekOnlineId = 4;
                }
            }
            return ojekOnlineId;
        }
    }
}
