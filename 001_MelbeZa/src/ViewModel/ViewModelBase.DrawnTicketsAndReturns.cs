/*
 * Draws printed slips onto a System.Drawing page for three jobs: an order slip for new,
 * additional, cancelled or reprinted items, a notice that an order moved tables, and a refund
 * receipt that can hold several copies. Each method builds a dash separator as wide as
 * printerSetting.NumberCols. It centres text by turning a column count into an x offset at a fixed
 * width per column, and moves a running y down by a line height after each row. The order slip
 * hands every item row to PopulateDrawingOrderItemReceiptGroup, which takes the current y and
 * returns the new one. Every method returns the final y, or 0 after passing an exception message
 * to showError. Texts, fonts and options come from Store, Properties.Resources and
 * Properties.Settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using CrystalDecisions.Shared;
using PrinterLibrary;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Printing;

namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Draws one order slip and returns the y below its last row. The heading is picked by flag
        /// in the order isAdditional, isCancelled, isReprint, then new order, so only the first
        /// true flag counts. The same flags pick which item lists of salesOrder are printed. Any
        /// exception is reported through showError, and the method then returns 0 instead of a
        /// position.
        /// </summary>
        private int PrintDrawingReceiptGroup(PrinterSetting printerSetting, SalesOrder salesOrder, bool isAdditional, bool isCancelled, bool isReprint, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {

                // Two fonts are in play: drawFont for the heading, the separator, the table line
                // and the items, and drawStoreFont for the store name and header rows. Each has
                // its own line height that y advances by.
                System.Drawing.Font drawFont = new System.Drawing.Font("Consolas", 10, System.Drawing.FontStyle.Regular);
                int lineHeight = 14;

                int y = 0;
                int startP = 0;

                System.Drawing.Font drawStoreFont = new System.Drawing.Font("Consolas", 9, System.Drawing.FontStyle.Regular);
                int lineStoreHeight = 14;

                // Refreshed from settings on every call, so the shared field holds the current
                // limit before any item row is drawn.
                maxItemNameLength = Properties.Settings.Default.MaxProductNameLength;

                //Separator Line
                StringBuilder lineSeparator = new StringBuilder();
                // One dash per printer column, e.g. 32 dashes for NumberCols 32, so the line spans
                // the slip width in the monospaced font.
                for (int J = 0; J < printerSetting.NumberCols; J++)
                {
                    lineSeparator.Append("-");
                }

                // When the store does not ask for the normal font, the heading and items switch to
                // a 12-point font with a 24-unit line height. The item rows also get these through
                // drawFont and lineHeight.
                if (!Store.PrintKitchenNormalFont)
                {
                    drawFont = new System.Drawing.Font("Consolas", 12, System.Drawing.FontStyle.Regular);
                    lineHeight = 24;
                }

                // Centring: startP is half the spare columns, rounded down, and is multiplied by 6
                // drawing units per column. For a 9-character heading on a 32-column printer,
                // startP is (32 - 9) / 2 = 11 and the text starts at x 66. A heading as long as
                // the printer width or longer stays at x 0.
                if (isAdditional)
                {
                    startP = 0;

                    if (Properties.Resources.additionals.Length < printerSetting.NumberCols)
                    {
                        startP = (printerSetting.NumberCols - Properties.Resources.additionals.Length) / 2;
                    }

                    // Every heading branch draws at y 0, the top of the page.
                    e.Graphics.DrawString(Properties.Resources.additionals, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                } 
                else if (isCancelled)
                {
                    startP = 0;

                    if (Properties.Resources.cancelled.Length < printerSetting.NumberCols)
                    {
                        startP = (printerSetting.NumberCols - Properties.Resources.cancelled.Length) / 2;
                    }

                    e.Graphics.DrawString(Properties.Resources.cancelled, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                }
                else if (isReprint)
                {
                    startP = 0;
                    // A reprint shows the new-order heading with " (R)" appended, and the suffix
                    // counts toward the centring width.
                    string reprintHeading = String.Format("{0} (R)", Properties.Resources.new_order);


                    if (reprintHeading.Length < printerSetting.NumberCols)
                    {
                        startP = (printerSetting.NumberCols - reprintHeading.Length) / 2;
                    }

                    e.Graphics.DrawString(reprintHeading, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                }
                else
                {
                    startP = 0;

                    if (Properties.Resources.new_order.Length < printerSetting.NumberCols)
                    {
                        startP = (printerSetting.NumberCols - Properties.Resources.new_order.Length) / 2;
                    }

                    e.Graphics.DrawString(Properties.Resources.new_order, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                }
                // Only one line height is added after the heading, whichever branch drew it.
                y += lineHeight;

                // startP keeps the heading's value unless the store name is shorter than
                // NumberCols, in which case it is recomputed for the name.
                if (Store.Name.Length < printerSetting.NumberCols)
                {
                    startP = (printerSetting.NumberCols - Store.Name.Length) / 2;
                }

                e.Graphics.DrawString(Store.Name, drawStoreFont, System.Drawing.Brushes.Black, startP * 6, y);
                // The store name row advances by lineStoreHeight and then by an extra lineHeight,
                // which leaves a gap before the time rows.
                y += lineStoreHeight;

                y += lineHeight;

                // Header rows have two columns. The left text is padded to
                // GetReceiptHeaderLeftCols, and the right text is right-aligned in a field five
                // columns narrower than GetReceiptHeaderRightCols. With a right width of 16, a
                // 6-character label gets 5 leading spaces to fill 11 columns.
                e.Graphics.DrawString(Properties.Resources.order_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + Properties.Resources.served_by.PadLeft(printerSetting.GetReceiptHeaderRightCols() - 5), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineStoreHeight;
                // The time comes from salesOrder.getOrderTime, given the additional and cancelled
                // flags. It is formatted as month abbreviation, day, year and 24-hour time, and
                // the server name fills the right column.
                e.Graphics.DrawString(salesOrder.getOrderTime(isAdditional, isCancelled).ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.ServeByName.PadLeft(printerSetting.GetReceiptHeaderRightCols() - 5), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineStoreHeight;

                // A customer row appears only for an order linked to a customer id above zero with
                // a non-empty name.
                if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    e.Graphics.DrawString(String.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineStoreHeight;
                }

                //#Order No
                if (Store.RestoMode && salesOrder.TotalGuest > 0)
                {
                    // With Store.RestoMode on and a guest count above zero, the order number row
                    // carries the guest count in the right column.
                    e.Graphics.DrawString(salesOrder.OrderNo.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + String.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(printerSetting.GetReceiptHeaderRightCols() - 5), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                }
                else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                {
                    // Otherwise, a remark that contains none of the order-type words (DINE-IN,
                    // TAKE-AWAY, DELIVERY and the delivery-service names) goes in the right
                    // column, in a field eight columns narrower than the right width. Order-type
                    // remarks are instead drawn later as the centred item heading.
                    e.Graphics.DrawString(salesOrder.OrderNo.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.Remark.PadLeft(printerSetting.GetReceiptHeaderRightCols() - 8), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                }
                // y advances here even when neither branch drew an order number row, which leaves
                // a blank row.
                y += lineStoreHeight;

                //Start Items

                e.Graphics.DrawString(lineSeparator.ToString(), drawFont, System.Drawing.Brushes.Black, 0, y);
                y += lineHeight;

                // When the order has no item list, nothing is drawn between the separator and the
                // notes.
                if (salesOrder.OrderItems != null)
                {
                    List<SalesOrderItem> currentOIs;
                    // takeAwayItems stays null unless the remark is exactly "DINE-IN", so only
                    // that case prints a second, take-away section.
                    List<SalesOrderItem> takeAwayItems = null;


                    if (isAdditional)
                    {
                        // This match is exact, so a remark with text beyond "DINE-IN" takes the
                        // single-list branch, unlike the Contains tests used for the headings.
                        if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
                        {
                            currentOIs = salesOrder.AdditionalOrderItemsDineIn;
                            takeAwayItems = salesOrder.AdditionalOrderItemsTakeAway;
                        }
                        else
                        {
                            currentOIs = salesOrder.AdditionalOrderItems;
                        }
                    }
                    else if (isCancelled)
                    {
                        if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
                        {
                            currentOIs = salesOrder.CancelledOrderItemsDineIn;
                            takeAwayItems = salesOrder.CancelledOrderItemsTakeAway;
                        }
                        else
                        {
                            currentOIs = salesOrder.CancelledOrderItems;
                        }
                    }
                    else
                    {
                        if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
                        {
                            currentOIs = salesOrder.ActiveOrderItemsDineIn;
                            takeAwayItems = salesOrder.ActiveOrderItemsTakeAway;
                        }
                        else
                        {
                            currentOIs = salesOrder.ActiveOrderItems;
                        }
                    }

                    // With no items in the chosen main list, no table or remark heading is drawn,
                    // though a take-away section can still follow.
                    if (currentOIs.Count > 0)
                    {
                        // The heading is drawn when a table number is set, or when restaurant mode
                        // is on and the remark names an order type. Because && binds before ||, a
                        // table number alone is enough even outside restaurant mode.
                        if (Store.RestoMode && salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")) || (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0))
                        {
                            if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                            {
                                // With both a table number and an order-type remark, the line
                                // reads "Remark (Table)", e.g. "DINE-IN (12)". The centring offset
                                // is worked out from the remark length only.
                                if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                                {
                                    startP = 0;

                                    if (salesOrder.Remark.Length < printerSetting.NumberCols)
                                    {
                                        startP = (printerSetting.NumberCols - salesOrder.Remark.Length) / 2;
                                    }

                                    e.Graphics.DrawString(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo), drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                                }
                                else
                                {
                                    startP = 0;

                                    // A table number without an order-type remark is centred on
                                    // its own.
                                    if (salesOrder.TableNo.Length < printerSetting.NumberCols)
                                    {
                                        startP = (printerSetting.NumberCols - salesOrder.TableNo.Length) / 2;
                                    }
                                    e.Graphics.DrawString(salesOrder.TableNo, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                                }
                            }
                            else if (salesOrder.CustomerId == 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                            {
                                startP = 0;
                                String strRemark = salesOrder.Remark + " (" + salesOrder.CustomerName + ")";
                                if (strRemark.Length < printerSetting.NumberCols)
                                {
                                    startP = (printerSetting.NumberCols - strRemark.Length) / 2;
                                }
                                e.Graphics.DrawString(strRemark, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                            }
                            else
                            {
                                // Remark is non-empty here for the same reason: the outer
                                // condition held without a table number.
                                startP = 0;
                                if (salesOrder.Remark.Length < printerSetting.NumberCols)
                                {
                                    startP = (printerSetting.NumberCols - salesOrder.Remark.Length) / 2;
                                }
                                e.Graphics.DrawString(salesOrder.Remark, drawFont, System.Drawing.Brushes.Black, startP * 6, y);
                            }
                        }


                        // y moves down one line before each item, so the first item sits below the
                        // heading row. PopulateDrawingOrderItemReceiptGroup draws the item and
                        // returns the y of its last row.
                        foreach (SalesOrderItem soi in currentOIs)
                        {
                            y += lineHeight;
                            y = PopulateDrawingOrderItemReceiptGroup(printerSetting, soi, drawFont, y, lineHeight, e);
                        }
                    }

                    // The take-away part gets a blank row, a separator and a centred "TAKE-AWAY"
                    // label before its items.
                    if (takeAwayItems != null && takeAwayItems.Count > 0)
                    {
                        y += lineHeight;
                        e.Graphics.DrawString(lineSeparator.ToString(), drawFont, System.Drawing.Brushes.Black, 0, y);
                        y += lineHeight;

                        string lblTakeAway = "TAKE-AWAY";
                        startP = 0;

                        if (lblTakeAway.Length < printerSetting.NumberCols)
                        {
                            startP = (printerSetting.NumberCols - lblTakeAway.Length) / 2;
                        }

                        // This label's offset uses 5 units per column rather than the 6 used for
                        // the other headings in this method; on 32 columns, (32 - 9) / 2 = 11
                        // gives x 55.
                        e.Graphics.DrawString(lblTakeAway, drawFont, System.Drawing.Brushes.Black, startP * 5, y);

                        foreach (SalesOrderItem soi in takeAwayItems)
                        {
                            y += lineHeight;
                            // Take-away items are drawn by the same row routine and line height as
                            // the main list.
                            y = PopulateDrawingOrderItemReceiptGroup(printerSetting, soi, drawFont, y, lineHeight, e);
                        }
                    }
                }

                // Order notes are drawn as one string at x 0, with a blank row counted above and
                // one row counted below.
                if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                {
                    y += lineHeight;
                    e.Graphics.DrawString(salesOrder.Notes, drawFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                }

                // The position just below the last drawn row.
                return y;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
            // Returned only after an exception, in place of a position.
            return 0;
        }
        /// <summary>
        /// Draws a notice that an order moved tables: the store header, time and cashier, the
        /// customer and order number rows, the item and amount heading, and a final row naming
        /// prnStr. All text uses a 7-point bold font with a 14-unit line height, and columns are 5
        /// units wide.
        /// </summary>
        private int PrintDrawingSwitchTable(PrinterSetting printerSetting, SalesOrder salesOrder, String prnStr, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                System.Drawing.Font drawStoreFont = new System.Drawing.Font("Consolas", 7, System.Drawing.FontStyle.Bold);

                int y = 0;
                int lineHeight = 14;

                StringBuilder lineSeparator = new StringBuilder();
                for (int J = 0; J < printerSetting.NumberCols; J++)
                {
                    lineSeparator.Append("-");
                }
                // Each header line split on '\n' is centred at 5 units per column, and any '\r'
                // left in a line counts toward its length. A blank row follows the header.
                if (Store.ReceiptHeader != null && Store.ReceiptHeader.Length > 0)
                {
                    String[] headerLines = Store.ReceiptHeader.Split(new char[] { '\n' });
                    for (int i = 0; i < headerLines.Length; i++)
                    {
                        string headerLine = headerLines[i];
                        int startP = 0;
                        if (headerLine.Length < printerSetting.NumberCols)
                        {
                            startP = (printerSetting.NumberCols - headerLine.Length) / 2;
                        }
                        e.Graphics.DrawString(headerLine, drawStoreFont, System.Drawing.Brushes.Black, startP * 5, y);
                        y += lineHeight;
                    }
                    y += lineHeight;
                }

                // Unlike the order slip, the right column here uses the full
                // GetReceiptHeaderRightCols width.
                e.Graphics.DrawString(Properties.Resources.sale_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + Properties.Resources.cashier.PadLeft(printerSetting.GetReceiptHeaderRightCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineHeight;
                e.Graphics.DrawString(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.CashierName.PadLeft(printerSetting.GetReceiptHeaderRightCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineHeight;

                y += lineHeight;

                // The customer row is followed by a blank row.
                if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    e.Graphics.DrawString(String.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                    y += lineHeight;
                }

                //#Order No
                if (Store.RestoMode && salesOrder.TotalGuest > 0)
                {
                    // The order number is prefixed with '#', and the guest count is right-aligned
                    // beside it.
                    e.Graphics.DrawString(String.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()) + String.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(printerSetting.GetReceiptHeaderRightCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                }
                else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
                {
                    e.Graphics.DrawString(String.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesOrder.Remark.PadLeft(printerSetting.GetReceiptHeaderRightCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                }
                else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !Store.HideOrderNo)
                {
                    // With no guest count and no plain remark, the number is shown alone unless
                    // Store.HideOrderNo is set. An order-type remark such as "DELIVERY" also falls
                    // through to this branch.
                    e.Graphics.DrawString(String.Format("#{0}", salesOrder.OrderNo).PadRight(printerSetting.GetReceiptHeaderLeftCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                }

                //Start Items
                e.Graphics.DrawString(lineSeparator.ToString(), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineHeight;
                // Between two separators, the item label is padded to GetReceiptSummaryLabelCols
                // and the amount label is right-aligned in GetReceiptSummaryAmountCols.
                e.Graphics.DrawString(Properties.Resources.item.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + Properties.Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineHeight;
                e.Graphics.DrawString(lineSeparator.ToString(), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                y += lineHeight;
                // The last row names the table change through prnStr and repeats the amount label
                // on the right. y is not advanced after it, so the returned y is the top of this
                // row.
                e.Graphics.DrawString(String.Format("(Changes to table {0})", prnStr).PadRight(printerSetting.GetReceiptSummaryLabelCols()) + Properties.Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);

                return y;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
            return 0;
        }
        /// <summary>
        /// Draws the refund receipt printCopies times, one after another on the same page, since y
        /// keeps growing across copies and nothing starts a new page. Each copy has an optional
        /// void banner, a title block, time and cashier, customer, item rows, subtotal, additional
        /// charges and grand total, then four blank rows. Returns the final y, or 0 after showError
        /// on an exception.
        /// </summary>
        protected int PrintDrawingReturn(PrinterSetting printerSetting, SalesReturn salesReturn, bool isCheckOrder, int printCopies, bool isReprint, System.Drawing.Printing.PrintPageEventArgs e)
        {
            try
            {
                // drawFont at 12 points is used only for the void banner. Every other row uses the
                // 7-point bold drawStoreFont, all at 14 units per line.
                System.Drawing.Font drawFont = new System.Drawing.Font("Consolas", 12, System.Drawing.FontStyle.Regular);
                System.Drawing.Font drawStoreFont = new System.Drawing.Font("Consolas", 7, System.Drawing.FontStyle.Bold);

                int y = 0;
                int lineHeight = 14;

                //Separator Line
                StringBuilder lineSeparator = new StringBuilder();
                for (int J = 0; J < printerSetting.NumberCols; J++)
                {
                    lineSeparator.Append("-");
                }

                // With printCopies of 0 or less, the loop does not run and the method returns 0
                // without drawing anything.
                for (int i = 1; i <= printCopies; i++)
                {

                    // A status of exactly "X" adds the voided banner and a blank row at the top of
                    // the copy.
                    if (salesReturn.Status != null && salesReturn.Status.Equals("X"))
                    {
                        int startP = 0;
                        if (Properties.Resources.voided.Length < printerSetting.NumberCols)
                        {
                            startP = (printerSetting.NumberCols - Properties.Resources.voided.Length) / 2;
                        }
                        e.Graphics.DrawString(Properties.Resources.voided, drawFont, System.Drawing.Brushes.Black, startP * 5, y);
                        y += lineHeight;
                        y += lineHeight;
                    }

                    // For a check order, unless Store.ReceiptCheckTitleNormal is set, the
                    // not-receipt title replaces the reprint marker, the refund title and the
                    // store header.
                    if (isCheckOrder && !Store.ReceiptCheckTitleNormal)
                    {
                        int startP = 0;
                        if (Properties.Resources.not_receipt.Length < printerSetting.NumberCols)
                        {
                            startP = (printerSetting.NumberCols - Properties.Resources.not_receipt.Length) / 2;
                        }
                        e.Graphics.DrawString(Properties.Resources.not_receipt, drawStoreFont, System.Drawing.Brushes.Black, startP * 5, y);
                        y += lineHeight;
                        y += lineHeight;
                    }
                    else
                    {
                        if (isReprint)
                        {
                            String strReprint = "(REPRINT)";
                            // Centred without the length test used elsewhere; on a 32-column
                            // printer, (32 - 9) / 2 = 11, so x is 55.
                            int strReprintStartP = (printerSetting.NumberCols - strReprint.Length) / 2;
                            e.Graphics.DrawString(strReprint, drawStoreFont, System.Drawing.Brushes.Black, strReprintStartP * 5, y);
                            y += lineHeight;
                        }

                        // The spaced title is 11 characters, so on 32 columns start is 10 and x is
                        // 50.
                        string title = "R E F U N D";

                        int start = (printerSetting.NumberCols - title.Length) / 2;

                        e.Graphics.DrawString(title, drawStoreFont, System.Drawing.Brushes.Black, start * 5, y);
                        y += lineHeight;

                        if (Store.ReceiptHeader != null && Store.ReceiptHeader.Length > 0)
                        {
                            // Header lines are centred the same way as in PrintDrawingSwitchTable,
                            // with a blank row after them.
                            String[] headerLines = Store.ReceiptHeader.Split(new char[] { '\n' });
                            for (int t = 0; t < headerLines.Length; t++)
                            {
                                string headerLine = headerLines[t];
                                int startP = 0;
                                if (headerLine.Length < printerSetting.NumberCols)
                                {
                                    startP = (printerSetting.NumberCols - headerLine.Length) / 2;
                                }
                                e.Graphics.DrawString(headerLine, drawStoreFont, System.Drawing.Brushes.Black, startP * 5, y);
                                y += lineHeight;
                            }
                            y += lineHeight;
                        }
                    }

                    e.Graphics.DrawString(Properties.Resources.sale_time.PadRight(printerSetting.GetReceiptHeaderLeftCols()) + Properties.Resources.cashier.PadLeft(printerSetting.GetReceiptHeaderRightCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                    // The return time and the cashier name fill the two header columns, and a
                    // blank row follows.
                    e.Graphics.DrawString(salesReturn.ReturnTime.ToString("MMM dd, yyyy HH:mm").PadRight(printerSetting.GetReceiptHeaderLeftCols()) + salesReturn.CashierName.PadLeft(printerSetting.GetReceiptHeaderRightCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                    y += lineHeight;

                    if (salesReturn.CustomerId > 0 && salesReturn.CustomerName != null && salesReturn.CustomerName.Length > 0)
                    {
                        e.Graphics.DrawString(String.Format("{0} : {1}", Properties.Resources.customer, salesReturn.CustomerName), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                        y += lineHeight;
                        y += lineHeight;
                    }

                    //Start Items
                    e.Graphics.DrawString(lineSeparator.ToString(), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                    e.Graphics.DrawString(Properties.Resources.item.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + Properties.Resources.amount.PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;
                    e.Graphics.DrawString(lineSeparator.ToString(), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;

                    // With no return items, the separators are followed directly by the separator
                    // and subtotal below.
                    if (salesReturn.ReturnItems != null)
                    {
                        foreach (SalesReturnItem sri in salesReturn.ReturnItems)
                        {
                            // A variant name goes on its own line under the item name, and the
                            // unit is then drawn at x 0 on a line of its own below.
                            if (sri.ItemVariantName != null && sri.ItemVariantName.Length > 0)
                            {
                                e.Graphics.DrawString(sri.ItemName, drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                                y += lineHeight;

                                e.Graphics.DrawString(sri.ItemVariantName, drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                            }
                            else
                            {
                                e.Graphics.DrawString(sri.ItemName, drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                            }

                            // Only an empty string skips the unit row; any other value is drawn at
                            // x 0 on the next line.
                            string unit = sri.Unit;
                            if (unit != "")
                            {
                                y += lineHeight;
                                e.Graphics.DrawString(unit, drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                            }

                            // Moves past the name, variant or unit row, so the serial number,
                            // notes and price start on fresh rows.
                            y += lineHeight;

                            if (sri.SerialNo != null && sri.SerialNo.Length > 0)
                            {
                                e.Graphics.DrawString(String.Format("{0} : {1}", Properties.Resources.serial_no, sri.SerialNo), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                                y += lineHeight;
                            }


                            // Item notes print when the store is not in RestoMode, or when
                            // Store.ReceiptPrintItemNotes is set. Each note line is centred on its
                            // own.
                            if (!Store.RestoMode || Store.ReceiptPrintItemNotes)
                            {
                                if (sri.Note != null && sri.Note.Length > 0)
                                {
                                    String[] noteLines = sri.Note.Split(new char[] { '\n' });
                                    for (int t = 0; t < noteLines.Length; t++)
                                    {
                                        string noteLine = noteLines[t];
                                        int startP = 0;
                                        if (noteLine.Length < printerSetting.NumberCols)
                                        {
                                            startP = (printerSetting.NumberCols - noteLine.Length) / 2;
                                        }
                                        e.Graphics.DrawString(noteLine, drawStoreFont, System.Drawing.Brushes.Black, startP * 5, y);
                                        y += lineHeight;
                                    }
                                }
                            }

                            // The price row has three parts. The price and a trailing space are
                            // right-aligned in the price columns, "x" with the quantity is
                            // left-aligned in the quantity columns, and the amount is
                            // right-aligned in the amount columns. With a price field of 10,
                            // "5,000" becomes four spaces, "5,000" and a space.
                            e.Graphics.DrawString(String.Format("{0} ", sri.FPrice).PadLeft(printerSetting.GetReceiptItemPriceCols()) + String.Format("x{0}", sri.FQty).PadRight(printerSetting.GetReceiptItemQtyCols()) + String.Format("{0}", sri.Amount).PadLeft(printerSetting.GetReceiptItemAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                            y += lineHeight;

                            // Combo parts print unless Store.ReceiptHideComboItems is set, one row
                            // each. A row holds the quantity followed by "x", the name, "(+price)"
                            // when the additional price is above zero, and the variant in
                            // parentheses when one is set.
                            if (!Store.ReceiptHideComboItems && sri.ReturnItemProducts != null && sri.ReturnItemProducts.Count > 0)
                            {
                                foreach (SalesReturnItemProduct srip in sri.ReturnItemProducts)
                                {
                                    if (srip.ItemVariantName != null && srip.ItemVariantName.Length > 0)
                                        e.Graphics.DrawString(String.Format("{0}x {1}{2} ({3})", NumberFormat.ToString3(srip.Qty), srip.ItemName, (srip.AdditionalPrice > 0 ? String.Format("(+{0})", NumberFormat.ToString(srip.AdditionalPrice)) : ""), srip.ItemVariantName), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                                    else
                                        e.Graphics.DrawString(String.Format("{0}x {1}{2}", NumberFormat.ToString3(srip.Qty), srip.ItemName, (srip.AdditionalPrice > 0 ? String.Format("(+{0})", NumberFormat.ToString(srip.AdditionalPrice)) : "")), drawStoreFont, System.Drawing.Brushes.Black, 0, y);

                                    y += lineHeight;
                                }
                            }

                            // The count is checked on ReturnItemAddons, while the rows come from
                            // ReturnItemAddonsFilled. Each row is "+price" right-aligned in the
                            // price columns, then "x" and the add-on name.
                            if (sri.ReturnItemAddons != null && sri.ReturnItemAddons.Count > 0)
                            {
                                foreach (SalesReturnItemAddOn srip in sri.ReturnItemAddonsFilled)
                                {
                                    e.Graphics.DrawString(String.Format("+{0} ", srip.Price).PadLeft(printerSetting.GetReceiptItemPriceCols()) + String.Format("x{0}", srip.Name).PadRight(printerSetting.GetReceiptItemQtyAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                                    y += lineHeight;
                                }
                            }

                            // A discount row appears only for an amount above zero. The rate is
                            // added in parentheses when it is also above zero, e.g. "    -500
                            // (10)%".
                            if (sri.DiscountAmount > 0)
                            {
                                if (sri.DiscountRate > 0)
                                {
                                    e.Graphics.DrawString(String.Format("    -{0} ({1})%", sri.DiscountAmount, sri.DiscountRate), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                                }
                                else
                                {
                                    e.Graphics.DrawString(String.Format("    -{0}", sri.DiscountAmount), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                                }
                                y += lineHeight;
                            }
                        }
                    }

                    e.Graphics.DrawString(lineSeparator.ToString(), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;

                    // The subtotal is formatted through NumberFormat.ToString and right-aligned in
                    // the summary amount columns.
                    e.Graphics.DrawString(Properties.Resources.subtotal.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + NumberFormat.ToString(salesReturn.SubtotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;

                    // Additional charges are added to the refund. A missing description falls
                    // back to "Others".
                    if (salesReturn.AdditionalAmount > 0)
                    {
                        if (salesReturn.AdditionalDescription != null && salesReturn.AdditionalDescription.Length > 0)
                        {
                            e.Graphics.DrawString(salesReturn.AdditionalDescription.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + String.Format("{0}", salesReturn.AdditionalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                        }
                        else
                        {
                            e.Graphics.DrawString("Others ".PadRight(printerSetting.GetReceiptSummaryLabelCols()) + String.Format("{0}", salesReturn.AdditionalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                        }
                        y += lineHeight;
                    }

                    // The grand total is the subtotal plus the additional charges, with the
                    // currency symbol added in front.
                    e.Graphics.DrawString(Properties.Resources.grand_total.PadRight(printerSetting.GetReceiptSummaryLabelCols()) + String.Format("{0} {1}", salesReturn.CurrencySymbol, salesReturn.FTotalAmount).PadLeft(printerSetting.GetReceiptSummaryAmountCols()), drawStoreFont, System.Drawing.Brushes.Black, 0, y);
                    y += lineHeight;


                    // Four blank rows after the total leave space at the bottom of each copy.
                    y += lineHeight;
                    y += lineHeight;
                    y += lineHeight;
                    y += lineHeight;

                    // Set on every copy, so the print job always ends with this page.
                    e.HasMorePages = false;
                }

                // The y after the last copy, including its trailing blank rows.
                return y;
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
            return 0;
        }
    }
}
