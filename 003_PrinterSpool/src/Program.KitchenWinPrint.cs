/*
 * Renders kitchen and bar tickets for a sales order on Windows printers, by one of two routes. For
 * printers whose name contains "[CHN]", PrintKitchenDataArr builds the ticket as rows of text,
 * each with a font. A PrintDocument page handler then draws those rows with System.Drawing, going
 * on to further pages while rows remain. For other printers, a WinPrinter is opened once per
 * requested copy and given data from PrintReceiptGroupData or PrintLabelData. Printer failures are
 * thrown as exceptions, which the callers rethrow.
 */
using Microsoft.PointOfService;
using Newtonsoft.Json;
using PrinterLibrary;
using PrinterSpool.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using static PrinterSpool.Program;

namespace PrinterSpool
{
    partial class Program
    {
        /// <summary>
        /// Builds the ticket as a list of LineStr rows for drawn (non-raw) printing. Exactly one
        /// heading is chosen, with additional taking precedence over cancelled and cancelled over
        /// reprint. Any exception is rethrown, so a failure reaches the caller as an error rather
        /// than a truncated ticket.
        /// </summary>
        public static Program.LineStr[] PrintKitchenDataArr(SalesOrder salesOrder, bool isAdditional, bool isCancelled, bool isReprint)
        {
            List<LineStr> lines = new List<LineStr>();
            // The alignment given to almost every row; it is always Left.
            HorizontalAlignment alignment = HorizontalAlignment.Left;
            // The paper width in characters. It sets the length of the dash rule, the width used
            // for centring, the two half-width columns, and the point at which item rows wrap.
            int numberCols = salesOrder.NumberCols;
            // The regular font used for most rows. It is briefly swapped for a bold one around the
            // remark row further down.
            Font normalFont = new Font("Consolas", 8f, FontStyle.Regular);
            try
            {
                StringBuilder stringBuilder = new StringBuilder();

                // Builds a dash rule exactly numberCols long, for example 32 dashes on a 32-column
                // printer. It is added later as the separator under the order header.
                for (int col = 0; col < salesOrder.NumberCols; col++)
                {
                    stringBuilder.Append("-");
                }

                if (isAdditional)
                {
                    lines.Add(new LineStr(CreateCenteredString(Resources.additionals, numberCols), alignment, normalFont));
                }
                else if (isCancelled)
                {
                    lines.Add(new LineStr(CreateCenteredString(Resources.cancelled, numberCols), alignment, normalFont));
                }
                else if (isReprint)
                {
                    // The reprint heading is the new-order text with " (R)" added. Like the plain
                    // new-order heading, it is only added when it is shorter than numberCols, so a
                    // heading that is too long leaves the ticket with no heading at all. The
                    // additional and cancelled headings are added whatever their length.
                    string reprintHeading = string.Format("{0} (R)", Resources.new_order);
                    if (reprintHeading.Length < numberCols)
                    {
                        lines.Add(new LineStr(CreateCenteredString(reprintHeading, numberCols), alignment, normalFont));
                    }
                }
                else if (Resources.new_order.Length < numberCols)
                {
                    lines.Add(new LineStr(CreateCenteredString(Resources.new_order, numberCols), alignment, normalFont));
                }

                // The store name is left out, rather than wrapped, when it is as wide as or wider
                // than the paper.
                if (salesOrder.StoreName.Length < numberCols)
                {
                    lines.Add(new LineStr(CreateCenteredString(salesOrder.StoreName, numberCols), alignment, normalFont));
                }

                lines.Add(new LineStr(" ", HorizontalAlignment.Left, null));
                // Two columns, each numberCols / 2 wide, with the left text padded right and the
                // right text padded left. With 32 columns each half is 16 characters. With 33 the
                // integer division still gives two halves of 16, so the row is 32 wide. Text
                // longer than a half is not cut, so it pushes the row past the width.
                lines.Add(new LineStr(Resources.order_time.PadRight(numberCols / 2) + Resources.served_by.PadLeft(numberCols / 2), alignment, normalFont));
                // ToUpper is applied after PadLeft, which leaves the padding spaces unchanged and
                // capitalises only the server name.
                lines.Add(new LineStr(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(numberCols / 2) + salesOrder.ServeByName.PadLeft(numberCols / 2).ToUpper(), alignment, normalFont));

                // A customer row needs both a positive customer id and a non-empty name. A name
                // without an id, or an id without a name, prints nothing.
                if (salesOrder.CustomerId > 0L && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    lines.Add(new LineStr(string.Format("{0} : {1}", Resources.customer, salesOrder.CustomerName), alignment, normalFont));
                }

                // Chooses what sits beside the order number. A guest count wins when it is
                // positive. Otherwise the remark is shown, but only if it contains none of the
                // listed channel words, such as DINE-IN or GOFOOD. Otherwise the number stands
                // alone, and only then is HideOrderNo checked. The first two branches print the
                // number even when HideOrderNo is set.
                if (salesOrder.TotalGuest > 0)
                {
                    lines.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(numberCols / 2) + string.Format("{0} {1}", salesOrder.TotalGuest, Resources.guest).PadLeft(numberCols / 2), alignment, normalFont));
                }
                else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !(salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                {
                    lines.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(numberCols / 2) + salesOrder.Remark.PadLeft(numberCols / 2), alignment, normalFont));
                }
                else if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !salesOrder.HideOrderNo)
                {
                    lines.Add(new LineStr(string.Format("#{0}", salesOrder.OrderNo).PadRight(numberCols / 2), alignment, null));
                }

                lines.Add(new LineStr(stringBuilder.ToString(), HorizontalAlignment.Left, null));

                // A status of exactly "X" adds a centred voided banner under the separator. Any
                // other status, or a null one, adds nothing.
                if (salesOrder.Status != null && salesOrder.Status.Equals("X"))
                {
                    lines.Add(new LineStr(CreateCenteredString(Resources.voided, numberCols), alignment, normalFont));
                }

                // Item rows depend only on ActiveOrderItems being non-null, even when the
                // additional or cancelled lists are the ones printed.
                if (salesOrder.ActiveOrderItems != null)
                {
                    normalFont = new Font("Consolas", 8f, FontStyle.Bold);
                    // The remark and table number are centred in bold, for example "DINE-IN (12)".
                    // With no table number, the text is the remark followed by a trailing space.
                    lines.Add(new LineStr(CreateCenteredString(string.Format("{0} {1}", salesOrder.Remark, (salesOrder.TableNo == null || salesOrder.TableNo.Length <= 0) ? "" : string.Format("({0})", salesOrder.TableNo)), numberCols), alignment, normalFont));
                    lines.Add(new LineStr("", HorizontalAlignment.Left, null));
                    normalFont = new Font("Consolas", 8f, FontStyle.Regular);

                    List<SalesOrderItem> orderItems = new List<SalesOrderItem>();

                    // Picks the item list from the heading flags in the same order of precedence
                    // as the heading. When the remark contains DINE-IN, the dine-in and take-away
                    // lists are merged, dine-in first. Remark must be non-null on the additional
                    // and cancelled paths, or Contains throws and the outer catch rethrows the
                    // error.
                    if (isAdditional)
                    {
                        if (salesOrder.Remark.Contains("DINE-IN"))
                        {
                            foreach (SalesOrderItem item in salesOrder.AdditionalOrderItemsDineIn)
                            {
                                orderItems.Add(item);
                            }

                            foreach (SalesOrderItem item in salesOrder.AdditionalOrderItemsTakeAway)
                            {
                                orderItems.Add(item);
                            }
                        }
                        else if (salesOrder.Remark.Contains("TAKE-AWAY"))
                        {
                            foreach (SalesOrderItem item in salesOrder.AdditionalOrderItems)
                            {
                                orderItems.Add(item);
                            }
                        }
                        else
                        {
                            foreach (SalesOrderItem item in salesOrder.AdditionalOrderItems)
                            {
                                orderItems.Add(item);
                            }
                        }
                    }
                    else if (isCancelled)
                    {
                        if (salesOrder.Remark.Contains("DINE-IN"))
                        {
                            foreach (SalesOrderItem item in salesOrder.CancelledOrderItemsDineIn)
                            {
                                orderItems.Add(item);
                            }

                            foreach (SalesOrderItem item in salesOrder.CancelledOrderItemsTakeAway)
                            {
                                orderItems.Add(item);
                            }
                        }
                        else if (salesOrder.Remark.Contains("TAKE-AWAY"))
                        {
                            foreach (SalesOrderItem item in salesOrder.CancelledOrderItems)
                            {
                                orderItems.Add(item);
                            }
                        }
                        else
                        {
                            foreach (SalesOrderItem item in salesOrder.CancelledOrderItems)
                            {
                                orderItems.Add(item);
                            }
                        }
                    }
                    else
                    {
                        foreach (SalesOrderItem item in salesOrder.ActiveOrderItems)
                        {
                            orderItems.Add(item);
                        }
                    }

                    // ValidProductGroupIds is a comma-separated list of group ids. When it is null
                    // or empty every item passes the filter. For example, "3,7" lets through only
                    // items whose ProductGroupId is 3 or 7.
                    string[] validGroupIds = null;
                    if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
                    {
                        validGroupIds = salesOrder.ValidProductGroupIds.Split(',');
                    }

                    foreach (SalesOrderItem item in orderItems)
                    {
                        bool isValid = false;

                        if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
                        {
                            if (validGroupIds != null)
                            {
                                // Stops at the first id that matches. An item whose group appears
                                // more than once in the list is still printed once.
                                foreach (string validGroupId in validGroupIds)
                                {
                                    long productGroupId = item.ProductGroupId;
                                    // A non-numeric or blank entry, such as one left by a trailing
                                    // comma, throws here. The outer catch then rethrows it, and the
                                    // ticket is not printed.
                                    if (Convert.ToInt64(validGroupId) == productGroupId)
                                    {
                                        isValid = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            isValid = true;
                        }

                        if (isValid)
                        {
                            if (item.ItemVariantName != null && item.ItemVariantName.Length > 0)
                            {
                                // The quantity is cast to int, so a fractional quantity is
                                // truncated: 2.5 becomes "2x". The text is split at numberCols
                                // into at most two rows, and the second row gets a three-space
                                // indent. Any text beyond twice numberCols is dropped.
                                string tmpLine = string.Format("{0}x {1}", (int)item.Qty, item.ItemName);
                                string line1 = tmpLine.Substring(0, Math.Min(numberCols, tmpLine.Length));
                                string line2 = tmpLine.Length > numberCols ? tmpLine.Substring(numberCols, Math.Min(numberCols, tmpLine.Length - numberCols)) : "";
                                line2 = new string(' ', 3) + line2;

                                if (tmpLine.Length > numberCols)
                                {
                                    lines.Add(new LineStr(line1, alignment, normalFont));
                                    lines.Add(new LineStr(line2, alignment, normalFont));
                                }
                                else
                                {
                                    // A variant item that fits on one row is given a null font.
                                    // The drawn route replaces that with the regular font, as
                                    // shown in the page handler.
                                    lines.Add(new LineStr(line1, alignment, null));
                                }

                                lines.Add(new LineStr(string.Format("   - {0}", item.ItemVariantName), alignment, normalFont));
                            }
                            else
                            {
                                string tmpLine = string.Format("{0}x {1}", (int)item.Qty, item.ItemName);
                                string line1 = tmpLine.Substring(0, Math.Min(numberCols, tmpLine.Length));
                                string line2 = tmpLine.Length > numberCols ? tmpLine.Substring(numberCols, Math.Min(numberCols, tmpLine.Length - numberCols)) : "";

                                // A combo item, one with a positive ProductComboId, prints only
                                // its name, with no quantity prefix and no wrapping. Its parts
                                // follow in the combo block below.
                                if (item.ProductComboId > 0)
                                {
                                    lines.Add(new LineStr(item.ItemName, alignment, normalFont));
                                }
                                else
                                {
                                    // Keeps only characters in the CJK Unified Ideographs range
                                    // U+4E00 to U+9FFF. These are moved to their own indented
                                    // second row when the line wraps.
                                    string chineseCharsOnly = new string(tmpLine.Where(c => (c >= 0x4E00 && c <= 0x9FFF)).ToArray());
                                    int chineseCharsOnlyLen = chineseCharsOnly.Length;

                                    // Wraps four columns earlier than the variant branch. The
                                    // first row takes the line's length minus the count of CJK
                                    // characters, counted from the start. For example, "2x Rice
                                    // 米饭" is 10 characters, and with numberCols at 10 the test 10
                                    // + 4 >= 10 holds. The CJK count is 2, so row one is the first
                                    // 8 characters, "2x Rice ", and row two is "   米饭". With no
                                    // CJK characters, row two is the plain overflow from line2.
                                    if (tmpLine.Length + 4 >= numberCols)
                                    {
                                        line1 = tmpLine.Substring(0, Math.Min(numberCols, tmpLine.Length - chineseCharsOnlyLen));
                                        line2 = new string(' ', 3) + (chineseCharsOnlyLen > 0 ? chineseCharsOnly : line2);

                                        lines.Add(new LineStr(line1, alignment, normalFont));
                                        lines.Add(new LineStr(line2, alignment, normalFont));
                                    }
                                    else
                                    {
                                        lines.Add(new LineStr(line1, alignment, normalFont));
                                    }
                                }

                                // Adds a spacer row when the item has no combo parts list, has no
                                // add-on list, or has an empty note. A null note does not trigger
                                // it.
                                if (item.OrderItemProducts == null || item.OrderItemAddons == null || item.Note == "")
                                {
                                    lines.Add(new LineStr("", alignment, normalFont));
                                }
                            }

                            // Combo parts are skipped entirely when IsReceiptHideComboItems is
                            // set. Each part is labelled with the parent item's quantity,
                            // formatted by NumberFormat.ToString3, not with a quantity of its own.
                            if (!salesOrder.IsReceiptHideComboItems && item.OrderItemProducts != null && item.OrderItemProducts.Count > 0)
                            {
                                foreach (SalesOrderItemProduct orderItemProduct in item.OrderItemProducts)
                                {
                                    string tmpLine = "";
                                    tmpLine = string.Format("   {0}x {1}", NumberFormat.ToString3(item.Qty), orderItemProduct.ItemName);

                                    string chineseCharsOnly = new string(tmpLine.Where(c => (c >= 0x4E00 && c <= 0x9FFF)).ToArray());
                                    int chineseCharsOnlyLen = chineseCharsOnly.Length;

                                    string line1 = tmpLine.Substring(0, Math.Min(numberCols, tmpLine.Length));
                                    string line2 = tmpLine.Length > numberCols ? tmpLine.Substring(numberCols, Math.Min(numberCols, tmpLine.Length - numberCols)) : "";
                                    line2 = new string(' ', 6) + line2;

                                    // Part rows already start with a three-space indent and wrap
                                    // at numberCols itself, with no four-column margin. A wrapped
                                    // second row is indented six spaces and holds either the CJK
                                    // characters or the plain overflow.
                                    if (tmpLine.Length >= numberCols)
                                    {
                                        line1 = tmpLine.Substring(0, Math.Min(numberCols, tmpLine.Length - chineseCharsOnlyLen));
                                        line2 = chineseCharsOnlyLen > 0 ? new string(' ', 6) + chineseCharsOnly : line2;

                                        lines.Add(new LineStr(line1, alignment, normalFont));
                                        lines.Add(new LineStr(line2, alignment, normalFont));
                                    }
                                    else
                                    {
                                        lines.Add(new LineStr(line1, alignment, normalFont));
                                    }
                                }

                                // A spacer row closes the parts block when there is no add-on list
                                // or the note is an empty string.
                                if (item.OrderItemAddons == null || item.Note == "")
                                {
                                    lines.Add(new LineStr("", HorizontalAlignment.Left, null));
                                }
                            }
                            
                            if (item.OrderItemAddons != null && item.OrderItemAddons.Count > 0)
                            {
                                foreach (SalesOrderItemAddOn addOn in item.OrderItemAddons)
                                {
                                    // Add-on counts are multiplied by the item quantity truncated
                                    // to int. For example, an add-on quantity of 2 on an item
                                    // quantity of 3 prints "   +6 name".
                                    int total = addOn.Qty * (int)item.Qty;
                                    lines.Add(new LineStr(string.Format("{0}+{1} {2}", new string(' ', 3), total, addOn.Name), alignment, normalFont));
                                }

                                if (item.Note == "")
                                {
                                    lines.Add(new LineStr("", HorizontalAlignment.Left, null));
                                }
                            }

                            // Each line of the note, split on newline, becomes its own row
                            // prefixed with "   **", followed by a blank row. A note of "no
                            // ice\nextra sauce" therefore gives four rows.
                            if (item.Note != null && item.Note.Length > 0)
                            {
                                string[] noteLines = item.Note.Split('\n');
                                foreach (string noteLine in noteLines)
                                {
                                    lines.Add(new LineStr(string.Format("{0}**{1}", new string(' ', 3), noteLine), alignment, null));
                                    lines.Add(new LineStr("", alignment, normalFont));
                                }
                            }
                        }
                    }
                }

                // Order-level notes are added as one row, without wrapping or splitting on
                // newlines.
                if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
                {
                    lines.Add(new LineStr(salesOrder.Notes, alignment, normalFont));
                }

                return lines.ToArray();
            }
            catch (PosControlException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Prints the standard ticket, or a label, for one order. On the drawn "[CHN]" route the
        /// heading flags come from PrintAdditional and PrintCancellation, isReprint is passed as
        /// false, and one document is printed regardless of PrintCopies. On the WinPrinter route
        /// each copy opens its own job. If a job fails, the catch closes the printer before
        /// rethrowing.
        /// </summary>
        public static bool WinPrintGroupReceipt(SalesOrder salesOrder, bool isReprint)
        {
            WinPrinter winPrinter = null;
            try
            {
                if (salesOrder.PrinterName.Contains("[CHN]"))
                {
                    PrintDocument pd = new PrintDocument();
                    pd.PrinterSettings.PrinterName = salesOrder.PrinterDestination;

                    // currentLine is declared outside the page handler, so it survives between
                    // PrintPage calls. Each new page then resumes at the first row not yet drawn,
                    // while yPos starts again at zero.
                    int currentLine = 0;
                    var lines = PrintKitchenDataArr(salesOrder, salesOrder.PrintAdditional, salesOrder.PrintCancellation, false);
                    pd.PrintPage += delegate (object sender, PrintPageEventArgs e)
                    {
                        float yPos = 0f;
                        float leftMargin = 0f;
                        float nextYPos = 0f;

                        while (currentLine < lines.Length)
                        {
                            var Font = lines[currentLine].FontType ?? new System.Drawing.Font("Consolas", 8f, FontStyle.Regular);
                            // Rows created with a null font are drawn with the regular font.
                            nextYPos = Font.GetHeight(e.Graphics);

                            // Stops the page when the next row would pass the bottom margin, and
                            // asks for another page. For example, with rows 13 units tall and a
                            // margin bottom of 1000, rows 0 to 75 are drawn. Row 76 would end at
                            // 1001, so it moves to the next page.
                            if (yPos + nextYPos > e.MarginBounds.Bottom)
                            {
                                e.HasMorePages = true;
                                return;
                            }
                            //Draw Receipt
                            if (lines[currentLine].Alignment == HorizontalAlignment.Center)
                            {
                                e.Graphics.DrawString(lines[currentLine].Data, Font, Brushes.Black,
                                leftCentre(lines[currentLine].Data, salesOrder.NumberCols) * 5, yPos);
                            }
                            else
                            {
                                e.Graphics.DrawString(lines[currentLine].Data, Font, Brushes.Black,
                                leftMargin, yPos);
                            }
                            e.Graphics.DrawString("", Font, Brushes.Black,
                            leftMargin, yPos);

                            yPos += nextYPos;
                            currentLine++;
                        }

                        e.HasMorePages = false;
                    };

                    // Print runs the handler for each page until HasMorePages is left false, after
                    // which the method reports success.
                    pd.Print();

                    return true;
                }

                winPrinter = new WinPrinter(salesOrder.PrinterDestination);
                int copies = salesOrder.PrintCopies;
                // Each copy opens, prints and closes its own print job. If Open returns false on
                // any copy, an exception built from the failed-communication resource is thrown,
                // and the earlier copies have already been printed.
                for (int i = 1; i <= copies; i++)
                {
                    if (winPrinter.Open("Eldeza - Kitchen/Bar Receipt -> " + salesOrder.PrinterDestination))
                    {
                        winPrinter.StartPrint();
                        // Printer names containing "[LBL" get label data, and their job ends with
                        // ClosePrint. All other printers get the grouped receipt, and their job
                        // ends with EndPrint without cutting the paper.
                        if (salesOrder.PrinterName != null && salesOrder.PrinterName.Contains("[LBL"))
                        {
                            winPrinter.Print(PrintLabelData(salesOrder, isOPOS: false));
                            winPrinter.ClosePrint();
                        }
                        else
                        {
                            winPrinter.Print(PrintReceiptGroupData(salesOrder, isAdditional: false, isCancelled: false, isReprint: isReprint, isOPOS: false, isNoFormat: false, salesOrder.NormalFont));
                            winPrinter.EndPrint(isCutPaper: false);
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format(Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                if (winPrinter != null)
                {
                    winPrinter.ClosePrint();
                }

                throw ex;
            }
        }

        /// <summary>
        /// Prints one drawn ticket on the "[CHN]" route for the given heading flags, always with
        /// isReprint false. It uses the same paging handler and resumable currentLine as the drawn
        /// branch of WinPrintGroupReceipt.
        /// </summary>
        private static void WinPrintCHN(SalesOrder salesOrder, bool isAdditional, bool isCancelled)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = salesOrder.PrinterDestination;

            int currentLine = 0;
            var lines = PrintKitchenDataArr(salesOrder, isAdditional, isCancelled, false);
            pd.PrintPage += delegate (object sender, PrintPageEventArgs e)
            {
                float leftMargin = 0f;
                float yPos = 0f;
                float nextYPos = 0f;

                while (currentLine < lines.Length)
                {
                    var Font = lines[currentLine].FontType ?? new System.Drawing.Font("Consolas", 8f, FontStyle.Regular);
                    nextYPos = Font.GetHeight(e.Graphics);

                    if (yPos + nextYPos > e.MarginBounds.Bottom)
                    {
                        e.HasMorePages = true;
                        return;
                    }
                    //Draw Receipt
                    if (lines[currentLine].Alignment == HorizontalAlignment.Center)
                    {
                        e.Graphics.DrawString(lines[currentLine].Data, Font, Brushes.Black,
                        leftCentre(lines[currentLine].Data, salesOrder.NumberCols) * 5, yPos);
                    }
                    else
                    {
                        e.Graphics.DrawString(lines[currentLine].Data, Font, Brushes.Black,
                        leftMargin, yPos);
                    }
                    e.Graphics.DrawString("", Font, Brushes.Black,
                    leftMargin, yPos);

                    yPos += nextYPos;
                    currentLine++;
                }

                e.HasMorePages = false;
            };

            pd.Print();
        }

        /// <summary>
        /// Prints the additional ticket, the cancelled ticket, or both. When both flags are set,
        /// the additional ticket always comes first. On the "[CHN]" route each flag produces its
        /// own PrintDocument, printed once and ignoring PrintCopies.
        /// </summary>
        public static bool WinPrintAdditionalCancelledGroupReceipt(SalesOrder salesOrder, bool isAdditional, bool isCancelled)
        {
            try
            {
                if (salesOrder.PrinterName.Contains("[CHN]"))
                {
                    if (isAdditional)
                    {
                        WinPrintCHN(salesOrder, true, false);
                    }

                    if (isCancelled)
                    {
                        WinPrintCHN(salesOrder, false, true);
                    }

                    return true;
                }

                WinPrinter winPrinter = new WinPrinter(salesOrder.PrinterDestination);
                int copies = salesOrder.PrintCopies;
                // For each copy, the additional and cancelled tickets are sent as separate print
                // jobs in that order. With both flags set and two copies, four jobs go out,
                // alternating additional and cancelled.
                for (int i = 1; i <= copies; i++)
                {
                    if (isAdditional)
                    {
                        if (winPrinter.Open("Eldeza - Kitchen/Bar Additional Receipt -> " + salesOrder.PrinterDestination))
                        {
                            winPrinter.StartPrint();
                            winPrinter.Print(PrintReceiptGroupData(salesOrder, isAdditional: true, isCancelled: false, isReprint: false, isOPOS: false, isNoFormat: false, isPrintKitchenNormalFont: salesOrder.NormalFont));
                            winPrinter.EndPrint(isCutPaper: false);
                        }
                        else
                        {
                            throw new Exception(string.Format(Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                        }
                    }

                    if (isCancelled)
                    {
                        if (winPrinter.Open("Eldeza - Kitchen/Bar Cancelled Receipt -> " + salesOrder.PrinterDestination))
                        {
                            winPrinter.StartPrint();
                            winPrinter.Print(PrintReceiptGroupData(salesOrder, isAdditional: false, isCancelled: true, isReprint: false, isOPOS: false, isNoFormat: false, isPrintKitchenNormalFont: salesOrder.NormalFont));
                            winPrinter.EndPrint(isCutPaper: false);
                        }
                        else
                        {
                            throw new Exception(string.Format(Resources.failed_communicate_with_printer, salesOrder.PrinterDestination));
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
