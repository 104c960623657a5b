/*
 * Builds printer-ready strings for kitchen fire-order tickets and closing-sales reports, plus an
 * ESC/POS raster logo and helpers that find order items not yet placed in any course line. Each
 * text builder takes isOPOS to choose between OPOS escape sequences of the "\x1B|..." form and raw
 * ESC/POS control codes. isNoFormat suppresses only the OPOS formatting codes; the raw path always
 * emits its codes. Column widths come from SalesOrder getters, and each two-column row is built
 * with PadRight and PadLeft. GetLogo relies on GetBitmapData producing a row-major dot grid whose
 * index is row times width plus column.
 */
using log4net;
using log4net.Config;
using Microsoft.PointOfService;
using Newtonsoft.Json;
using PrinterLibrary;
using PrinterSpool.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Windows.Forms;

namespace PrinterSpool
{
    #region OPOS Print

    internal partial class Program
    {
        /// <summary>
        /// One log4net logger named after the declaring type, Program, shared by every part of the
        /// partial class.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds one line of text with the alignment and font it should be laid out with.
        /// </summary>
        public class LineStr
        {
            public HorizontalAlignment Alignment;
            public System.Drawing.Font FontType;
            public string Data;

            public LineStr(string str, HorizontalAlignment alignment = HorizontalAlignment.Left,
                System.Drawing.Font font = null)
            {
                Alignment = alignment;
                // A null font falls back to a new 8-point regular Consolas, so every instance
                // holds a usable font.
                FontType = font == null
                    ? new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular)
                    : font;
                Data = str;
            }
        }

        /// <summary>
        /// Returns the ticket text for one fired course. courseLineName is appended verbatim, with
        /// no line break added before it. When isPrintKitchenNormalFont is false, everything from
        /// the table line to the end is enlarged. Exceptions are rethrown to the caller, unlike
        /// PrintClosingSalesData, which returns an empty string.
        /// </summary>
        private static string PrintFireOrderData(SalesOrder salesOrder, string courseLineName, bool isOPOS, bool isNoFormat, bool isPrintKitchenNormalFont)
        {
            try
            {
                StringBuilder printString = new StringBuilder();

                // Starting state: OPOS gets normal style and centring unless isNoFormat is set;
                // the raw path sends its reset-and-setup sequence, then ESC a 1 to centre.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        printString.Append("\x1B|N");

                        printString.Append("\x1B|cA");
                    }
                }
                else
                {
                    printString.Append("\x1B!\0\r\u001Bc6\x01\x1BR3\r\n");

                    printString.Append("\u001Ba1");
                }

