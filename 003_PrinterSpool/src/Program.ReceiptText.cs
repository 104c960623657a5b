/*
 * Builds the complete text of one sales receipt as a single string, with printer control sequences
 * mixed into the content. One method walks the order from top to bottom and appends each part to
 * one StringBuilder: header, order info, item lines, totals, payments, tax summary, notes,
 * shipping, points, footer and cut. The isOPOS flag chooses between two sets of escape sequences.
 * In OPOS mode, isNoFormat drops the style and alignment sequences. Tags inside the printer name
 * switch single lines on or off. Line widths come from the order's NumberCols and its
 * GetReceipt…Cols helpers.
 */
using Microsoft.PointOfService;
using Newtonsoft.Json;
using PrinterLibrary;
using System;
using System.Configuration;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PrinterSpool
{
    partial class Program
    {
        /// <summary>
        /// Returns the receipt text and sends nothing to a printer. salesOrder supplies every
        /// printed value and every column width. isOPOS picks the escape dialect. isNoFormat is
        /// read only in the OPOS branches, where it leaves out the size, centering and style
        /// sequences but still keeps the final cut.
        /// </summary>
        private static string PrintReceiptData(SalesOrder salesOrder, bool isOPOS, bool isNoFormat)
        {
            // Any exception while building, including a PosControlException, is rethrown, so the
            // caller fails with that error instead of printing an empty receipt.
            try
            {
                // A TaxName setting that is missing, empty or only whitespace falls back to the
                // tax resource text. The resulting taxName labels both the tax row in the totals
                // and the inclusive-tax rows in the tax summary.
                string taxName = System.Configuration.ConfigurationManager.AppSettings["TaxName"];
                if (taxName == null || taxName.Trim() == "") taxName = Properties.Resources.tax;

                // Every section appends to this one builder, so the order of the appends below is
                // exactly the printed order. Style sequences are placed just before the text they
                // shape, and reset sequences follow it.
                StringBuilder esc = new StringBuilder();

                // Any printer name containing "[IDR]" makes this prefix non-empty. It is then
                // prepended to item prices and amounts, add-on prices, the service charge, tax and
                // redeemed amounts. On receipts of 32 columns or more it also replaces the
                // currency symbol before the grand total and change, so an amount of 15000 prints
                // as "IDR 15000".
                string IDR = salesOrder.PrinterName.Contains("[IDR]") ? "IDR " : "";

                // The order's Extra JSON supplies the deposit flag, the tax summary and the custom
                // queue text read further down. A JSON null gives a null object, which the later
                // deposit checks and the ?. accesses tolerate.
                SalesOrderExtra salesOrderExtra = JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra);

                // Sets the starting style for the header. In OPOS mode the size reset and
                // centering are written only when isNoFormat is false. The other mode always
                // writes its reset bytes and its centering sequence.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        esc.Append("\x1B" + "|N"); // cancel quad size
                        esc.Append("\x1B" + "|cA"); // center
                    }
                }
                else
                {
                    // This same byte sequence is written again after the voided banner, so the
                    // header that follows starts from the same state whether or not the banner was
                    // printed.
                    esc.Append("\x1B" + "!" + "\x00" + "\x0D" + "\x1B" + "c" + "6" + "\x01" + "\x1B" + "R" + "3" + "\x0D" + "\x0A");
                    esc.Append("\x1B" + "a" + "1"); // center
                }

                // Only a Status of exactly "X" prints the voided banner, and a null Status skips
                // it. The banner is enlarged, and then the starting reset and centering are sent
                // again so the header below prints at normal size and centered.
                if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                {
                    if (isOPOS)
                    {
                        if (!isNoFormat)
                        {
                            esc.Append("\x1B" + "|2C"); // DWIDTH + DHEIGHT
                        }
                    }
                    else
                    {
                        esc.Append("\x1B" + "!" + "\x24"); // DWIDTH + DHEIGHT
                    }
                    esc.Append(Properties.Resources.voided);
                    if (isOPOS)
                    {
                        if (!isNoFormat)
                        {
                            esc.Append("\x1B" + "|N"); // cancel quad size
                            esc.Append("\x1B" + "|cA"); // center
                        }
                    }
                    else
                    {
                        esc.Append("\x1B" + "!" + "\x00" + "\x0D" + "\x1B" + "c" + "6" + "\x01" + "\x1B" + "R" + "3" + "\x0D" + "\x0A");
                        esc.Append("\x1B" + "a" + "1"); // center
                    }
                    esc.Append("\n");
                }

                // A check order prints the not-receipt text in place of the header, unless the
                // printer name contains "HRP". For an HRP printer a check order falls into the
                // else branch and prints the normal header. The reprint mark is still left out
                // there, because that test also excludes HRP.
                if (salesOrder.IsReceiptCheckOrder && !salesOrder.PrinterName.Contains("HRP"))
                {
                    esc.Append(Properties.Resources.not_receipt);
                }
                else
                {
                    if (salesOrder.IsReceiptReprint && !salesOrder.PrinterName.Contains("HRP"))
                    {
                        // The reprint mark is a literal string rather than a resource, so it
                        // prints in the same wording whatever resources are loaded.
                        esc.Append("(REPRINT)");
                        esc.Append("\n");
                    }

                    // The stored header is appended as it is. Any line breaks inside it come from
                    // the stored text itself.
                    if (salesOrder.ReceiptHeader != null && salesOrder.ReceiptHeader.Length > 0)
                    {
                        esc.Append(salesOrder.ReceiptHeader);
                    }
                }

                // Two line breaks close the centered header. After that the OPOS path only cancels
                // the enlarged size, while the other path also switches to left alignment for the
                // order details.
                esc.Append("\n\n");

                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        esc.Append("\x1B" + "|N"); // cancel quad size
                    }
                }
                else
                {
                    esc.Append("\x1B" + "a" + "0"); // left
                }

                // The time line pairs the order time with the server's name for check orders and
                // with the cashier's name otherwise. Below 32 columns the two values are stacked
                // on separate lines with no labels. At 32 columns or more, a label row and a value
                // row are each split into a left half and a right half, using
                // GetReceiptHeaderLeftCols and GetReceiptHeaderRightCols.
                if (salesOrder.IsReceiptCheckOrder)
                {
                    if (salesOrder.NumberCols < 32)
                    {
                        esc.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm"));
                        esc.Append("\n");
                        // ServeByName and CashierName are upper-cased with no null check. A null
                        // name throws here, and the whole receipt fails with that error.
                        esc.Append(salesOrder.ServeByName.ToUpper());
                    }
                    else
                    {
                        // If the left width were 20 and the right width 12, the label would be
                        // padded on the right to 20 characters and the server label right-aligned
                        // in 12, filling a 32-column line exactly. The value row below uses the
                        // same two widths, so the values sit under their labels.
                        esc.Append(Properties.Resources.order_time.PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                        esc.Append(Properties.Resources.served_by.PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                        esc.Append("\n");
                        esc.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                        esc.Append(salesOrder.ServeByName.ToUpper().PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                    }
                }
                else
                {
                    if (salesOrder.NumberCols < 32)
                    {
                        esc.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm"));
                        esc.Append("\n");
                        esc.Append(salesOrder.CashierName.ToUpper());
                    }
                    else
                    {
                        // The sale-time and cashier labels take the place of the order-time and
                        // served-by labels used for check orders. The widths and alignment are the
                        // same.
                        esc.Append(Properties.Resources.sale_time.PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                        esc.Append(Properties.Resources.cashier.PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                        esc.Append("\n");
                        esc.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                        esc.Append(salesOrder.CashierName.ToUpper().PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                    }
                }

                esc.Append("\n\n");

                // A customer name takes priority. When there is none, a remark is shown as the
                // customer only if it contains none of the seven order-type markers tested here. A
                // remark that holds a marker is kept for the restaurant-mode table banner instead.
                if (salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    esc.Append(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName));
                    esc.Append("\n\n");
                }
                else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                {
                    if (!(salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                    {
                        esc.Append(string.Format("{0} : {1}", Properties.Resources.customer, salesOrder.Remark));
                        esc.Append("\n\n");
                    }
                }

                // Builds the order and queue line. The left half holds "#" and the order number
                // unless HideOrderNo is set. The right half holds the queue number or, in
                // restaurant mode, the guest count. Below 32 columns the order number takes its
                // own line, so the right half starts on a fresh line.
                if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !salesOrder.HideOrderNo)
                {
                    if (salesOrder.NumberCols < 32)
                    {
                        esc.Append(string.Format("#{0}", salesOrder.OrderNo));
                        esc.Append("\n");
                    }
                    else
                    {
                        esc.Append(string.Format("#{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                    }
                }
                else esc.Append("".PadRight(salesOrder.GetReceiptHeaderLeftCols()));

                // Only a queue number that converts to a value above zero is printed. Otherwise
                // restaurant mode falls back to the guest count, so 4 guests print "4" followed by
                // the guest resource text, right-aligned in the right half.
                int queueNo = NumberFormat.ToInt(salesOrder.QueueNo);
                if (queueNo > 0)
                {
                    esc.Append(string.Format("{0}", queueNo).PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                }
                else if (salesOrder.IsRestoMode && salesOrder.TotalGuest > 0)
                {
                    esc.Append(string.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                }
                esc.Append("\n");

                // The dashed rule is exactly NumberCols characters long, so on a 32-column order
                // it is 32 dashes wide.
                for (int i = 0; i < salesOrder.NumberCols; i++)
                {
                    esc.Append("-");
                }
                esc.Append("\n");

                // The summary label and amount widths used for these column headings are the same
                // widths used by every total row below, so the headings line up with the figures.
                esc.Append(Properties.Resources.item.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                esc.Append(Properties.Resources.amount.PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                esc.Append("\n");
                // The builder is passed by reference, so whatever PrintLine appends goes into this
                // same receipt text, right after the column headings.
                PrintLine(ref esc, salesOrder.NumberCols);

                // A null item list skips both the table banner and all item lines, and the receipt
                // goes straight to the second rule and the totals.
                if (salesOrder.ActiveOrderItems != null)
                {
                    decimal qty = salesOrder.ActiveOrderItems.Sum(x => x.Qty);
                    // In restaurant mode, a centered banner naming the table, the queue number or
                    // the remark is printed before the items. It appears when the remark carries
                    // an order-type marker, when a table number exists, or when the order uses a
                    // queue. Otherwise no banner is written.
                    if (salesOrder.IsRestoMode)
                    {
                        if (
                            (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && 
                              (salesOrder.Remark.Contains("DINE-IN") || 
                               salesOrder.Remark.Contains("TAKE-AWAY") || 
                               salesOrder.Remark.Contains("DELIVERY") || 
                               salesOrder.Remark.Contains("GOFOOD") || 
                               salesOrder.Remark.Contains("GRABFOOD") || 
                               salesOrder.Remark.Contains("SHOPEEFOOD") || 
                               salesOrder.Remark.Contains("TRAVELOKA-EATS")
                               )
                            ) ||
                            (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0 || salesOrder.WithQueue) 
                        )
                        {
                            if (isOPOS)
                            {
                                if (!isNoFormat)
                                {
                                    esc.Append("\x1B" + "|cA"); // center
                                    esc.Append("\x1B" + "|bC");
                                }
                            }
                            else
                            {
                                esc.Append("\x1B" + "a" + "1"); // center
                                esc.Append("\x1B" + "E" + "G");
                            }

                            // With a table number, the banner is chosen in this order. A remark
                            // with a marker gives "Remark (Table)". Failing that, a queue number,
                            // when used and allowed, gives "Q No. n (Table)". Otherwise the table
                            // number prints alone. For example, remark "DINE-IN" with table "12"
                            // prints "DINE-IN (12)".
                            if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                            {
                                // A null or empty Remark falls through to the queue or table
                                // number alone.
                                if (salesOrder.Remark != null && salesOrder.Remark.Length > 0) { 
                                    if (salesOrder.Remark.Contains("DINE-IN") ||
                                        salesOrder.Remark.Contains("TAKE-AWAY") ||
                                        salesOrder.Remark.Contains("DELIVERY") ||
                                        salesOrder.Remark.Contains("GOFOOD") ||
                                        salesOrder.Remark.Contains("GRABFOOD") ||
                                        salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                        salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                        )
                                    {
                                        esc.Append(string.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo));
                                    }
                                    else
                                    {
                                        // Printers tagged "[QB]" never show the queue number in
                                        // this banner; the queue block near the end of the receipt
                                        // prints it there instead. A "[Q*]" printer shows the text
                                        // from GetQueueNoMasking in place of the text from
                                        // GetQueueNo. GetQueueNo is called once for the length
                                        // test and again for the printed text.
                                        if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0 && !salesOrder.PrinterName.Contains("[QB]"))
                                        {
                                            if (salesOrder.PrinterName.Contains("[Q*]"))
                                            {
                                                esc.Append(string.Format("Q No. {0} ({1})", GetQueueNoMasking(salesOrder), salesOrder.TableNo));
                                            }
                                            else
                                            {
                                                esc.Append(string.Format("Q No. {0} ({1})", GetQueueNo(salesOrder), salesOrder.TableNo));
                                            }
                                        }
                                        else
                                        {
                                            esc.Append(salesOrder.TableNo);
                                        }
                                    }
                                }
                                else
                                {
                                    if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0 && !salesOrder.PrinterName.Contains("[QB]"))
                                    {
                                        if (salesOrder.PrinterName.Contains("[Q*]"))
                                        {
                                            esc.Append(string.Format("Q No. {0} ({1})", GetQueueNoMasking(salesOrder), salesOrder.TableNo));
                                        }
                                        else
                                        {
                                            esc.Append(string.Format("Q No. {0} ({1})", GetQueueNo(salesOrder), salesOrder.TableNo));
                                        }
                                    }
                                    else
                                    {
                                        esc.Append(salesOrder.TableNo);
                                    }
                                }
                            }
                            else if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0 && !salesOrder.PrinterName.Contains("[QB]"))
                            {
                                if (salesOrder.Remark != null && salesOrder.Remark.Length > 0)
                                {
                                    if (salesOrder.Remark.Contains("DINE-IN") ||
                                        salesOrder.Remark.Contains("TAKE-AWAY") ||
                                        salesOrder.Remark.Contains("DELIVERY") ||
                                        salesOrder.Remark.Contains("GOFOOD") ||
                                        salesOrder.Remark.Contains("GRABFOOD") ||
                                        salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                        salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                        )
                                    {
                                        if (salesOrder.PrinterName.Contains("[Q*]"))
                                        {
                                            esc.Append(string.Format("Q No. {0} ({1})", GetQueueNoMasking(salesOrder), salesOrder.Remark));
                                        }
                                        else
                                        {
                                            esc.Append(string.Format("Q No. {0} ({1})", GetQueueNo(salesOrder), salesOrder.Remark));
                                        }
                                    }
                                    else
                                    {
                                        if (salesOrder.PrinterName.Contains("[Q*]"))
                                        {
                                            esc.Append(string.Format("Q No. {0}", GetQueueNoMasking(salesOrder)));
                                        }
                                        else
                                        {
                                            esc.Append(string.Format("Q No. {0}", GetQueueNo(salesOrder)));
                                        }
                                    }
                                }
                                else
                                {
                                    if (salesOrder.PrinterName.Contains("[Q*]"))
                                    {
                                        esc.Append(string.Format("Q No. {0}", GetQueueNoMasking(salesOrder)));
                                    }
                                    else
                                    {
                                        esc.Append(string.Format("Q No. {0}", GetQueueNo(salesOrder)));
                                    }
                                }
                            }
                            else
                            {
                                // This is reached when the banner condition held through the
                                // remark or the queue flag, but there is no table and no queue
                                // number that may be printed. The remark prints alone. A null
                                // remark appends nothing, which leaves only the line break.
                                esc.Append(salesOrder.Remark);
                            }
                            esc.Append("\n");
                            if (isOPOS)
                            {
                                if (!isNoFormat)
                                {
                                    esc.Append("\x1B" + "|N"); // cancel quad size
                                }
                            }
                            else
                            {
                                // Resets the style and returns to left alignment before the item
                                // list. The OPOS path only cancels the size here, and only when
                                // isNoFormat is false.
                                esc.Append("\x1B" + "!" + "\x00");
                                esc.Append("\x1B" + "a" + "0"); // left
                            }
                            esc.Append("\n");
                        }
                    }

                    // Items come from GetReceiptOrderItems, which is given the IsReceiptMergeQty
                    // flag. Each item is printed as its main line or lines, then its combo
                    // products, then its add-ons, then its discount line, in that order.
                    foreach (var item in salesOrder.GetReceiptOrderItems(salesOrder.IsReceiptMergeQty))
                    {
                        // The compact layout puts quantity, name and amount on one row. The three
                        // widths come from GetReceiptCompactQtyCols, GetReceiptCompactItemCols and
                        // GetReceiptCompactAmountCols.
                        if (salesOrder.IsReceiptCompact)
                        {
                            string ItemName = item.ItemName;
                            if (item.ItemVariantName != null && item.ItemVariantName.Length > 0)
                            {
                                ItemName = string.Format("{0} - {1}", item.ItemName, item.ItemVariantName);
                            }

                            // A name longer than the item column is cut to one less than the
                            // column width, so a space always separates it from the amount. With
                            // an 18-column item width, a 25-character name keeps 17 characters and
                            // is padded back to 18.
                            if (ItemName.Length > salesOrder.GetReceiptCompactItemCols())
                            {
                                ItemName = ItemName.Substring(0, salesOrder.GetReceiptCompactItemCols() - 1);
                            }

                            // The quantity carries a trailing space and is right-aligned, which
                            // keeps a gap before the name even when the quantity fills its column.
                            esc.Append(string.Format("{0} ", item.FQty).PadLeft(salesOrder.GetReceiptCompactQtyCols()));
                            esc.Append(string.Format("{0}", ItemName).PadRight(salesOrder.GetReceiptCompactItemCols()));
                            esc.Append(string.Format("{0}", item.FAmount).PadLeft(salesOrder.GetReceiptCompactAmountCols()));
                            esc.Append("\n");
                        }
                        else
                        {
                            // The full layout puts the name on its own line, with the variant on
                            // the next line. It then adds an optional serial number and, outside
                            // restaurant mode, the item note, and ends with a price, quantity and
                            // amount row.
                            if (item.ItemVariantName != null && item.ItemVariantName.Length > 0)
                            {
                                esc.Append(string.Format("{0}\n{1}", item.ItemName, item.ItemVariantName));
                            }
                            else
                            {
                                esc.Append(item.ItemName);
                            }
                            esc.Append("\n");

                            if (item.SerialNo != null && item.SerialNo.Length > 0)
                            {
                                esc.Append(string.Format("{0} : {1}", Properties.Resources.serial_no, item.SerialNo));
                                esc.Append("\n");
                            }

                            if (!salesOrder.IsRestoMode && item.Note != null && item.Note.Length > 0)
                            {
                                esc.Append(item.Note);
                                esc.Append("\n");
                            }
                            // Printers tagged "[HA]" show the price including add-ons here and
                            // skip the separate add-on rows below. Add-on costs therefore appear
                            // once in either layout.
                            if (!salesOrder.PrinterName.Contains("[HA]"))
                            {
                                esc.Append(string.Format("{0}{1} ", IDR, item.FPrice).PadLeft(salesOrder.GetReceiptItemPriceCols()));
                            }
                            else
                            {
                                esc.Append(string.Format("{0}{1} ", IDR, item.FPriceAndAddOn).PadLeft(salesOrder.GetReceiptItemPriceCols()));
                            }
                            // With a price of 10000, a quantity of 2 and an amount of 20000, the
                            // row is "10000 " right-aligned in the price width, then "x2"
                            // left-aligned in the quantity width, then "20000" right-aligned in
                            // the amount width, each number carrying the IDR prefix when it is
                            // set.
                            esc.Append(string.Format("x{0}", item.FQty).PadRight(salesOrder.GetReceiptItemQtyCols()));
                            esc.Append(string.Format("{0}{1}", IDR, item.FAmount).PadLeft(salesOrder.GetReceiptItemAmountCols()));
                            esc.Append("\n");
                        }

                        // Combo products are listed unless IsReceiptHideComboItems is set. Each
                        // one prints as "qtyx name", with the variant in parentheses when there is
                        // one, and with the quantity formatted by NumberFormat.ToString3.
                        if(!salesOrder.IsReceiptHideComboItems && item.OrderItemProducts != null && item.OrderItemProducts.Count > 0)
                        {
                            foreach (var orderItemProduct in item.OrderItemProducts)
                            {
                                if (orderItemProduct.ItemVariantName != null && orderItemProduct.ItemVariantName.Length > 0)
                                {
                                    esc.Append(string.Format("{0}x {1} ({2})", NumberFormat.ToString3(orderItemProduct.Qty), orderItemProduct.ItemName, orderItemProduct.ItemVariantName));
                                }
                                else
                                {
                                    esc.Append(string.Format("{0}x {1}", NumberFormat.ToString3(orderItemProduct.Qty), orderItemProduct.ItemName));
                                }
                                esc.Append("\n");
                            }
                        }
                        // Each add-on row puts a "+" price right-aligned in the price column. The
                        // "x" quantity and the add-on name follow across the combined
                        // quantity-and-amount width.
                        if (!salesOrder.PrinterName.Contains("[HA]") && item.OrderItemAddons != null && item.OrderItemAddons.Count > 0)
                        {
                            foreach (var orderItemAddon in item.OrderItemAddons)
                            {
                                // The add-on quantity applies per item, so it is multiplied by the
                                // item quantity. The int cast first drops any fraction of the item
                                // quantity: an add-on quantity of 2 on an item quantity of 3 shows
                                // x6, and on 1.5 it shows x2.
                                var FQtyAddOn = NumberFormat.ToString3(orderItemAddon.Qty * (int)item.Qty);
                                esc.Append(string.Format("+{0}{1} ", IDR, orderItemAddon.FPrice).PadLeft(salesOrder.GetReceiptItemPriceCols()));
                                esc.Append(string.Format("x{0} {1}", FQtyAddOn, orderItemAddon.Name).PadRight(salesOrder.GetReceiptItemQtyAmountCols()));
                                esc.Append("\n");
                            }
                        }
                        // A voucher name found in the item's Extra JSON replaces the default
                        // "Disc." label. A JSON null in Extra gives a null object, which keeps the
                        // default label.
                        if (item.DiscountAmount > 0)
                        {
                            string DiscountName = "Disc.";
                            if (item.Extra != null && item.Extra.Length > 0)
                            {
                                SalesOrderItemExtra salesOrderItemExtra = JsonConvert.DeserializeObject<SalesOrderItemExtra>(item.Extra);
                                if (salesOrderItemExtra != null && salesOrderItemExtra.DiscountVoucherName != null && salesOrderItemExtra.DiscountVoucherName.Length > 0)
                                {
                                    DiscountName = salesOrderItemExtra.DiscountVoucherName;
                                }
                            }

                            // A rate-based discount also shows its percent after the amount, as in
                            // "Disc. -5000 (10)%". A fixed discount prints only the label and the
                            // negative amount.
                            if (item.DiscountRate > 0)
                            {
                                esc.Append(string.Format("{0} -{1} ({2})%", DiscountName, item.FDiscountAmount, item.FDiscountPercent));
                            }
                            else
                            {
                                esc.Append(string.Format("{0} -{1}", DiscountName, item.FDiscountAmount));
                            }
                            esc.Append("\n");
                        }
                    }
                }

                // A second full-width rule closes the item section. It is printed even when the
                // item list was null.
                for (int i = 0; i < salesOrder.NumberCols; i++)
                {
                    esc.Append("-");
                }
                esc.Append("\n");

                // Each total row pairs a label padded to the summary label width with a value
                // right-aligned in the summary amount width. The subtotal always prints. The rows
                // after it appear only when their amount is non-zero.
                esc.Append(Properties.Resources.subtotal.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                esc.Append(salesOrder.FOrderAmount.PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                esc.Append("\n");

                // The order discount label prefers DiscountName. Without one it is "Disc. p%" for
                // a rate-based discount or plain "Disc." for a fixed one. The amount always
                // carries a leading minus.
                if (salesOrder.DiscountAmount > 0)
                {
                    if (salesOrder.DiscountName != null && salesOrder.DiscountName.Length > 0)
                    {
                        esc.Append(salesOrder.DiscountName.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    }
                    else
                    {
                        if (salesOrder.DiscountRate > 0)
                        {
                            esc.Append(string.Format("Disc. {0}%", salesOrder.FDiscountPercent).PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                        }
                        else
                        {
                            esc.Append("Disc. ".PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                        }
                    }
                    esc.Append(string.Format("-{0}", salesOrder.FDiscountAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }

                // The service charge label uses PaymentChargeName when it is set, and the
                // service-charge resource otherwise. Printers tagged "[HTS%]" drop the " p%"
                // suffix, and the amount carries the IDR prefix when that prefix is set.
                if (salesOrder.ServiceChargeAmount > 0)
                {
                    if (salesOrder.PaymentChargeName != null && salesOrder.PaymentChargeName.Length > 0)
                    {
                        esc.Append(string.Format("{0}{1}", salesOrder.PaymentChargeName, 
                            salesOrder.PrinterName.Contains("[HTS%]") ? "" : string.Format(" {0}%", salesOrder.FServiceChargePercent))
                            .PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    }
                    else
                    {
                        esc.Append(string.Format("{0}{1}", Properties.Resources.service_charge,
                            salesOrder.PrinterName.Contains("[HTS%]") ? "" : string.Format(" {0}%", salesOrder.FServiceChargePercent))
                            .PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    }
                    esc.Append(string.Format("{0}{1}", IDR, salesOrder.FServiceChargeAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }

                if (salesOrder.ShippingCost > 0)
                {
                    esc.Append(Properties.Resources.shipping.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    esc.Append(string.Format("{0}", salesOrder.FShippingCost).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }

                // The tax row is hidden for "[HT]" printers. It is also hidden for a deposit order
                // that has a customer (CustomerId above zero). A null extra object counts as not a
                // deposit, and a deposit with CustomerId 0 still prints the row.
                if (salesOrder.TaxAmount > 0 && !salesOrder.PrinterName.Contains("[HT]"))
                {
                    if (salesOrderExtra == null || !salesOrderExtra.IsDeposit || salesOrder.CustomerId <= 0)
                    {
                        esc.Append(string.Format("{0}{1}", taxName,
                            salesOrder.PrinterName.Contains("[HTS%]") ? "" : string.Format(" {0}%", salesOrder.FTaxPercent))
                            .PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                        esc.Append(string.Format("{0}{1}", IDR, salesOrder.FTaxAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                        esc.Append("\n");
                    }
                }

                // The redeemed row shows the points in the label and the money value in the amount
                // column. Printers tagged "[HLP]" hide it.
                if (salesOrder.RedeemedAmount > 0 && !salesOrder.PrinterName.Contains("[HLP]"))
                {
                    esc.Append(string.Format("{0} -{1} pts", Properties.Resources.redeemed, salesOrder.FRedeemedPoints).PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    esc.Append(string.Format("{0}{1}", IDR, salesOrder.FRedeemedAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }
                
                // A payment charge is printed in one of three places, and the conditions exclude
                // each other, so at most one applies. A fixed charge (rate zero) prints here,
                // before rounding. With no payment charge at all, an online transfer fee above
                // zero prints under the same label. A rate-based charge prints after rounding,
                // with its percent.
                if(salesOrder.PaymentChargeRate == 0 && salesOrder.PaymentChargeAmount > 0)
                {
                    esc.Append(string.Format("{0}", Properties.Resources.payment_charge).PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    esc.Append(string.Format("{0}", salesOrder.FPaymentChargeAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }
                
                if(salesOrder.PaymentChargeAmount == 0)
                {
                    decimal OnlineTransFeeAmount = salesOrder.OnlineTransFeeAmount;
                    if(OnlineTransFeeAmount > 0)
                    {
                        esc.Append(string.Format("{0}", Properties.Resources.payment_charge).PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                        esc.Append(string.Format("{0}", NumberFormat.ToString(OnlineTransFeeAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                        esc.Append("\n");
                    }
                }

                // Rounding is shown for any non-zero value, so a negative rounding amount prints
                // as well.
                if(salesOrder.RoundedAmount != 0)
                {
                    esc.Append(Properties.Resources.rounding.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    esc.Append(string.Format("{0}", salesOrder.FRoundedAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }

                // The rate-based charge label uses PaymentChargeName when it is set, and the
                // payment-charge resource otherwise, always followed by the percent.
                if (salesOrder.PaymentChargeRate > 0 && salesOrder.PaymentChargeAmount > 0)
                {
                    if (salesOrder.PaymentChargeName != null && salesOrder.PaymentChargeName.Length > 0)
                    {
                        esc.Append(string.Format("{0} {1}%",
                                salesOrder.PaymentChargeName, salesOrder.FPaymentChargePercent).PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    }
                    else
                    {
                        esc.Append(string.Format("{0} {1}%",
                                 Properties.Resources.payment_charge, salesOrder.FPaymentChargePercent).PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                    }
                    esc.Append(string.Format("{0}", salesOrder.FPaymentChargeAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");
                }

                esc.Append("\n");

                // A style sequence is written before the grand total so that it stands apart. The
                // reset written after the total ends it before the payment rows.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        esc.Append("\x1B" + "|bC");
                    }
                }
                else
                {
                    esc.Append("\x1B" + "E" + "G");
                }

                esc.Append(Properties.Resources.grand_total.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                // Narrow receipts print the bare total. Wide ones put the currency symbol and a
                // space before it, or the IDR prefix instead when that prefix is set, so symbol
                // "$" with total 50000 gives "$ 50000".
                if (salesOrder.NumberCols < 32)
                {
                    esc.Append(string.Format("{0}", salesOrder.FTotalAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                }
                else
                {
                    if (IDR == "")
                    {
                        esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, salesOrder.FTotalAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    }
                    else
                    {
                        esc.Append(string.Format("{0}{1}", IDR, salesOrder.FTotalAmount).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    }
                }
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        esc.Append("\x1B" + "|N"); // cancel quad size
                    }
                }
                else
                {
                    // The non-OPOS reset after the total uses the same bytes that end the table
                    // banner, and the alignment left in place then carries on into the payment
                    // rows.
                    esc.Append("\x1B" + "!" + "\x00");
                }
                esc.Append("\n");

                // Payments, the tax summary, custom queue, notes, shipping, points, served-by and
                // the bottom queue block print only for an order with a payment mode. An order
                // without one falls to the else branch, which prints just the custom queue, notes
                // and shipping.
                if (salesOrder.PaymentModeId > 0)
                {
                    // The promo amount is negated before formatting, so a promo of 20000 prints as
                    // a negative value on its own row above the payment.
                    if(salesOrder.GrabFundPromo > 0)
                    {
                        esc.Append("Grab Promo".PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                        esc.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.GrabFundPromo * -1)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                        esc.Append("\n");
                    }

                    esc.Append(salesOrder.PaymentModeName.PadRight(salesOrder.GetReceiptSummaryLabelCols()));

                    decimal PaymentAmount = salesOrder.PaymentAmount;
                    // For payment mode id 1 with no second mode, the tendered amount is shown
                    // instead of the payment amount, so this row and the change row below refer to
                    // the same handed-over sum.
                    if (salesOrder.PaymentModeId == 1 && salesOrder.PaymentModeId2 == 0)
                        PaymentAmount = salesOrder.TenderedAmount;

                    // The promo is taken off the shown payment only when the result stays at zero
                    // or above. A payment of 50000 with a promo of 20000 shows 30000, while a
                    // payment of 10000 with the same promo stays at 10000.
                    if (PaymentAmount - salesOrder.GrabFundPromo >= 0)
                        PaymentAmount -= salesOrder.GrabFundPromo;

                    esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(PaymentAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                    esc.Append("\n");

                    if (salesOrder.PaymentRef != null && salesOrder.PaymentRef.Length > 0)
                    {
                        esc.Append(string.Format("Ref : {0}", salesOrder.PaymentRef));
                        esc.Append("\n");
                    }

                    // Only a due date later than today is printed. A due date of today or earlier
                    // is skipped.
                    if (salesOrder.PaymentDueDate > DateTime.Today)
                    {
                        esc.Append(string.Format("{0} : {1}", Properties.Resources.payment_due_date, salesOrder.PaymentDueDate.ToString("dd MMM yyyy")));
                        esc.Append("\n");
                    }

                    // A second payment mode adds its own name, amount and optional reference, laid
                    // out in the same columns as the first payment.
                    if (salesOrder.PaymentModeId2 > 0)
                    {
                        esc.Append(salesOrder.PaymentModeName2.PadRight(salesOrder.GetReceiptSummaryLabelCols()));

                        esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.PaymentAmount2)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                        esc.Append("\n");

                        if (salesOrder.PaymentRef2 != null && salesOrder.PaymentRef2.Length > 0)
                        {
                            esc.Append(string.Format("Ref : {0}", salesOrder.PaymentRef2));
                            esc.Append("\n");
                        }
                    }

                    if (salesOrder.CreditPaymentAmount > 0 && salesOrder.CreditPayments != null)
                    {
                        foreach (var creditPayment in salesOrder.CreditPayments)
                        {
                            esc.Append(creditPayment.PaymentModeName.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                            esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(creditPayment.PaymentAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));

                            esc.Append("\n");
                            esc.Append(string.Format("{0} : {1}", Properties.Resources.payment_date, creditPayment.PaymentDate.ToString("dd MMM yyyy")));
                            esc.Append("\n");
                            // The outstanding figure comes from the order-wide totals rather than
                            // from this one payment, so every credit payment row repeats it. A
                            // total of 100000 with 60000 of credit payments shows 40000 under each
                            // payment.
                            decimal outstandingAmount = salesOrder.TotalAmount - salesOrder.CreditPaymentAmount;
                            esc.Append(Properties.Resources.outstanding_amount.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                            esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(outstandingAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));

                            esc.Append("\n");

                        }
                    }

                    // Change follows the same rule as the grand total. Narrow receipts print the
                    // bare amount, and wide ones add the currency symbol or the IDR prefix.
                    if (salesOrder.ChangeAmount > 0)
                    {
                        esc.Append(Properties.Resources.change_due.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                        if (salesOrder.NumberCols < 32)
                        {
                            esc.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                        }
                        else
                        {
                            if (IDR == "")
                            {
                                esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                            }
                            else
                            {
                                esc.Append(string.Format("{0}{1}", IDR, NumberFormat.ToString(salesOrder.ChangeAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                            }
                        }
                        esc.Append("\n");
                    }

                    // Printers tagged "[HTX]" hide the tax summary. Otherwise one of two cases
                    // applies. The first is tax flagged IsTax11_12 on an order that is not a
                    // deposit transaction. The second is price-included tax when no separate tax
                    // amount was charged.
                    if (!salesOrder.PrinterName.Contains("[HTX]"))
                    {
                        // True when the order is not a deposit transaction. It is used only as the
                        // third part of the IsTax11_12 condition just below.
                        bool Is_Deposit_Transaction = !salesOrder.IsDepositTransaction;
                        if (salesOrderExtra?.SummaryTax != null && salesOrderExtra.SummaryTax.IsTax11_12 && Is_Deposit_Transaction)
                        {
                            esc.Append("\n");

                            // Printers tagged "[HT]" get only the inclusive-tax label and no
                            // figures, in both tax-summary cases.
                            if (salesOrder.PrinterName.Contains("[HT]"))
                            {
                                esc.Append(string.Format("{0} {1}", Properties.Resources.inclusive, taxName));
                            }
                            else
                            {
                                // The rate is scaled to a percent before formatting, so a rate of
                                // 0.11 becomes 11.
                                string asPercentage = NumberFormat.ToString(salesOrderExtra.SummaryTax.TaxRate * 100);
                                // The base amount comes from GetDPP, which is given the rate,
                                // whether the printer name contains "[NOD]", and the IsTax11_12
                                // flag.
                                string asTaxValidity = NumberFormat.ToString(salesOrder.GetDPP(salesOrderExtra.SummaryTax.TaxRate, salesOrder.PrinterName.Contains("[NOD]"), salesOrderExtra.SummaryTax.IsTax11_12));

                                // Printers tagged "[HTD]" hide the DPP base row but keep the
                                // inclusive-tax row below it.
                                if (!salesOrder.PrinterName.Contains("[HTD]"))
                                {
                                    esc.Append(string.Format("DPP",
                                    Properties.Resources.inclusive, taxName, asPercentage).PadRight(salesOrder.GetReceiptSummaryLabelCols()));

                                    esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, asTaxValidity).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                                    esc.Append("\n");

                                }

                                esc.Append(string.Format("{0} {1}{2}",
                                    Properties.Resources.inclusive, taxName, salesOrder.PrinterName.Contains("[HTS%]") ? "" : string.Format(" {0}%", asPercentage))
                                    .PadRight(salesOrder.GetReceiptSummaryLabelCols()));

                                // The included tax amount is cast to int, which drops any
                                // fraction, so 1234.56 prints as 1234.
                                esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString((int)salesOrderExtra.SummaryTax.TaxIncludedAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));

                                esc.Append("\n");
                            }
                        }
                        else if (salesOrderExtra?.SummaryTax != null && salesOrderExtra.SummaryTax.PriceTaxIncluded && salesOrder.TaxAmount == 0)
                        {
                            // The same deposit rule as the tax row applies: a deposit order with a
                            // customer gets no inclusive-tax summary.
                            if (salesOrderExtra == null || !salesOrderExtra.IsDeposit || salesOrder.CustomerId <= 0)
                            {
                                esc.Append("\n");

                                if (salesOrder.PrinterName.Contains("[HT]"))
                                {
                                    esc.Append(string.Format("{0} {1}", Properties.Resources.inclusive, taxName));
                                }
                                else
                                {
                                    // The included tax is computed by GetInclusiveTaxAmount from
                                    // the summary rate and the IsTax11_12 flag, rather than read
                                    // from the stored summary.
                                    decimal taxIncludedAmount = salesOrder.GetInclusiveTaxAmount(salesOrderExtra.SummaryTax.TaxRate, salesOrderExtra.SummaryTax.IsTax11_12);

                                    if (!salesOrder.PrinterName.Contains("[HTD]"))
                                    {
                                        // The base is the total minus the included tax, so a total
                                        // of 111000 with 11000 included gives 100000. When the
                                        // included tax is zero, the base also prints as zero
                                        // rather than as the full total.
                                        decimal totalWithoutTax = taxIncludedAmount == 0 ? 0 : salesOrder.TotalAmount - taxIncludedAmount;

                                        esc.Append(string.Format("DPP",
                                            Properties.Resources.inclusive, taxName, NumberFormat.ToString(salesOrderExtra.SummaryTax.TaxRate * 100)).PadRight(salesOrder.GetReceiptSummaryLabelCols()));

                                        esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(totalWithoutTax)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                                        esc.Append("\n");

                                    }

                                    esc.Append(string.Format("{0} {1}{2}",
                                        Properties.Resources.inclusive, taxName, salesOrder.PrinterName.Contains("[HTS%]") ? "" : string.Format(" {0}%", NumberFormat.ToString(salesOrderExtra.SummaryTax.TaxRate * 100))).PadRight(salesOrder.GetReceiptSummaryLabelCols()));

                                    esc.Append(string.Format("{0} {1}", salesOrder.CurrencySymbol, NumberFormat.ToString(taxIncludedAmount)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                                    esc.Append("\n");
                                }
                            }
                        }
                    }

                    // The custom queue text is printed when the printer name contains "CO"
                    // anywhere. The test is a plain substring match without brackets.
                    if (salesOrder.PrinterName.Contains("CO") &&
                        salesOrderExtra?.CustomQueue != null &&
                        salesOrderExtra.CustomQueue.Length > 0)
                    {
                        esc.Append("\n");
                        esc.Append(salesOrderExtra.CustomQueue);
                        esc.Append("\n");
                    }

                    if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                    {
                        esc.Append("\n");
                        esc.Append(salesOrder.Notes);
                        esc.Append("\n");
                    }

                    // The shipping block prints the label, then the recipient with the phone in
                    // parentheses, then the address, subdistrict and city, each on its own line.
                    // The postal code is appended after a space to the last line written, so
                    // without a city it follows the subdistrict or the address.
                    if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                    {
                        esc.Append("\n");
                        esc.Append(string.Format("{0} :", Properties.Resources.shipping_to));                      
                        if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                        {
                            esc.Append("\n");
                            if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                            {
                                esc.Append(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone));
                            }
                            else
                            {
                                esc.Append(string.Format("{0}", salesOrder.ShippingTo));
                            }

                        }
                        esc.Append("\n");
                        esc.Append(string.Format("{0}", salesOrder.ShippingAddress));
                        if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                        {
                            esc.Append("\n");
                            esc.Append(string.Format("{0}", salesOrder.ShippingSubdistrictName));
                        }
                        if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                        {
                            esc.Append("\n");
                            esc.Append(string.Format("{0}", salesOrder.ShippingCityName));
                        }
                        if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                        {
                            esc.Append(string.Format(" {0}", salesOrder.ShippingPostalCode));
                        }
                        esc.Append("\n");
                    }

                    // The points block appears only for an order with a customer and with
                    // beginning or balance points above zero. Earned points always print inside
                    // the block, and redeemed points print only when above zero.
                    if (salesOrder.CustomerId > 0)
                    {
                        if (salesOrder.BeginningPoints > 0 || salesOrder.BalancePoints > 0)
                        {
                            esc.Append("\n");

                            esc.Append(Properties.Resources.beginning_points.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                            esc.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.BeginningPoints)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                            esc.Append("\n");

                            esc.Append(Properties.Resources.earned_points.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                            esc.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.EarnedPoints)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                            esc.Append("\n");

                            if (salesOrder.RedeemedPoints > 0)
                            {
                                esc.Append(Properties.Resources.redeemed_points.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                                esc.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.RedeemedPoints)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                                esc.Append("\n");
                            }

                            esc.Append(Properties.Resources.total_points.PadRight(salesOrder.GetReceiptSummaryLabelCols()));
                            esc.Append(string.Format("{0}", NumberFormat.ToString(salesOrder.BalancePoints)).PadLeft(salesOrder.GetReceiptSummaryAmountCols()));
                            esc.Append("\n");
                        }
                    }

                    // A served-by line is added whenever the server differs from the cashier. For
                    // check orders the header has already shown the server's name as well.
                    if (salesOrder.ServeById != salesOrder.CashierId)
                    {
                        esc.Append("\n");
                        esc.Append(string.Format("{0} : {1}", Properties.Resources.served_by, salesOrder.ServeByName));
                        esc.Append("\n");
                    }

                    // Printers tagged "[QB]" get the queue number here at the bottom, centered, as
                    // "Q No." on one line and the number on the next. The table, or a remark with
                    // a marker, follows in parentheses. The same entry condition as the top banner
                    // applies.
                    if (salesOrder.PrinterName.Contains("[QB]"))
                    {
                        if (
                            salesOrder.IsRestoMode &&
                            (
                                (salesOrder.Remark != null && 
                                (
                                salesOrder.Remark.Contains("DINE-IN") ||
                                salesOrder.Remark.Contains("TAKE-AWAY") ||
                                salesOrder.Remark.Contains("DELIVERY") ||
                                salesOrder.Remark.Contains("GOFOOD") ||
                                salesOrder.Remark.Contains("GRABFOOD") ||
                                salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                )) ||
                                (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0 || salesOrder.WithQueue)
                            ))
                        {
                            if (isOPOS)
                            {
                                if (!isNoFormat)
                                {
                                    esc.Append("\x1B" + "|N"); // cancel quad size
                                    esc.Append("\x1B" + "|cA"); // center
                                }
                            }
                            else
                            {
                                esc.Append("\x1B" + "a" + "1"); // center
                            }
                            if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                            {
                                if (salesOrder.Remark == null || 
                                    (
                                     salesOrder.Remark != null &&
                                            (
                                              !salesOrder.Remark.Contains("DINE-IN") ||
                                              !salesOrder.Remark.Contains("TAKE-AWAY") ||
                                              !salesOrder.Remark.Contains("DELIVERY") ||
                                              !salesOrder.Remark.Contains("GOFOOD") ||
                                              !salesOrder.Remark.Contains("GRABFOOD") ||
                                              !salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                              !salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                            )
                                     ))
                                {
                                    // With a table, the queue number prints with the table in
                                    // parentheses. Without a queue number nothing is added, and
                                    // the table alone is not repeated here.
                                    if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0)
                                    {
                                        if (salesOrder.PrinterName.Contains("[Q*]"))
                                        {
                                            esc.Append(string.Format("\nQ No.\n{0} ({1})\n", GetQueueNoMasking(salesOrder), salesOrder.TableNo));
                                        }
                                        else
                                        {
                                            esc.Append(string.Format("\nQ No.\n{0} ({1})\n", GetQueueNo(salesOrder), salesOrder.TableNo));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without a table, a remark with a marker is added in parentheses
                                // after the queue number. A remark without a marker, or a null
                                // one, leaves the number on its own.
                                if (salesOrder.WithQueue && GetQueueNo(salesOrder).Length > 0)
                                {
                                    if (salesOrder.Remark != null)
                                    {
                                        if (salesOrder.Remark.Contains("DINE-IN") ||
                                            salesOrder.Remark.Contains("TAKE-AWAY") ||
                                            salesOrder.Remark.Contains("DELIVERY") ||
                                            salesOrder.Remark.Contains("GOFOOD") ||
                                            salesOrder.Remark.Contains("GRABFOOD") ||
                                            salesOrder.Remark.Contains("SHOPEEFOOD") ||
                                            salesOrder.Remark.Contains("TRAVELOKA-EATS")
                                            )
                                        {
                                            if (salesOrder.PrinterName.Contains("[Q*]"))
                                            {
                                                esc.Append(string.Format("\nQ No.\n{0} ({1})\n", GetQueueNoMasking(salesOrder), salesOrder.Remark));
                                            }
                                            else
                                            {
                                                esc.Append(string.Format("\nQ No.\n{0} ({1})\n", GetQueueNo(salesOrder), salesOrder.Remark));
                                            }
                                        }
                                        else
                                        {
                                            if (salesOrder.PrinterName.Contains("[Q*]"))
                                            {
                                                esc.Append(string.Format("\nQ No.\n{0}\n", GetQueueNoMasking(salesOrder)));
                                            }
                                            else
                                            {
                                                esc.Append(string.Format("\nQ No.\n{0}\n", GetQueueNo(salesOrder)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (salesOrder.PrinterName.Contains("[Q*]"))
                                        {
                                            esc.Append(string.Format("\nQ No.\n{0}\n", GetQueueNoMasking(salesOrder)));
                                        }
                                        else
                                        {
                                            esc.Append(string.Format("\nQ No.\n{0}\n", GetQueueNo(salesOrder)));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An order without a payment mode still gets the custom queue, the notes and
                    // the shipping block, with the same "CO" test and the same line layout as an
                    // order with a payment mode.
                    if (salesOrder.PrinterName.Contains("CO") &&
                       salesOrderExtra?.CustomQueue != null &&
                       salesOrderExtra.CustomQueue.Length > 0)
                    {
                        esc.Append("\n");
                        esc.Append(salesOrderExtra.CustomQueue);
                        esc.Append("\n");
                    }

                    if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                    {
                        esc.Append("\n");
                        esc.Append(salesOrder.Notes);
                        esc.Append("\n");
                    }

                    if (salesOrder.ShippingAddress != null && salesOrder.ShippingAddress.Length > 0)
                    {
                        esc.Append("\n");
                        esc.Append(string.Format("{0} :", Properties.Resources.shipping_to));                      
                        if (salesOrder.ShippingTo != null && salesOrder.ShippingTo.Length > 0)
                        {
                            esc.Append("\n");
                            if (salesOrder.ShippingPhone != null && salesOrder.ShippingPhone.Length > 0)
                            {
                                esc.Append(string.Format("{0} ({1})", salesOrder.ShippingTo, salesOrder.ShippingPhone));
                            }
                            else
                            {
                                esc.Append(string.Format("{0}", salesOrder.ShippingTo));
                            }

                        }
                        esc.Append("\n");
                        esc.Append(string.Format("{0}", salesOrder.ShippingAddress));
                        if (salesOrder.ShippingSubdistrictName != null && salesOrder.ShippingSubdistrictName.Length > 0)
                        {
                            esc.Append("\n");
                            esc.Append(string.Format("{0}", salesOrder.ShippingSubdistrictName));
                        }
                        if (salesOrder.ShippingCityName != null && salesOrder.ShippingCityName.Length > 0)
                        {
                            esc.Append("\n");
                            esc.Append(string.Format("{0}", salesOrder.ShippingCityName));
                        }
                        if (salesOrder.ShippingPostalCode != null && salesOrder.ShippingPostalCode.Length > 0)
                        {
                            esc.Append(string.Format(" {0}", salesOrder.ShippingPostalCode));
                        }
                        esc.Append("\n");
                    }
                }

                // The footer is centered and framed by line breaks. In OPOS mode the centering is
                // written only when isNoFormat is false.
                if (salesOrder.ReceiptFooter != null && salesOrder.ReceiptFooter.Length > 0)
                {
                    if (isOPOS)
                    {
                        if (!isNoFormat)
                        {
                            esc.Append("\x1B" + "|N"); // cancel quad size
                            esc.Append("\x1B" + "|cA"); // center
                        }
                    }
                    else
                    {
                        esc.Append("\x1B" + "a" + "1"); // center
                    }
                    esc.Append("\n");
                    esc.Append(salesOrder.ReceiptFooter);
                    esc.Append("\n");
                    esc.Append("\n");
                }

                // Trailing line breaks come before the final sequence. In OPOS mode the full-cut
                // sequence is written even when isNoFormat is set.
                esc.Append("\n\n");

                if (isOPOS)
                {
                    esc.Append("\x1B" + "|fP"); // Full Cutting
                }
                else
                {
                    esc.Append("\x1b" + "i" + "\x0D" + "\x0A");
                }

                // The caller receives the whole receipt, content and control sequences together,
                // as one string.
                return esc.ToString();
            }
            catch (PosControlException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
