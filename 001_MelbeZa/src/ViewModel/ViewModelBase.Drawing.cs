using MelbeZa.Helper;
using MelbeZa.Model.db;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows;

namespace MelbeZa.ViewModel
{
    public abstract partial class ViewModelBase
    {
        /// <summary>
        /// One formatted line for device output, holding its alignment, font and text; the font
        /// defaults to 8 pt Consolas when none is given.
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
                FontType = font == null
                    ? new System.Drawing.Font("Consolas", 8, System.Drawing.FontStyle.Regular)
                    : font;
                Data = str;
            }
        }

        /// <summary>
        /// The y of the next drawn row.
        /// </summary>
        private int AddLine(int y, int lineHeight)
        {
            return y + lineHeight;
        }

        /// <summary>
        /// Draws the text at x, wrapped every maxLength characters, one row each, and moves y past
        /// the last row.
        /// </summary>
        private void PrintStringDrawing(string text, Font font, int maxLength, ref int y, int lineHeight, int x, PrintPageEventArgs e)
        {
            text = text ?? "";
            for (int start = 0; start == 0 || start < text.Length; start += maxLength)
            {
                e.Graphics.DrawString(text.Substring(start, Math.Min(maxLength, text.Length - start)), font, Brushes.Black, x, y);
                y = AddLine(y, lineHeight);
            }
        }

        /// <summary>
        /// Draws one order item and returns the new height. Items outside this printer's product
        /// groups draw nothing. An empty ValidProductGroupIds means every group is accepted. The
        /// font passed in is the caller's normal font, even though the parameter is named fBold.
        /// </summary>
        private int PopulateDrawingOrderItemReceiptGroup(PrinterSetting printerSetting, SalesOrderItem orderItem, Font fBold, int height, int fHeight, PrintPageEventArgs e)
        {
            StringBuilder lineStrings = new StringBuilder();

            for (int l = 0; l < printerSetting.NumberCols; l++)
            {
                lineStrings.Append("-");
            }

            // A combo is shown only if at least one of its parts belongs to an accepted group. The
            // combo title is drawn once, before the first accepted part, and only accepted parts
            // are listed under it.
            if (orderItem.ProductComboId > 0)
            {
                bool lFirst = false;

                if (orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
                {
                    foreach (SalesOrderItemProduct lOrderItemProduct in orderItem.OrderItemProducts)
                    {
                        // A blank or non-numeric id, for example from a trailing comma, throws,
                        // and the catch in the caller turns the whole ticket into 0.
                        if (TakesProductGroup(printerSetting, lOrderItemProduct.ProductGroupId))
                        {
                            if (!lFirst)
                            {
                                height += fHeight;

                                if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                                {
                                    String title = String.Format("{0} ({1})", orderItem.ItemName, orderItem.ItemVariantName);
                                    PrintDrawingItem(fBold, ref height, fHeight, e, title, printerSetting.NumberCols);
                                }
                                else
                                {
                                    String title = String.Format("{0}", orderItem.ItemName);
                                    PrintDrawingItem(fBold, ref height, fHeight, e, title, printerSetting.NumberCols);
                                }
                            }

                            lFirst = true;

                            height += fHeight;

                            if (lOrderItemProduct.ItemVariantName != null && lOrderItemProduct.ItemVariantName.Length > 0)
                            {
                                // A part's quantity is multiplied by the combo quantity. Two
                                // combos with one part each print "2x".
                                String subItemName = String.Format("  {0}x {1} ({2})", NumberFormat.ToString(lOrderItemProduct.Qty * orderItem.Qty), lOrderItemProduct.ItemName, lOrderItemProduct.ItemVariantName);
                                e.Graphics.DrawString(subItemName, fBold, Brushes.Black, new PointF(0, height));
                            }
                            else
                            {
                                String subItemName = String.Format("  {0}x {1}", NumberFormat.ToString(lOrderItemProduct.Qty * orderItem.Qty), lOrderItemProduct.ItemName);
                                e.Graphics.DrawString(subItemName, fBold, Brushes.Black, new PointF(0, height));
                            }

                            if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
                            {
                                foreach (SalesOrderItemAddOn lOrderItemAddOn in orderItem.OrderItemAddons)
                                {
                                    // In a combo, an add-on is listed only under the part
                                    // whose ProductId matches it.
                                    if (lOrderItemAddOn.ProductId == lOrderItemProduct.ProductId)
                                    {
                                        height += fHeight;

                                        // For printers whose name contains "AXQ", the add-on
                                        // quantity is multiplied by the item quantity
                                        // truncated to an int. Otherwise the add-on's own
                                        // quantity is printed.
                                        String lOrderItemAddOnQty = NumberFormat.ToString3(printerSetting.Name.Contains("AXQ") ? (lOrderItemAddOn.Qty * (int)orderItem.Qty) : lOrderItemAddOn.Qty);
                                        e.Graphics.DrawString(String.Format("  +{0} {1}", lOrderItemAddOnQty, lOrderItemAddOn.Name), fBold, Brushes.Black, new PointF(0, height));
                                    }
                                }
                            }
                        }
                    }

                    if (lFirst)
                    {
                        if (orderItem.FNote != null && orderItem.FNote.Length > 0)
                        {
                            height += fHeight;
                            e.Graphics.DrawString(Properties.Resources.notes, fBold, Brushes.Black, new PointF(0, height));
                            height += fHeight;

                            // Notes are split on '\n' so each line gets its own row. A "\r\n"
                            // input leaves the '\r' inside each line.
                            String[] notes = orderItem.FNote.Split(new char[] { '\n' });
                            foreach (String note in notes)
                            {
                                e.Graphics.DrawString(note, fBold, Brushes.Black, new PointF(0, height));
                                height += fHeight;
                            }
                        }

                        height += fHeight;
                    }
                }
            }
            else
            {
                if (TakesProductGroup(printerSetting, orderItem.ProductGroupId))
                {
                    height += fHeight;

                    if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
                    {
                        String showItemName = String.Format("{0}x {1} ({2})", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.ItemVariantName);
                        PrintDrawingItem(fBold, ref height, fHeight, e, showItemName, printerSetting.NumberCols);
                    }
                    else
                    {
                        String showItemName = String.Format("{0}x {1}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName);
                        PrintDrawingItem(fBold, ref height, fHeight, e, showItemName, printerSetting.NumberCols);
                    }

                    if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
                    {
                        foreach (SalesOrderItemAddOn lOrderItemAddOn in orderItem.OrderItemAddons)
                        {
                            height += fHeight;

                            String lOrderItemAddOnQty = NumberFormat.ToString3((printerSetting.Name.Contains("AXQ") ? (lOrderItemAddOn.Qty * (int)orderItem.Qty) : lOrderItemAddOn.Qty));
                            e.Graphics.DrawString(String.Format("   +{0} {1}", lOrderItemAddOnQty, lOrderItemAddOn.Name), fBold, Brushes.Black, new PointF(0, height));
                        }
                    }

                    if (orderItem.FNote != null && orderItem.FNote.Length > 0)
                    {
                        height += fHeight;
                        e.Graphics.DrawString(Properties.Resources.notes, fBold, Brushes.Black, new PointF(0, height));
                        height += fHeight;

                        String[] notes = orderItem.FNote.Split(new char[] { '\n' });
                        foreach (String note in notes)
                        {
                            e.Graphics.DrawString(note, fBold, Brushes.Black, new PointF(0, height));
                            height += fHeight;
                        }
                    }

                    height += fHeight;
                }
            }

            // Printers whose name contains "[AC]" get a timestamp after every item call, including
            // items that drew nothing because their group was filtered out.
            if (printerSetting.Name.Contains("[AC]"))
            {
                height += fHeight;
                e.Graphics.DrawString(DateTime.Now.ToString("dd MMM yyyy HH:mm"), fBold, Brushes.Black, new PointF(0, height));
                height += fHeight;
                height += fHeight;
            }

            return height;
        }

        /// <summary>
        /// A name longer than the column count is broken into exactly two rows. The second part is
        /// not wrapped again, so a name over twice the width runs past the edge. The caller's
        /// height ends on the last row drawn.
        /// </summary>
        private static void PrintDrawingItem(Font fBold, ref int height, int fHeight, PrintPageEventArgs e, String orderItemName, int NumberCols)
        {
            if (orderItemName.Length > NumberCols)
            {
                string firstRow = orderItemName.Substring(0, NumberCols);
                string secondRow = orderItemName.Substring(NumberCols);

                e.Graphics.DrawString(firstRow, fBold, Brushes.Black, new PointF(0, height));
                height += fHeight;
                e.Graphics.DrawString(secondRow, fBold, Brushes.Black, new PointF(0, height));
            }
            else
            {
                e.Graphics.DrawString(orderItemName, fBold, Brushes.Black, new PointF(0, height));
            }
        }
    }
}
