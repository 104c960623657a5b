/*
 * Renders one sales order as a fixed-width text receipt directly onto the printer page passed in a
 * PrintPageEventArgs, as part of the partial Program class. The method reads the tax label and
 * column count from app settings, widens the order's own column count to at least the configured
 * value, and builds one dash rule that every copy reuses. Each copy is then drawn top to bottom
 * with a shared y position that grows by a fixed line height, using the order's column-width
 * helpers to pad left and right parts of a row. Item names go through PrintDrawingItem, which
 * takes the same y position by ref so its lines carry into the rest of the layout. Most of the
 * footer (tax, points, receipt footer) appears only when a payment mode is set, and the final y
 * position is returned to the caller.
 */
using log4net;
using Newtonsoft.Json;
using PrinterLibrary;
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;

namespace PrinterSpool
{
    partial class Program
    {
        #region PrintDrawingReceipt
        /// <summary>
        /// Draws one sales receipt onto the page in e and returns the vertical position reached
        /// after the last copy. Every copy is drawn on the same page, one below the other, because
        /// ypos is never reset between copies. Any exception is rethrown, so it leaves pd.Print()
        /// and the caller answers the client with its message.
        /// </summary>
        public static int PrintDrawingReceipt(SalesOrder salesOrder, bool isCheckOrder, int printCopies, bool isReprint, PrintPageEventArgs e)
        {
            try
            {
                string taxName = ConfigurationManager.AppSettings["TaxName"];
                // A missing setting and one holding only whitespace both count as unset, since
                // Trim() turns the latter into "" before the comparison.
                if (taxName == null || taxName.Trim() == "")
                {
                    // The resource text is the fallback label used on the tax summary row further
                    // down.
                    taxName = Properties.Resources.tax;
                }
                // Column positions are computed as character counts times charwidth, so layout
                // depends on this fixed-pitch face; fontBig is used only for the voided banner.
                Font fontBig = new Font("Lucida Sans Typewriter", 12, FontStyle.Regular);
                Font fontSmall = new Font("Lucida Sans Typewriter", 8, FontStyle.Regular);
                // lineheight is the step added to ypos for each row or blank line; charwidth
                // converts a column index into an x offset, e.g. column 13 becomes x = 104.
                int lineheight = 14, ypos = 0, charwidth = 8;
                var NumberCols = 36;
                var NumberColsStr = ConfigurationManager.AppSettings["NumberCols"];
                // An empty setting string keeps the default of 36 columns, the same as a missing
                // one.
                if (NumberColsStr != null && NumberColsStr.Length > 0)
                {
                    // Int32.Parse throws on a non-numeric setting, and the catch below rethrows
                    // it, so the job fails with that error.
                    NumberCols = Int32.Parse(NumberColsStr);
                }
                // Writes the configured width, the raw setting text and the order's incoming width
                // to the console, before the width is widened below.
                Console.WriteLine("NumberCols:"+ NumberCols + ">" + NumberColsStr + ">" + salesOrder.NumberCols);
                // The wider of the two wins and is written back onto the order, e.g. setting 32
                // with order 42 gives 42, setting 48 with order 42 gives 48. Later reads of
                // salesOrder.NumberCols in this method, such as the dash rule and every centred
                // line, see this widened value.
                salesOrder.NumberCols = Math.Max(NumberCols, salesOrder.NumberCols);
                StringBuilder sbline = new StringBuilder();
                // Built once before the copy loop, the rule is one dash per column, so a 36-column
                // receipt gets 36 dashes on every separator line of every copy.
                for (int charindex = 0; charindex < salesOrder.NumberCols; charindex++)
                {
                    sbline.Append("-");
                }
                // With printCopies at zero or below the loop body never runs and the method
                // returns 0 without drawing anything.
                for (int copyindex = 1; copyindex <= printCopies; copyindex++)
                {

                    // Only the exact status string "X" draws the banner; a null status is checked
                    // first so Equals is never called on null.
                    if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                    {
                        int voidpos = 0;
                        // The banner is centred when shorter than the width, e.g. a 6-character
                        // text on 36 columns gives (36-6)/2 = 15, x = 120; otherwise it starts at
                        // the left edge. Two line heights follow, leaving a blank row under it.
                        if (Properties.Resources.voided.Length < salesOrder.NumberCols)
                        {
                            voidpos = (salesOrder.NumberCols - Properties.Resources.voided.Length) / 2; ;
                        }
                        e.Graphics.DrawString(Properties.Resources.voided, fontBig, Brushes.Black, voidpos * charwidth, ypos);
                        ypos += lineheight;
                        ypos += lineheight;
                    }
                    if (isReprint)
                    {
                        var reprint = "(REPRINT)";
                        // Centred the same way but without a length check: "(REPRINT)" is 9
                        // characters, so 36 columns give (36-9)/2 = 13 by integer division, x =
                        // 104.
                        var reprintpos = (salesOrder.NumberCols - reprint.Length) / 2;
                        e.Graphics.DrawString(reprint, fontSmall, Brushes.Black, reprintpos * charwidth, ypos);
                        ypos += lineheight;
                    }
                    if (salesOrder.ReceiptHeader != null && salesOrder.ReceiptHeader.Length > 0)
                    {
                        // Each '\n'-separated header line is centred on its own; a line no shorter
                        // than the width stays at x = 0. A '\r' left from CRLF text stays in the
                        // line and counts toward its length.
                        string[] receiptHeaders = salesOrder.ReceiptHeader.Split('\n');
                        for (int i = 0; i < receiptHeaders.Length; i++)
                        {
                            var receiptHeader = receiptHeaders[i];
                            var headerpos = 0;
                            if (receiptHeader.Length < salesOrder.NumberCols)
                            {
                                headerpos = (salesOrder.NumberCols - receiptHeader.Length) / 2;
                            }
                            e.Graphics.DrawString(receiptHeader, fontSmall, Brushes.Black, headerpos * charwidth, ypos);
                            ypos += lineheight;
                        }
                        // One extra blank row separates the header block from the time and staff
                        // rows.
                        ypos += lineheight;
                    }
                    // Both branches draw a label row and a value row with the same left/right
                    // widths; the flag only chooses the labels and whether ServeByName or
                    // CashierName fills the right column. The time format gives a month
                    // abbreviation, two-digit day, four-digit year and 24-hour time.
                    if (isCheckOrder)
                    {
                        e.Graphics.DrawString(
                                Properties.Resources.order_time.PadRight(salesOrder.GetReceiptHeaderLeftCols())
                                + Properties.Resources.served_by.PadLeft(salesOrder.GetReceiptHeaderRightCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                        e.Graphics.DrawString(
                                salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols())
                                + salesOrder.ServeByName.PadLeft(salesOrder.GetReceiptHeaderRightCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    else
                    {
                        e.Graphics.DrawString(
                                Properties.Resources.sale_time.PadRight(salesOrder.GetReceiptHeaderLeftCols())
                                + Properties.Resources.cashier.PadLeft(salesOrder.GetReceiptHeaderRightCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                        e.Graphics.DrawString(
                                salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols())
                                + salesOrder.CashierName.PadLeft(salesOrder.GetReceiptHeaderRightCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    // Blank row after the time and staff rows.
                    ypos += lineheight;
                    // The customer line needs both a CustomerId above zero and a non-empty name;
                    // it is followed by a blank row.
                    if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                    {
                        e.Graphics.DrawString(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName), fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                        ypos += lineheight;
                    }
                    // At most one of three order-number rows is drawn, tried in order: guest count
                    // on the right, then a remark on the right when it holds none of the
                    // order-type keywords, then the number alone. HideOrderNo is tested in every
                    // branch, so when it is set none of them prints.
                    if (salesOrder.TotalGuest > 0 && !salesOrder.HideOrderNo)
                    {
                        e.Graphics.DrawString(
                                string.Format("#{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols())
                                + string.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(salesOrder.GetReceiptHeaderRightCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.HideOrderNo
                        && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY")
                        && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                    {
                        // Reached only when TotalGuest is zero or less; remarks holding any
                        // order-type keyword are left for the order-type line printed after the
                        // column headings.
                        e.Graphics.DrawString(
                                string.Format("#{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols())
                                + salesOrder.Remark.PadLeft(salesOrder.GetReceiptHeaderRightCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !salesOrder.HideOrderNo)
                    {
                        // Only the left column is padded here, so the row is just "#" and the
                        // order number.
                        e.Graphics.DrawString(
                                string.Format("#{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    // The column headings sit between two copies of the same dash rule.
                    e.Graphics.DrawString(sbline.ToString(), fontSmall, Brushes.Black, 0, ypos);
                    ypos += lineheight;
                    e.Graphics.DrawString(
                            Properties.Resources.item.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                            + Properties.Resources.amount.PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                        , fontSmall, Brushes.Black, 0, ypos);
                    ypos += lineheight;
                    e.Graphics.DrawString(sbline.ToString(), fontSmall, Brushes.Black, 0, ypos);
                    ypos += lineheight;
                    // When ActiveOrderItems is null, both the order-type line and the whole item
                    // list are skipped, leaving the header straight above the closing rule.
                    if (salesOrder.ActiveOrderItems != null)
                    {
                        if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                        {
                            // This line is printed only when the remark contains one of the listed
                            // order-type keywords, which are the same ones that kept the remark
                            // out of the order-number row.
                            if (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY")
                                || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                            {
                                // Table number takes precedence: with a keyword remark the row
                                // reads as the remark followed by the table number in brackets.
                                if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                                {
                                    if (salesOrder.Remark.Length > 0)
                                    {
                                        if (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY")
                                            || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                                        {
                                            e.Graphics.DrawString(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo), fontSmall, Brushes.Black, 0, ypos);
                                        }
                                        else
                                        {
                                            e.Graphics.DrawString(salesOrder.TableNo, fontSmall, Brushes.Black, 0, ypos);
                                        }

                                    }
                                    else
                                    {
                                        e.Graphics.DrawString(salesOrder.TableNo, fontSmall, Brushes.Black, 0, ypos);
                                    }
                                }
                                else if (salesOrder.CustomerId == 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                                {
                                    // With no table number, a name on an order whose CustomerId is
                                    // 0 is appended in brackets instead; a CustomerId above zero
                                    // already got its own customer line earlier.
                                    e.Graphics.DrawString(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.CustomerName), fontSmall, Brushes.Black, 0, ypos);
                                }
                                else
                                {
                                    e.Graphics.DrawString(salesOrder.Remark, fontSmall, Brushes.Black, 0, ypos);
                                }

                                // Two steps: one for the order-type row itself and one blank row
                                // before the first item.
                                ypos += lineheight;
                                ypos += lineheight;
                            }
                        }

                        // Items come from the order's GetReceiptOrderItems call, with
                        // IsReceiptMergeQty passed through as its argument.
                        foreach (var salesOrderItem in salesOrder.GetReceiptOrderItems(salesOrder.IsReceiptMergeQty))
                        {
                            // PrintDrawingItem receives ypos by ref, so any advance it makes moves
                            // everything after it. It is given the local NumberCols from settings,
                            // not the widened salesOrder.NumberCols. With a variant, the name row
                            // is followed by one step and the variant name drawn on its own row.
                            if (salesOrderItem.ItemVariantName != null && salesOrderItem.ItemVariantName.Length > 0)
                            {
                                PrintDrawingItem(fontSmall, ref ypos, lineheight, e, salesOrderItem.ItemName, NumberCols);
                                ypos += lineheight;
                                e.Graphics.DrawString(salesOrderItem.ItemVariantName, fontSmall, Brushes.Black, 0, ypos);
                            }
                            else
                            {
                                PrintDrawingItem(fontSmall, ref ypos, lineheight, e, salesOrderItem.ItemName, NumberCols);
                            }
                            // This step finishes whichever row was drawn last above, the variant
                            // row or the item name row.
                            ypos += lineheight;
                            if (salesOrderItem.SerialNo != null && salesOrderItem.SerialNo.Length > 0)
                            {
                                e.Graphics.DrawString(string.Format("{0} : {1}", Properties.Resources.serial_no, salesOrderItem.SerialNo), fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                            }
                            // Per-item notes are suppressed in resto mode; otherwise each
                            // '\n'-separated note line is centred like the header lines.
                            if (!salesOrder.IsRestoMode && salesOrderItem.Note != null && salesOrderItem.Note.Length > 0)
                            {
                                string[] notes = salesOrderItem.Note.Split('\n');
                                for (int i = 0; i < notes.Length; i++)
                                {
                                    var note = notes[i];
                                    var notepos = 0;
                                    if (note.Length < salesOrder.NumberCols)
                                    {
                                        notepos = (salesOrder.NumberCols - note.Length) / 2;
                                    }
                                    e.Graphics.DrawString(note, fontSmall, Brushes.Black, notepos * charwidth, ypos);
                                    ypos += lineheight;
                                }
                            }
                            // The price/qty/amount row uses three widths from the order: price
                            // right-aligned with a trailing space, "x" plus quantity left-aligned,
                            // then the amount right-aligned.
                            e.Graphics.DrawString(
                                    string.Format("{0} ", salesOrderItem.FPrice).PadLeft(salesOrder.GetReceiptItemPriceCols())
                                    + string.Format("x{0}", salesOrderItem.FQty).PadRight(salesOrder.GetReceiptItemQtyCols())
                                    + string.Format("{0}", salesOrderItem.FAmount).PadLeft(salesOrder.GetReceiptItemAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                            // Combo component lines are printed unless the order hides them, each
                            // prefixed with the component quantity formatted by
                            // NumberFormat.ToString3 and, when present, the variant in brackets.
                            if (!salesOrder.IsReceiptHideComboItems && salesOrderItem.OrderItemProducts != null && salesOrderItem.OrderItemProducts.Count > 0)
                            {
                                foreach (var salesOrderItemProduct in salesOrderItem.OrderItemProducts)
                                {
                                    if (salesOrderItemProduct.ItemVariantName != null && salesOrderItemProduct.ItemVariantName.Length > 0)
                                    {
                                        string itemLine = string.Format("{0}x {1} ({2})", NumberFormat.ToString3(salesOrderItemProduct.Qty), salesOrderItemProduct.ItemName, salesOrderItemProduct.ItemVariantName);
                                        PrintDrawingItem(fontSmall, ref ypos, lineheight, e, itemLine, NumberCols);
                                    }
                                    else
                                    {
                                        string itemLine = string.Format("{0}x {1}", NumberFormat.ToString3(salesOrderItemProduct.Qty), salesOrderItemProduct.ItemName);
                                        PrintDrawingItem(fontSmall, ref ypos, lineheight, e, itemLine, NumberCols);
                                    }
                                    ypos += lineheight;
                                }
                            }

                            // Each add-on row shows "+" and the add-on price in the price column,
                            // then the parent item's FQty with the add-on name across the combined
                            // qty and amount width; the add-on has no amount column of its own.
                            if (salesOrderItem.OrderItemAddons != null && salesOrderItem.OrderItemAddons.Count > 0)
                            {
                                foreach (var salesOrderItemAddOn in salesOrderItem.OrderItemAddons)
                                {
                                    e.Graphics.DrawString(
                                            string.Format("+{0} ", salesOrderItemAddOn.FPrice).PadLeft(salesOrder.GetReceiptItemPriceCols())
                                            + string.Format("x{0} {1}", salesOrderItem.FQty, salesOrderItemAddOn.Name).PadRight(salesOrder.GetReceiptItemQtyAmountCols())
                                        , fontSmall, Brushes.Black, 0, ypos);
                                    ypos += lineheight;
                                }
                            }
                            // The item discount row is indented four spaces. A positive rate adds
                            // the percent, so FDiscountAmount "5,000" with FDiscountPercent "10"
                            // reads "    -5,000 (10)%".
                            if (salesOrderItem.DiscountAmount > 0)
                            {
                                if (salesOrderItem.DiscountRate > 0)
                                {
                                    e.Graphics.DrawString(
                                            string.Format("    -{0} ({1})%", salesOrderItem.FDiscountAmount, salesOrderItem.FDiscountPercent)
                                        , fontSmall, Brushes.Black, 0, ypos);
                                }
                                else
                                {
                                    e.Graphics.DrawString(
                                            string.Format("    -{0}", salesOrderItem.FDiscountAmount)
                                        , fontSmall, Brushes.Black, 0, ypos);
                                }
                                ypos += lineheight;
                            }
                        }
                    }

                    e.Graphics.DrawString(sbline.ToString(), fontSmall, Brushes.Black, 0, ypos);
                    ypos += lineheight;

                    // Summary rows pair a left-padded label with a right-aligned value using the
                    // two summary widths from the order.
                    e.Graphics.DrawString(
                            Properties.Resources.subtotal.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                            + salesOrder.FOrderAmount.PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                        , fontSmall, Brushes.Black, 0, ypos);
                    ypos += lineheight;
                    // Label choice: a non-empty DiscountName wins, then "Disc." with the percent
                    // when the rate is positive, else a bare "Disc." label; the amount is always
                    // shown with a leading minus.
                    if (salesOrder.DiscountAmount > 0)
                    {
                        if (salesOrder.DiscountName != null && salesOrder.DiscountName.Length > 0)
                        {
                            e.Graphics.DrawString(
                                    salesOrder.DiscountName.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                    + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                        }
                        else
                            if (salesOrder.DiscountRate > 0)
                        {
                            e.Graphics.DrawString(
                                    string.Format("Disc. {0}%", salesOrder.FDiscountPercent).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                    + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                        }
                        else
                        {
                            e.Graphics.DrawString(
                                    "Disc. ".PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                    + string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                        }
                        ypos += lineheight;
                    }
                    // Service charge, shipping, tax and redeemed rows each print only when their
                    // amount is above zero; the tax row uses taxName resolved at the top.
                    if (salesOrder.ServiceChargeAmount > 0)
                    {
                        e.Graphics.DrawString(
                                string.Format("{0} {1}%", Properties.Resources.service_charge, salesOrder.FServiceChargePercent).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                + string.Format("{0}", salesOrder.FServiceChargeAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    if (salesOrder.ShippingCost > 0)
                    {
                        e.Graphics.DrawString(
                                Properties.Resources.shipping.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                + string.Format("{0}", salesOrder.FShippingCost).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    if (salesOrder.TaxAmount > 0)
                    {
                        e.Graphics.DrawString(
                                string.Format("{0} {1}%", taxName, salesOrder.FTaxPercent).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                + string.Format("{0}", salesOrder.FTaxAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    if (salesOrder.RedeemedAmount > 0)
                    {
                        e.Graphics.DrawString(
                                string.Format("{0} -{1} pts", Properties.Resources.redeemed, salesOrder.FRedeemedPoints).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                + string.Format("{0}", salesOrder.FRedeemedAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    // Rounding uses a not-equal test, so a negative adjustment is printed too,
                    // while zero is skipped.
                    if (salesOrder.RoundedAmount != 0)
                    {
                        e.Graphics.DrawString(
                                Properties.Resources.rounding.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                + string.Format("{0}", salesOrder.FRoundedAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    if (salesOrder.PaymentChargeAmount > 0)
                    {
                        // A configured payment charge name is preferred; an empty or null one
                        // falls back to the resource label.
                        string paymentChargeName = "";
                        if (salesOrder.PaymentChargeName != null && salesOrder.PaymentChargeName.Length > 0)
                        {
                            paymentChargeName = salesOrder.PaymentChargeName;
                        }
                        else
                        {
                            paymentChargeName = Properties.Resources.payment_charge;
                        }
                        e.Graphics.DrawString(
                               string.Format("{0} {1}%", paymentChargeName, salesOrder.FPaymentChargePercent).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                               + string.Format("{0}", salesOrder.FPaymentChargeAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                           , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                    }
                    // A blank row sets the grand total apart from the rows above it.
                    ypos += lineheight;
                    e.Graphics.DrawString(
                            Properties.Resources.grand_total.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                            + string.Format("{0} {1}", salesOrder.CurrencySymbol, salesOrder.FTotalAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                        , fontSmall, Brushes.Black, 0, ypos);
                    ypos += lineheight;
                    // Everything from here to the receipt footer needs a payment mode; with
                    // PaymentModeId zero or below only notes and shipping details are printed, in
                    // the else branch.
                    if (salesOrder.PaymentModeId > 0)
                    {
                        var paymentAmount = salesOrder.PaymentAmount;
                        // With mode id 1 and no second mode, the tendered amount is shown instead
                        // of PaymentAmount; any excess appears on the change row further down.
                        if (salesOrder.PaymentModeId == 1 && salesOrder.PaymentModeId2 == 0)
                        {
                            paymentAmount = salesOrder.TenderedAmount;
                        }
                        e.Graphics.DrawString(
                                salesOrder.PaymentModeName.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(paymentAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                            , fontSmall, Brushes.Black, 0, ypos);
                        ypos += lineheight;
                        if (salesOrder.PaymentRef != null && salesOrder.PaymentRef.Length > 0)
                        {
                            e.Graphics.DrawString(
                                    string.Format("Ref : {0}", salesOrder.PaymentRef)
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        // Only a due date after today prints; today, past dates and the default
                        // DateTime value are all skipped.
                        if (salesOrder.PaymentDueDate > DateTime.Today)
                        {
                            e.Graphics.DrawString(
                                    string.Format("{0} : {1}", Properties.Resources.payment_due_date, salesOrder.PaymentDueDate.ToString("dd MMM yyyy"))
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        // The second payment mode row and its reference follow the first, using
                        // the same label and amount widths.
                        if (salesOrder.PaymentModeId2 > 0)
                        {
                            e.Graphics.DrawString(
                                    salesOrder.PaymentModeName2.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                    + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                            if (salesOrder.PaymentRef2 != null && salesOrder.PaymentRef2.Length > 0)
                            {
                                e.Graphics.DrawString(
                                        string.Format("Ref : {0}", salesOrder.PaymentRef2)
                                    , fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                            }
                        }
                        // Each credit payment prints its mode, amount and a date row; note that
                        // the date row uses the order's PaymentDate for every entry, not a
                        // per-payment date.
                        if (salesOrder.CreditPaymentAmount > 0 && salesOrder.CreditPayments != null)
                        {
                            foreach (var creditPayment in salesOrder.CreditPayments)
                            {
                                e.Graphics.DrawString(
                                        (creditPayment.PaymentModeName).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                        + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(creditPayment.PaymentAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                    , fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                                e.Graphics.DrawString(string.Format("{0} : {1}", Properties.Resources.payment_date, salesOrder.PaymentDate.ToString("dd MMM yyyy")), fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                            }
                            // Outstanding is the order total minus the sum already paid on credit,
                            // e.g. 150000 total with 50000 paid gives 100000.
                            decimal balanceAmount = salesOrder.TotalAmount - salesOrder.CreditPaymentAmount;
                            e.Graphics.DrawString(
                                    (Properties.Resources.outstanding_amount).PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                    + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(balanceAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        // Change due prints only when positive.
                        if (salesOrder.ChangeAmount > 0)
                        {
                            e.Graphics.DrawString(
                                    Properties.Resources.change_due.PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                    + string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        //display tax info
                        bool isShowTax = true;
                        // Deposit transactions never get the tax summary block below.
                        if (salesOrder.IsDepositTransaction)
                        {
                            //deposit transaction, dont show
                            isShowTax = false;
                        }
                        // The null-conditional access yields null when ExtraDeserialize is null,
                        // which skips the tax block the same as a missing SummaryTax.
                        var summaryTax = salesOrder.ExtraDeserialize?.SummaryTax;
                        if (summaryTax != null &&
                            summaryTax.TaxRate > 0 && isShowTax)
                        {
                            ypos += lineheight;
                            // The DPP row is drawn unless the printer name contains the "[HTD]"
                            // marker; it is preceded by an extra blank row.
                            if (!(salesOrder.PrinterName.Contains("[HTD]")))
                            {
                                ypos += lineheight;
                                // Whether the printer name contains "[NOD]" is passed as a flag to
                                // GetDPP together with the tax rate and IsTax11_12.
                                String DPPTax = NumberFormat.ToString(salesOrder.GetDPP(summaryTax.TaxRate, salesOrder.PrinterName.Contains("[NOD]"), summaryTax.IsTax11_12));
                                String DPPString = "DPP".PadRight(salesOrder.GetReceiptSummaryLabelCols());
                                String DPPTaxString = String.Format("{0} {1}", salesOrder.CurrencySymbol, DPPTax).PadLeft(salesOrder.GetReceiptSummaryAmountCols());
                                e.Graphics.DrawString(
                                        DPPString + DPPTaxString
                                    , fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                            }
                            // The rate shows "12" when IsTax11_12 is set, otherwise TaxRate times
                            // 100 (0.11 becomes 11 before formatting). The empty second argument
                            // leaves two spaces after the inclusive label. The Int32 cast drops
                            // any fraction, e.g. 10909.9 becomes 10909, and throws on a value
                            // outside the int range.
                            String TaxTypeRemaks = String.Format(
                                "{0} {1} {2}% ({3} {4})"
                                , Properties.Resources.inclusive
                                , ""
                                , (summaryTax.IsTax11_12) ? "12" : NumberFormat.ToString(summaryTax.TaxRate * 100),
                                salesOrder.CurrencySymbol,
                                NumberFormat.ToString((Int32)summaryTax.TaxIncludedAmount)
                            );
                            e.Graphics.DrawString(TaxTypeRemaks, fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        // Notes are drawn as one DrawString call, so any embedded line breaks are
                        // handled by GDI+ but only one line height is added after it.
                        if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                        {
                            ypos += lineheight;
                            e.Graphics.DrawString(
                                    salesOrder.Notes
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        // Shipping block: a label row, an optional recipient row with the phone in
                        // brackets when present, the address, then subdistrict, city and postal
                        // code each on a new row only when non-empty, ending with one blank row.
                        if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                        {
                            ypos += lineheight;
                            e.Graphics.DrawString(
                                       (
                                            string.Format("{0} :", Properties.Resources.shipping_to)
                                       ), fontSmall, Brushes.Black, 0, ypos);
                            if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                            {
                                ypos += lineheight;
                                if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                                {
                                    e.Graphics.DrawString(
                                      (
                                          string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone)
                                      )
                                              , fontSmall, Brushes.Black, 0, ypos);
                                }
                                else
                                {
                                    e.Graphics.DrawString(
                                      (
                                          string.Format("{0}", salesOrder.ShippingTo)
                                      )
                                              , fontSmall, Brushes.Black, 0, ypos);
                                }
                            }
                            // The address row always follows the label, even when ShippingTo is
                            // empty.
                            ypos += lineheight;
                            e.Graphics.DrawString(
                                       (
                                        salesOrder.ShippingAddress
                                       )
                                   , fontSmall, Brushes.Black, 0, ypos);
                            if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                           (
                                               string.Format("{0}", salesOrder.ShippingSubdistrictName)
                                           )
                                       , fontSmall, Brushes.Black, 0, ypos);
                            }
                            if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                           (
                                               string.Format("{0}", salesOrder.ShippingCityName)
                                           )
                                       , fontSmall, Brushes.Black, 0, ypos);
                            }
                            if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                           (
                                               string.Format("{0}", salesOrder.ShippingPostalCode)
                                           )
                                       , fontSmall, Brushes.Black, 0, ypos);
                            }
                            ypos += lineheight;
                        }
                        // Points rows need a CustomerId above zero and a positive beginning or
                        // balance value; earned points print even when zero, redeemed points only
                        // when above zero.
                        if (salesOrder.CustomerId > 0)
                        {
                            if (salesOrder.BeginningPoints > 0
                                || salesOrder.BalancePoints > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                        (
                                            (Properties.Resources.beginning_points)
                                            .PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                            + string.Format("{0}", NumberFormat.ToString(salesOrder.BeginningPoints))
                                            .PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                        )
                                    , fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                        (
                                            (Properties.Resources.earned_points)
                                            .PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                            + string.Format("{0}", NumberFormat.ToString(salesOrder.EarnedPoints))
                                            .PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                        )
                                    , fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                                if (salesOrder.RedeemedPoints > 0)
                                {
                                    e.Graphics.DrawString(
                                            (
                                                (Properties.Resources.redeemed_points)
                                                .PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                                + string.Format("{0}", NumberFormat.ToString(salesOrder.RedeemedPoints))
                                                .PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                            )
                                        , fontSmall, Brushes.Black, 0, ypos);
                                    ypos += lineheight;
                                }
                                e.Graphics.DrawString(
                                        (
                                            (Properties.Resources.total_points)
                                            .PadRight(salesOrder.GetReceiptSummaryLabelCols())
                                            + string.Format("{0}", NumberFormat.ToString(salesOrder.BalancePoints))
                                            .PadLeft(salesOrder.GetReceiptSummaryAmountCols())
                                        )
                                    , fontSmall, Brushes.Black, 0, ypos);
                                ypos += lineheight;
                            }
                        }
                        // The footer is centred line by line exactly like the header, after one
                        // blank row.
                        if (salesOrder.ReceiptFooter != null && salesOrder.ReceiptFooter.Length > 0)
                        {
                            ypos += lineheight;
                            string[] receiptHeaders = salesOrder.ReceiptFooter.Split('\n');
                            for (int i = 0; i < receiptHeaders.Length; i++)
                            {
                                var receiptHeader = receiptHeaders[i];
                                var headerpos = 0;
                                if (receiptHeader.Length < salesOrder.NumberCols)
                                {
                                    headerpos = (salesOrder.NumberCols - receiptHeader.Length) / 2;
                                }
                                e.Graphics.DrawString(receiptHeader, fontSmall, Brushes.Black, headerpos * charwidth, ypos);
                                ypos += lineheight;
                            }
                        }
                    }
                    else
                    {
                        // Without a payment mode the receipt ends with just notes and shipping
                        // details, the same rows as the paid branch, and no tax, points or footer.
                        if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                        {
                            ypos += lineheight;
                            e.Graphics.DrawString(
                                    salesOrder.Notes
                                , fontSmall, Brushes.Black, 0, ypos);
                            ypos += lineheight;
                        }
                        if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                        {
                            ypos += lineheight;
                            e.Graphics.DrawString(
                                       (
                                            string.Format("{0} :", Properties.Resources.shipping_to)
                                       ), fontSmall, Brushes.Black, 0, ypos);
                            if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                            {
                                ypos += lineheight;
                                if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                                {
                                    e.Graphics.DrawString(
                                      (
                                          string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone)
                                      )
                                              , fontSmall, Brushes.Black, 0, ypos);
                                }
                                else
                                {
                                    e.Graphics.DrawString(
                                      (
                                          string.Format("{0}", salesOrder.ShippingTo)
                                      )
                                              , fontSmall, Brushes.Black, 0, ypos);
                                }
                            }
                            ypos += lineheight;
                            e.Graphics.DrawString(
                                       (
                                           salesOrder.ShippingAddress
                                       )
                                   , fontSmall, Brushes.Black, 0, ypos);
                            if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                           (
                                               string.Format("{0}", salesOrder.ShippingSubdistrictName)
                                           )
                                       , fontSmall, Brushes.Black, 0, ypos);
                            }
                            if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                           (
                                               string.Format("{0}", salesOrder.ShippingCityName)
                                           )
                                       , fontSmall, Brushes.Black, 0, ypos);
                            }
                            if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                            {
                                ypos += lineheight;
                                e.Graphics.DrawString(
                                           (
                                               string.Format("{0}", salesOrder.ShippingPostalCode)
                                           )
                                       , fontSmall, Brushes.Black, 0, ypos);
                            }
                            ypos += lineheight;
                        }
                    }

                    // Three blank rows separate this copy from the next one drawn further down the
                    // same page.
                    ypos += lineheight;
                    ypos += lineheight;
                    ypos += lineheight;
                    // Set on every copy, so the print job asks for no further page after this one
                    // whatever the content height.
                    e.HasMorePages = false;
                }
                // The returned value is the y position after the trailing blank rows of the last
                // copy.
                return ypos;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
