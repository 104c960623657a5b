using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;

namespace MelbeZa.Model
{
    /// <summary>
    /// The closing-sales summary as rows: the Shift page and the Reports page list them, and the
    /// closing print prints them. A shift is summed for its cashier from its start to its end; a
    /// day for the whole store.
    /// </summary>
    public static class ClosingSales
    {
        public static List<ShiftBalanceListItemDTO> FromShift(Store store, ShiftBalance shift)
        {
            // An open shift runs until now.
            bool isClosed = "A".Equals(shift.Status);
            DateTime endTime = isClosed ? shift.EndTime : DateTime.Now;
            var items = new List<ShiftBalanceListItemDTO>
            {
                Header(Resources.cashier, shift.CashierName),
                Header(Resources.start, shift.StartTime.ToString("dd MMM yyyy HH:mm")),
            };
            if (isClosed) items.Add(Header(Resources.end, endTime.ToString("dd MMM yyyy HH:mm")));

            AddSales(items, store, shift.CashierId, shift.StartTime, endTime);

            items.Add(Group(Resources.cash));
            items.Add(Item(Resources.starting_cash_in_drawer, shift.CashBeginAmount));
            items.Add(Item(Resources.cash_sales, shift.CashSalesAmount));
            items.Add(Item(Resources.cash_refund, shift.CashRefundAmount));
            items.Add(Item(Resources.cash_void, shift.CashVoidAmount));
            // The cash in and out rows open their transactions.
            items.Add(new ShiftBalanceListItemDTO { Title = Resources.cash_in, Value = NumberFormat.ToString(shift.CashPayInAmount), WithSpace = true, IsCashInOut = true, Clickable = true });
            items.Add(new ShiftBalanceListItemDTO { Title = Resources.cash_out, Value = NumberFormat.ToString(shift.CashPayOutAmount), WithSpace = true, IsCashInOut = true, Clickable = true });
            if (!store.HideClosingExpectedAmount) items.Add(Summary(Resources.cash_expected, shift.CashExpectedAmount));
            if (isClosed)
            {
                items.Add(Item(Resources.cash_actual, shift.CashActualAmount));
                if (!store.HideClosingExpectedAmount) items.Add(Item(Resources.cash_difference, shift.CashDifferenceAmount));
            }

            if (shift.ShiftBalanceAdditionals != null && shift.ShiftBalanceAdditionals.Count > 0)
            {
                items.Add(Group(Resources.additionals));
                foreach (ShiftBalanceAdditional additional in shift.ShiftBalanceAdditionals)
                {
                    items.Add(Item(additional.PaymentModeName, additional.ExpectedAmount));
                }
            }

            if (!store.HideClosingExpectedAmount) items.Add(Summary(Resources.total_expected, shift.TotalExpectedAmount));
            if (isClosed)
            {
                items.Add(Item(Resources.total_actual, shift.TotalActualAmount));
                if (!store.HideClosingExpectedAmount) items.Add(Item(Resources.total_difference, shift.TotalDifferenceAmount));
            }

            AddProductsSold(items, store, shift.CashierId, shift.StartTime, endTime);
            return items;
        }

        /// <summary>
        /// The whole store's sales from startTime to endTime, both included, with each payment
        /// mode's takings.
        /// </summary>
        public static List<ShiftBalanceListItemDTO> FromDates(Store store, DateTime startTime, DateTime endTime)
        {
            var items = new List<ShiftBalanceListItemDTO>
            {
                Header(Resources.start, startTime.ToString("dd MMM yyyy HH:mm")),
                Header(Resources.end, endTime.ToString("dd MMM yyyy HH:mm")),
            };
            AddSales(items, store, 0, startTime, endTime);

            items.Add(Group(Resources.payment_mode));
            foreach (PaymentMode paymentMode in DataAccess.Instance.GetActivePaymentModes(store.Id))
            {
                decimal amount = DataAccess.Instance.GetTotalPaymentSalesByDate(store.Id, paymentMode.Id, startTime, endTime);
                if (amount != 0) items.Add(Item(paymentMode.Name, amount));
            }

            // Cash in and out are kept by day.
            decimal cashIn = 0, cashOut = 0;
            for (DateTime date = startTime.Date; date <= endTime; date = date.AddDays(1))
            {
                cashIn += DataAccess.Instance.GetTotalCashInDate(store.Id, date);
                cashOut += DataAccess.Instance.GetTotalCashOutDate(store.Id, date);
            }
            items.Add(Item(Resources.cash_in, cashIn));
            items.Add(Item(Resources.cash_out, cashOut));

            AddProductsSold(items, store, 0, startTime, endTime);
            return items;
        }