                // The title prints enlarged: OPOS uses the double-width sequence, and raw ESC/POS
                // uses the ESC ! print-mode command.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        printString.Append("\x1B|2C");
                    }
                }
                else
                {
                    printString.Append("\x1B!$");
                }

                printString.Append("Fire Order");

                // The same codes as the opening block restore normal size and centring after the
                // title, so the store name prints centred at regular size.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        printString.Append("\x1B|N");

                        printString.Append("\x1B|cA");
                    }
                }
                else
                {
                    printString.Append("\x1B!\0\r\u001Bc6\x01\x1BR3\r\n");

                    printString.Append("\u001Ba1");
                }

                printString.Append("\n\n");

                printString.Append(salesOrder.StoreName);
                printString.Append("\n\n");

                // Before the two-column header rows, OPOS gets only the normal-style sequence and
                // raw ESC/POS gets ESC a 0 for left alignment.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        printString.Append("\x1B|N");
                    }
                }
                else
                {
                    printString.Append("\u001Ba0");
                }

                // Each header row is a label padded right to the left column width, then a value
                // padded left to the right column width. PadRight and PadLeft never truncate, so
                // an over-long value widens the row instead of being cut.
                printString.Append(Resources.order_time.PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                printString.Append(Resources.served_by.PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                printString.Append("\n");
                // The order time uses the current culture's month abbreviation and a 24-hour
                // clock.
                printString.Append(salesOrder.OrderTime.ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                // The server name is chosen in order of priority: the cashier on a paid order
                // wins, then the user name when the store remark contains "EVSATEC", then the
                // serve-by name.
                var serveBy = salesOrder.ServeByName.PadLeft(salesOrder.GetReceiptHeaderRightCols());

                if(salesOrder.StoreRemark != null && salesOrder.StoreRemark.Contains("EVSATEC")){
                    serveBy = salesOrder.UserName.PadLeft(salesOrder.GetReceiptHeaderRightCols());
                }

                if(salesOrder.IsPaid)
                {
                    serveBy = salesOrder.CashierName.PadLeft(salesOrder.GetReceiptHeaderRightCols());
                }
                
                printString.Append(serveBy);
                printString.Append("\n\n");

                // The named-customer line needs a positive CustomerId; a customer with Id 0 but a
                // name appears instead beside the remark further down.
                if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
                {
                    printString.Append(String.Format("{0} : {1}", Resources.customer, salesOrder.CustomerName));
                    printString.Append("\n\n");
                }

                // Extra is optional JSON. Null or empty gives a default SalesOrderExtra, while
                // malformed JSON throws from DeserializeObject and leaves the method through the
                // catch blocks.
                SalesOrderExtra orderExtra = (salesOrder.Extra != null && salesOrder.Extra.Length > 0)
                    ? JsonConvert.DeserializeObject<SalesOrderExtra>(salesOrder.Extra)
                    : new SalesOrderExtra();

                // On a printer whose name contains "CO", a non-empty custom queue replaces the
                // order number and sits on its own line. The guest count that follows then starts
                // a new line without the left-column padding.
                if (salesOrder.PrinterName.Contains("CO") && orderExtra.CustomQueue != null && orderExtra.CustomQueue.Length > 0)
                {
                    printString.Append("\n");
                    printString.Append(orderExtra.CustomQueue);
                    printString.Append("\n");
                }
                else
                {
                    // A hidden or empty order number is replaced by blanks of the same left width,
                    // so the guest count still lands in the right column.
                    if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0 && !salesOrder.HideOrderNo)
                    {
                        printString.Append(String.Format("#{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                    }
                    else
                    {
                        printString.Append("".PadRight(salesOrder.GetReceiptHeaderLeftCols()));
                    }
                }

                // Example: TotalGuest 4 gives "4 " followed by the guest label, padded left to the
                // right column width.
                printString.Append(String.Format("{0} {1}", salesOrder.TotalGuest, Resources.guest).PadLeft(salesOrder.GetReceiptHeaderRightCols()));
                printString.Append("\n");

                // A rule of NumberCols dashes, the same as PrintLine builds, closes the header.
                for (int i = 0; i < salesOrder.NumberCols; i++)
                {
                    printString.Append("-");
                }

                printString.Append("\n");

                // Enlargement is switched on here and never switched off later in this method, so
                // table, remark, course text and fire notes all print enlarged unless
                // isPrintKitchenNormalFont is set.
                if (!isPrintKitchenNormalFont)
                {
                    if (isOPOS)
                    {
                        if (!isNoFormat)
                        {
                            printString.Append("\x1B|2C");
                        }
                    }
                    else
                    {
                        printString.Append("\x1B!$");
                    }
                }

                // The order-type block prints when the remark contains one of the listed tags or a
                // table number exists; a remark with no tag and no table prints nothing here.
                if ((salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS"))) || (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0))
                {
                    if (isOPOS)
                    {
                        if (!isNoFormat)
                        {
                            printString.Append("\x1B|cA");
                        }
                    }
                    else
                    {
                        printString.Append("\u001Ba1");
                    }

                    // Example: table "12" with remark "DINE-IN" prints "DINE-IN (12)"; table "12"
                    // with an untagged remark prints just "12", dropping the remark.
                    if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
                    {
                        if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
                        {
                            printString.Append(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo));
                        }
                        else
                        {
                            printString.Append(salesOrder.TableNo);
                        }
                    }
                    else
                    {
                        // Only reached when the remark holds a tag. A named customer with Id 0 is
                        // appended, as in "TAKE-AWAY (name)"; otherwise the remark prints alone.
                        if ((salesOrder.CustomerId == 0) && (salesOrder.CustomerName != null) && (salesOrder.CustomerName.Length > 0))
                        {
                            printString.Append(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.CustomerName));
                        }
                        else
                        {
                            printString.Append(salesOrder.Remark);
                        }
                    }

                    printString.Append("\n");

                    // Left alignment is restored before the blank line and the course text.
                    if (isOPOS)
                    {
                        if (!isNoFormat)
                        {
                            printString.Append("\x1B|lA");
                        }
                    }
                    else
                    {
                        printString.Append("\u001Ba0");
                    }

                    printString.Append("\n");
                }

                printString.Append(courseLineName);

                // Fire notes get their own line after the course text, and only when they are
                // non-empty.
                if (salesOrder.FireNotes != null && salesOrder.FireNotes.Length > 0)
                {
                    printString.Append("\n");
                    printString.Append(salesOrder.FireNotes);
                    printString.Append("\n");
                }

                printString.Append("\n\n");

                // Only OPOS gets the paper-cut sequence, and it is sent even when isNoFormat is
                // set; the raw path emits no cut here.
                if (isOPOS)
                {
                    printString.Append("\x1B|fP");
                }

                return printString.ToString();
            }
            catch (PosControlException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the closing-sales report text built from the given shift balance rows, in
        /// header, printed-time and item sections. Any exception yields an empty string, so one
        /// failing row discards the whole report rather than part of it.
        /// </summary>
        private static string PrintClosingSalesData(SalesOrder salesOrder, List<ShiftBalanceListItemDTO> closingSalesObjects, bool isOPOS, bool isNoFormat)
        {
            try
            {
                StringBuilder printString = new StringBuilder();

                // Same opening as the fire ticket: normal style and centring for OPOS unless
                // isNoFormat is set, and the reset sequence plus ESC a 1 for raw ESC/POS.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        printString.Append("\x1B|N");

                        printString.Append("\x1B|cA");
                    }
                }
                else
                {
                    printString.Append("\x1B!\0\r\u001Bc6\x01\x1BR3\r\n");

                    printString.Append("\u001Ba1");
                }

                printString.Append(salesOrder.StoreName);
                printString.Append("\n");
                printString.Append(Resources.closing_sales);
                printString.Append("\n\n");

                // Before the two-column rows, OPOS resets to normal style and raw ESC/POS sends
                // ESC a 0 for left alignment.
                if (isOPOS)
                {
                    if (!isNoFormat)
                    {
                        printString.Append("\x1B|N");
                    }
                }
                else
                {
                    printString.Append("\u001Ba0");
                }


                // The printed time comes from DateTime.Now when the text is built, not from the
                // order.
                printString.Append(Resources.printed.PadRight(salesOrder.GetClosingSalesHeaderLeftCols()));
                printString.Append(String.Format("{0}", DateTime.Now.ToString("dd MMM yyyy HH:mm")).PadLeft(salesOrder.GetClosingSalesHeaderRightCols()));
                printString.Append("\n\n");


                // Rows are emitted in list order. Header rows use the closing-sales header widths
                // and get no rules or blank lines; other rows use the item widths.
                foreach (ShiftBalanceListItemDTO balanceItem in closingSalesObjects)
                {
                    if (balanceItem.IsHeader == true)
                    {
                        printString.Append(balanceItem.Title.PadRight(salesOrder.GetClosingSalesHeaderLeftCols()));
                        printString.Append(String.Format("{0}", balanceItem.Value).PadLeft(salesOrder.GetClosingSalesHeaderRightCols()));
                        printString.Append("\n");
                    }
                    else
                    {
                        // A group row gets a blank line before it and a dash rule after it, and a
                        // summary row gets a dash rule above it. A row flagged as both prints a
                        // blank line, a rule, the row, then another rule.
                        if (balanceItem.IsGroup == true)
                        {
                            printString.Append("\n");
                        }

                        if (balanceItem.IsSummary == true)
                        {
                            for (int i = 0; i < salesOrder.NumberCols; i++)
                            {
                                printString.Append("-");
                            }
                            printString.Append("\n");
                        }

                        // The one-space prefix indents the title within its padded column.
                        if (balanceItem.WithSpace)
                        {
                            printString.Append(String.Format(" {0}", balanceItem.Title).PadRight(salesOrder.GetClosingSalesItemLeftCols()));
                            printString.Append(String.Format("{0}", balanceItem.Value).PadLeft(salesOrder.GetClosingSalesItemRightCols()));
                            printString.Append("\n");
                        }
                        else
                        {
                            // Title and Value are used directly here, so a null in either throws
                            // and the catch returns an empty report. The WithSpace branch and the
                            // header row pass Value through String.Format, which turns null into
                            // empty text.
                            printString.Append(balanceItem.Title.PadRight(salesOrder.GetClosingSalesItemLeftCols()));
                            printString.Append(balanceItem.Value.PadLeft(salesOrder.GetClosingSalesItemRightCols()));
                            printString.Append("\n");
                        }


                        if (balanceItem.IsGroup == true)
                        {
                            for (int i = 0; i < salesOrder.NumberCols; i++)
                            {
                                printString.Append("-");
                            }
                            printString.Append("\n");
                        }
                    }
                }

                printString.Append("\n\n");

                // As in the fire ticket, only OPOS output ends with the cut sequence.
                if (isOPOS)
                {
                    printString.Append("\x1B|fP");
                }

                return printString.ToString();
            }
            catch (PosControlException ex)
            {
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Converts an image file to ESC/POS raster commands, or returns null when the file does
        /// not exist. The bytes are mapped to a string through Latin-1, one char a byte, as
        /// WinPrinter.Print maps them back.
        /// </summary>
        private static string GetLogo(String fileName)
        {
            string returnString = "";

            if (!File.Exists(fileName))
            {
                return null;
            }
            BitmapData imageData = GetBitmapData(fileName);

            BitArray dots = imageData.Dots;
            // BitConverter gives the width's bytes in machine order. On a little-endian machine,
            // 570 becomes 58 then 2: the low and high bytes that ESC * expects as its dot count.
            byte[] width = BitConverter.GetBytes(imageData.Width);

            int offset = 0;
            MemoryStream imageStream = new MemoryStream();
            BinaryWriter imageBuffer = new BinaryWriter(imageStream);

            // ESC @ initialises the printer, then ESC 3 24 sets line spacing to 24 dots so
            // consecutive 24-dot bands touch without gaps. Writing these codes as char goes
            // through BinaryWriter's default UTF-8 encoding, which stores each code below 0x80 as
            // one byte.
            imageBuffer.Write((char)0x1B);
            imageBuffer.Write((char)0x40);

            imageBuffer.Write((char)0x1B);
            imageBuffer.Write((char)0x33);
            imageBuffer.Write((byte)24);

            // Each pass prints one band of 24 image rows; the last band may run past Height, and
            // its missing rows print blank.
            while (offset < imageData.Height)
            {
                // ESC * with mode 33 selects 24-dot double-density bit images, followed by the dot
                // count in columns.
                imageBuffer.Write((char)0x1B);
                imageBuffer.Write((char)0x2A);
                imageBuffer.Write((byte)33);
                imageBuffer.Write(width[0]);
                imageBuffer.Write(width[1]);

                for (int x = 0; x < imageData.Width; ++x)
                {
                    // Each column sends three bytes, one per 8-row group, with the top row in the
                    // most significant bit.
                    for (int k = 0; k < 3; ++k)
                    {
                        byte slice = 0;
                        for (int b = 0; b < 8; ++b)
                        {
                            // The bit index is row times Width plus column. Because offset is a
                            // multiple of 24, the row is offset + 8k + b: offset 24, k 1 and b 3
                            // give row 35. Indexes at or past dots.Length are left white.
                            int y = ((offset / 8 + k) * 8 + b) * imageData.Width + x;
                            bool v = false;
                            if (y < dots.Length)
                            {
                                v = dots[y];
                            }
                            slice |= (byte)((v ? 1 : 0) << (7 - b));
                        }

                        imageBuffer.Write(slice);
                    }
                }
                offset += 24;
                // A line feed advances the paper by the 24-dot spacing to the next band.
                imageBuffer.Write((char)0x0A);
            }

            // ESC 3 30 sets line spacing to 30 dots for the text that follows.
            imageBuffer.Write((char)0x1B);
            imageBuffer.Write((char)0x33);
            imageBuffer.Write((byte)30);


            imageBuffer.Flush();
            byte[] bytes = imageStream.ToArray();


            returnString = returnString + Encoding.GetEncoding(28591).GetString(bytes);

            return returnString;
        }

        /// <summary>
        /// Loads the image, scales it to 570 dots wide while keeping its aspect ratio, and marks
        /// each scaled pixel dark or light in a row-major BitArray.
        /// </summary>
        private static BitmapData GetBitmapData(string bmpFileName)
        {
            using (var bitmap = (Bitmap)Bitmap.FromFile(bmpFileName))
            {
                var threshold = 127;
                var index = 0;
                double multiplier = 570;

                // Example: a 285×100 image gives scale 2.0 and a 570×200 grid, where dot (x, y)
                // samples source pixel (x/2, y/2) by truncation.
                double scale = (double)(multiplier / bitmap.Width);
                int xheight = (int)(bitmap.Height * scale);
                int xwidth = (int)(bitmap.Width * scale);

                var dimensions = xwidth * xheight;
                var dots = new BitArray(dimensions);

                for (var y = 0; y < xheight; y++)
                {
                    for (var x = 0; x < xwidth; x++)
                    {
                        var _x = (int)(x / scale);
                        var _y = (int)(y / scale);
                        var color = bitmap.GetPixel(_x, _y);
                        // Luminance is weighted 0.3 R, 0.59 G and 0.11 B; values below 127 become
                        // a printed dot, so white (255) stays blank and black (0) prints.
                        var luminance = (int)(color.R * 0.3 + color.G * 0.59 + color.B * 0.11);
                        dots[index] = (luminance < threshold);
                        index++;
                    }
                }

                // Height and Width are recomputed with the same expressions as xheight and xwidth,
                // so they match the grid size used for dots.
                return new BitmapData()
                {
                    Dots = dots,
                    Height = (int)(bitmap.Height * scale),
                    Width = (int)(bitmap.Width * scale)
                };
            }
        }

        /// <summary>
        /// Returns true when some course line item names this order item. With a product, the
        /// item's OrderItemProductId must also equal the product's Id; without a product, a match
        /// on the order item is enough. Course lines with null Items are skipped, and courseLines
        /// itself must be non-null, because foreach over null throws.
        /// </summary>
        public static bool isOrderItemInCourseLines(SalesOrderItem orderItem, SalesOrderItemProduct orderItemProduct, List<SalesOrder.CourseLine> courseLines)
        {
            foreach (SalesOrder.CourseLine courseLine in courseLines)
            {
                if (courseLine.Items != null)
                {
                    foreach (SalesOrder.CourseLineItem courseLineItem in courseLine.Items)
                    {
                        if (orderItem.Id.Equals(courseLineItem.OrderItemId))
                        {
                            if (orderItemProduct != null)
                            {
                                if (courseLineItem.OrderItemProductId != null && courseLineItem.OrderItemProductId.Equals(orderItemProduct.Id))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                return true;
                            }

                        }
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Matches on order item id only, ignoring any product id, over the flat list of course
        /// line order items.
        /// </summary>
        public static bool isOrderItemInCourseLineOrderItems(SalesOrderItem orderItem, List<CourseLineOrderItem> courseLineOrderItems)
        {
            foreach (CourseLineOrderItem courseLineOrderItem in courseLineOrderItems)
            {
                if (orderItem.Id.Equals(courseLineOrderItem.OrderItemId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same rule as isOrderItemInCourseLines but over a flat list: with a product both ids must
        /// match, and without one the order item id is enough.
        /// </summary>
        public static bool isOrderItemProductInCourseLineOrderItems(SalesOrderItem orderItem, SalesOrderItemProduct orderItemProduct, List<CourseLineOrderItem> nonCategorizedCourseLineOrderItems)
        {
            foreach (CourseLineOrderItem courseLineOrderItem in nonCategorizedCourseLineOrderItems)
            {
                if (orderItem.Id.Equals(courseLineOrderItem.OrderItemId))
                {
                    if (orderItemProduct != null)
                    {
                        if (courseLineOrderItem.OrderItemProductId != null && courseLineOrderItem.OrderItemProductId.Equals(orderItemProduct.Id))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every order item, or every product of an item that has products, not already
        /// placed in a course line. Items with products are checked per product only, so an item
        /// can appear once per unassigned product. Null or empty orderItems gives an empty list.
        /// </summary>
        public static List<CourseLineOrderItem> getNonCategorizedCourseLineOrderItems(List<SalesOrderItem> orderItems, List<SalesOrder.CourseLine> courseLines)
        {
            List<CourseLineOrderItem> nonCategorizedCourseLineOrderItems = new List<CourseLineOrderItem>();

            if (orderItems != null && orderItems.Count > 0)
            {
                foreach (SalesOrderItem orderItem in orderItems)
                {
                    if (orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
                    {
                        foreach (SalesOrderItemProduct orderItemProduct in orderItem.OrderItemProducts)
                        {
                            if (!isOrderItemInCourseLines(orderItem, orderItemProduct, courseLines))
                            {
                                // Names join the variant with " - ": item "Latte" with variant
                                // "Iced" gives "Latte - Iced", and an empty variant leaves the
                                // plain name.
                                String orderItemName = orderItem.ItemName;
                                if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                                {
                                    orderItemName = orderItem.ItemName + " - " + orderItem.ItemVariantName;
                                }

                                String orderItemProductName = orderItemProduct.ItemName;
                                if (orderItemProduct.ItemVariantName != null && orderItemProduct.ItemVariantName.Length > 0)
                                {
                                    orderItemProductName = orderItemProduct.ItemName + " - " + orderItemProduct.ItemVariantName;
                                }

                                // Product entries carry both ids, both names and both quantities.
                                CourseLineOrderItem nonCategorizedCourseLineOrderItem = new CourseLineOrderItem();
                                nonCategorizedCourseLineOrderItem.OrderItemId = orderItem.Id;
                                nonCategorizedCourseLineOrderItem.OrderItemProductId = orderItemProduct.Id;
                                nonCategorizedCourseLineOrderItem.OrderItemName = orderItemName;
                                nonCategorizedCourseLineOrderItem.OrderItemProductName = orderItemProductName;
                                nonCategorizedCourseLineOrderItem.OrderItemQty = orderItem.Qty;
                                nonCategorizedCourseLineOrderItem.OrderItemProductQty = orderItemProduct.Qty;
                                nonCategorizedCourseLineOrderItems.Add(nonCategorizedCourseLineOrderItem);
                            }
                        }
                    }
                    else
                    {
                        if (!isOrderItemInCourseLines(orderItem, null, courseLines))
                        {
                            String orderItemName = orderItem.ItemName;
                            if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                            {
                                orderItemName = orderItem.ItemName + " - " + orderItem.ItemVariantName;
                            }

                            // Entries for items without products leave the product fields at their
                            // defaults.
                            CourseLineOrderItem nonCategorizedCourseLineOrderItem = new CourseLineOrderItem();
                            nonCategorizedCourseLineOrderItem.OrderItemId = orderItem.Id;
                            nonCategorizedCourseLineOrderItem.OrderItemName = orderItemName;
                            nonCategorizedCourseLineOrderItem.OrderItemQty = orderItem.Qty;
                            nonCategorizedCourseLineOrderItems.Add(nonCategorizedCourseLineOrderItem);
                        }
                    }
                }
            }

            return nonCategorizedCourseLineOrderItems;
        }

        public delegate void ASDSOnDataEvent(IntPtr Data, int nSize);

        /// <summary>
        /// Appends NumberCols dashes and a newline, the same rule written inline elsewhere; zero or
        /// less gives only the newline.
        /// </summary>
        private static void PrintLine(ref StringBuilder printString, int NumberCols)
        {
            for (int i = 0; i < NumberCols; i++)
            {
                printString.Append("-");
            }

            printString.Append("\n");
        }
    }
    #endregion
}