        // Receipts, the order totals and refunds: of one cashier, or of the store for userId 0.
        private static void AddSales(List<ShiftBalanceListItemDTO> items, Store store, long userId, DateTime startTime, DateTime endTime)
        {
            DataAccess db = DataAccess.Instance;
            SalesOrderSumDTO sum = userId > 0
                ? db.GetSalesOrderSummaryByUserPaymentDates(store.Id, userId, startTime, endTime)
                : db.GetSalesOrderSummaryByPaymentDates(store.Id, startTime, endTime);
            sum = sum ?? new SalesOrderSumDTO();

            items.Add(Group(Resources.sales));
            items.Add(Item(Resources.number_of_receipt, userId > 0
                ? db.CountSalesByCashierShift(store.Id, userId, startTime, endTime)
                : db.CountSalesByDates(store.Id, startTime, endTime), false));
            items.Add(Item(Resources.subtotal, sum.OrderAmount));
            items.Add(Item(Resources.discount, sum.DiscountAmount));
            // Charges that the store doesn't use stay off the summary.
            if (sum.ServiceChargeAmount != 0) items.Add(Item(Resources.service_charge, sum.ServiceChargeAmount));
            if (sum.TaxAmount != 0) items.Add(Item(Resources.tax, sum.TaxAmount));
            if (sum.ShippingCost != 0) items.Add(Item(Resources.delivery_cost, sum.ShippingCost));
            if (sum.RedeemedAmount != 0) items.Add(Item(Resources.redeemed, sum.RedeemedAmount));
            if (sum.PaymentChargeAmount != 0) items.Add(Item(Resources.payment_charge, sum.PaymentChargeAmount));
            if (sum.RoundedAmount != 0) items.Add(Item(Resources.rounding, sum.RoundedAmount));
            items.Add(Summary(Resources.total_sales, sum.TotalAmount));
            items.Add(Item(Resources.number_of_refund, userId > 0
                ? db.CountRefundByCashierShift(store.Id, userId, startTime, endTime)
                : db.CountRefundByDates(store.Id, startTime, endTime), false));
            items.Add(Item(Resources.total_refund, userId > 0
                ? db.GetTotalRefundByUserTimes(store.Id, userId, startTime, endTime)
                : db.GetTotalRefundByTimes(store.Id, startTime, endTime)));
        }

        private static void AddProductsSold(List<ShiftBalanceListItemDTO> items, Store store, long userId, DateTime startTime, DateTime endTime)
        {
            List<ProductSalesDTO> products = userId > 0
                ? DataAccess.Instance.GetProductSalesSummaryByUserPaymentDates(store.Id, userId, startTime, endTime)
                : DataAccess.Instance.GetProductSalesSummaryByPaymentDates(store.Id, startTime, endTime);
            if (products.Count == 0) return;

            items.Add(Group(Resources.product_sold_summary));
            foreach (ProductSalesDTO product in products)
            {
                string name = string.IsNullOrEmpty(product.ItemVariantName) ? product.ItemName : $"{product.ItemName} - {product.ItemVariantName}";
                items.Add(new ShiftBalanceListItemDTO { Title = $"{NumberFormat.ToString3(product.Qty)} x {name}", Value = NumberFormat.ToString(product.Amount), WithSpace = true });
            }
        }

        private static ShiftBalanceListItemDTO Header(string title, string value)
        {
            return new ShiftBalanceListItemDTO { Title = title, Value = value ?? "", IsHeader = true };
        }

        private static ShiftBalanceListItemDTO Group(string title)
        {
            return new ShiftBalanceListItemDTO { Title = title, Value = "", IsGroup = true };
        }

        private static ShiftBalanceListItemDTO Item(string title, decimal value, bool isAmount = true)
        {
            return new ShiftBalanceListItemDTO { Title = title, Value = isAmount ? NumberFormat.ToString(value) : NumberFormat.ToStringInt(value), WithSpace = true };
        }

        private static ShiftBalanceListItemDTO Summary(string title, decimal value)
        {
            return new ShiftBalanceListItemDTO { Title = title, Value = NumberFormat.ToString(value), IsSummary = true };
        }
    }
}
