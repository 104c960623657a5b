/*
 * Lays out kitchen tickets, either drawn with System.Drawing onto a print page or built as plain
 * text. PrintDrawingReceiptGroup draws the header lines and picks the item lists from the mode
 * flags and the remark. It then hands each item to PopulateDrawingOrderItemReceiptGroup, which
 * filters by the comma-separated ValidProductGroupIds and uses PrintDrawingItem to wrap long
 * names. A vertical pixel cursor, height, is passed in and returned by these calls; every drawn
 * line advances it by a fixed 14 pixels. PopulateOrderItemReceiptGroupTextData appends the same
 * item layout to a StringBuilder, with optional course-line filtering and printer-name switches.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Microsoft.PointOfService;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Printing;
using Newtonsoft.Json;
using System.Configuration;
using System.Security.Policy;
using static PrinterLibrary.AppConstants;
using System.Linq;

namespace PrinterSpool
{
    partial class Program
    {
		#region DRAWING

		/// <summary>
		/// Draws one kitchen ticket page for the given mode and returns the total height used in
		/// pixels. isAdditional wins over isCancelled, which wins over isReprint; with none set it
		/// draws a new order. Any exception is rethrown, so it leaves pd.Print() and the caller
		/// answers the client with its message.
		/// </summary>
		public static int PrintDrawingReceiptGroup(SalesOrder salesOrder, bool isAdditional, bool isCancelled, bool isReprint, PrintPageEventArgs e)
		{
			try
			{
				Font fBold = new Font("Lucida Sans Typewriter", 12, FontStyle.Regular);
				Font fNormal;
				// NormalFont chooses between a regular and a bold 8-point face. This fNormal is
				// the font used for every line drawn below, including the items, where it is
				// passed in as the helper's fBold parameter.
				if (salesOrder.NormalFont)
				{
					fNormal = new Font("Lucida Sans Typewriter", 8, FontStyle.Regular);
				}
				else
				{
					fNormal = new Font("Lucida Sans Typewriter", 8, FontStyle.Bold);
				}
				// height is the y position in pixels of the next line to draw. Each line adds
				// fHeight, so adding it twice leaves one blank row.
				int fHeight = 14;
				int height = 0;

				string numberCols = ConfigurationManager.AppSettings["NumberCols"];
				// The default width is 36 character columns. colBuff turns a centring pad counted
				// in characters into pixels; for example, a 9-character title on 36 columns pads
				// (36-9)/2 = 13 by integer division, which gives x = 78.
				int numberCol = 36;
				int colBuff = 6;

				if (numberCols != null && numberCols.Length > 0)
				{
					// Int32.Parse throws on a non-numeric setting, which sends the whole ticket to
					// the catch, and that rethrows it.
					numberCol = Int32.Parse(numberCols);
				}
				// The width is written back onto the order because
				// PopulateDrawingOrderItemReceiptGroup reads NumberCols from this same object, so
				// it must be set before any item is drawn.
				salesOrder.NumberCols = numberCol;

				StringBuilder lineStrings = new StringBuilder();
				// Builds the dashed rule, one dash per column, for example 36 dashes.
				for (int l = 0; l < salesOrder.NumberCols; l++)
				{
					lineStrings.Append("-");
				}

				// Each title is centred only when it is shorter than the width; otherwise the pad
				// stays 0 and the title starts at the left edge.
				if (isAdditional)
				{
					int lPadding = 0;
					if (Properties.Resources.additionals.Length < salesOrder.NumberCols)
					{
						lPadding = (salesOrder.NumberCols - Properties.Resources.additionals.Length) / 2;
					}
					e.Graphics.DrawString(Properties.Resources.additionals, fNormal, Brushes.Black, new PointF(lPadding * colBuff, height));
				}
				else if (isCancelled)
				{
					int lPadding = 0;
					if (Properties.Resources.cancelled.Length < salesOrder.NumberCols)
					{
						lPadding = (salesOrder.NumberCols - Properties.Resources.cancelled.Length) / 2;
					}
					e.Graphics.DrawString(Properties.Resources.cancelled, fNormal, Brushes.Black, new PointF(lPadding * colBuff, height));
				}
				else if (isReprint)
				{
					int lPadding = 0;
					// The reprint title appends " (R)" and is centred on that longer string.
					string title = String.Format("{0} (R)", Properties.Resources.new_order);
					if (title.Length < salesOrder.NumberCols)
					{
						lPadding = (salesOrder.NumberCols - title.Length) / 2;
					}
					e.Graphics.DrawString(title, fNormal, Brushes.Black, new PointF(lPadding * colBuff, height));
				}
				else
				{
					int lPadding = 0;
					if (Properties.Resources.new_order.Length < salesOrder.NumberCols)
					{
						lPadding = (salesOrder.NumberCols - Properties.Resources.new_order.Length) / 2;
					}
					e.Graphics.DrawString(Properties.Resources.new_order, fNormal, Brushes.Black, new PointF(lPadding * colBuff, height));
				}

				height += fHeight;
				height += fHeight;

				e.Graphics.DrawString(salesOrder.StoreName, fNormal, Brushes.Black, new PointF(0, height));
				height += fHeight;
				height += fHeight;

				// Pairs a left label with a right label. PadRight and PadLeft only add spaces and
				// never cut text, so an over-long value pushes the right column further out.
				e.Graphics.DrawString(Properties.Resources.order_time.PadRight(salesOrder.GetReceiptHeaderLeftCols()) + Properties.Resources.served_by.PadLeft(salesOrder.GetReceiptHeaderRightCols()), fNormal, Brushes.Black, new PointF(0, height));
				height += fHeight;

				// The time comes from getOrderTime with the mode flags and is shown in 24-hour
				// form. A null ServeByName throws at PadLeft and ends up in the rethrowing catch.
				e.Graphics.DrawString(salesOrder.getOrderTime(isAdditional, isCancelled).ToString("MMM dd, yyyy HH:mm").PadRight(salesOrder.GetReceiptHeaderLeftCols()) + salesOrder.ServeByName.PadLeft(salesOrder.GetReceiptHeaderRightCols()), fNormal, Brushes.Black, new PointF(0, height));
				height += fHeight;
				height += fHeight;

				// A customer line needs a positive CustomerId. A name with CustomerId 0 is printed
				// later beside the remark instead.
				if (salesOrder.CustomerId > 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
				{
					e.Graphics.DrawString(String.Format("{0} : {1}", Properties.Resources.customer, salesOrder.CustomerName), fNormal, Brushes.Black, new PointF(0, height));
					height += fHeight;
					height += fHeight;
				}

				if (!salesOrder.HideOrderNo)
				{
					string invoice = "";
					if (salesOrder.OrderNo != null && salesOrder.OrderNo.Length > 0)
                    {
						invoice = "#" + salesOrder.OrderNo;
					}
					
					// With guests in resto mode, the right column shows the guest count. Otherwise
					// a remark shows there only if it contains none of the order-type keywords,
					// because keyword remarks are drawn later as the centred order-type line.
					if (salesOrder.IsRestoMode && salesOrder.TotalGuest > 0)
					{
						e.Graphics.DrawString(String.Format("{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()) + String.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(salesOrder.GetReceiptHeaderRightCols()), fNormal, Brushes.Black, new PointF(0, height));
					}
					else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
					{
						e.Graphics.DrawString(String.Format("{0}", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()) + salesOrder.Remark.PadLeft(salesOrder.GetReceiptHeaderRightCols()), fNormal, Brushes.Black, new PointF(0, height));
					}
				}
				else
				{
					// String.Format with an empty format yields "", so the left column is only
					// spaces and the order number stays hidden.
					if (salesOrder.IsRestoMode && salesOrder.TotalGuest > 0)
					{
						e.Graphics.DrawString(String.Format("", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()) + String.Format("{0} {1}", salesOrder.TotalGuest, Properties.Resources.guest).PadLeft(salesOrder.GetReceiptHeaderRightCols()), fNormal, Brushes.Black, new PointF(0, height));
					}
					else if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && !salesOrder.Remark.Contains("DINE-IN") && !salesOrder.Remark.Contains("TAKE-AWAY") && !salesOrder.Remark.Contains("DELIVERY") && !salesOrder.Remark.Contains("GOFOOD") && !salesOrder.Remark.Contains("GRABFOOD") && !salesOrder.Remark.Contains("SHOPEEFOOD") && !salesOrder.Remark.Contains("TRAVELOKA-EATS"))
					{
						e.Graphics.DrawString(String.Format("", salesOrder.OrderNo).PadRight(salesOrder.GetReceiptHeaderLeftCols()) + salesOrder.Remark.PadLeft(salesOrder.GetReceiptHeaderRightCols()), fNormal, Brushes.Black, new PointF(0, height));
					}
				}

				// The cursor advances even when neither branch above drew anything, leaving an
				// empty row.
				height += fHeight;

				// A rule, the item column heading and another rule frame the item list.
				e.Graphics.DrawString(lineStrings.ToString(), fNormal, Brushes.Black, new PointF(0, height));
				height += fHeight;

				e.Graphics.DrawString(Properties.Resources.item, fNormal, Brushes.Black, new PointF(0, height));
				height += fHeight;

				e.Graphics.DrawString(lineStrings.ToString(), fNormal, Brushes.Black, new PointF(0, height));
				height += fHeight;

				// With null OrderItems the whole item section is skipped, including the take-away
				// part and the additional, cancelled and active lists.
				if (salesOrder.OrderItems != null)
				{
					List<SalesOrderItem> lPrintItems = new List<SalesOrderItem>();
					List<SalesOrderItem> lPrintItemsTakeAway = null;

					// Additional mode gathers items from OrderItems whose Extra JSON has
					// FreeItemBx.Flag 1. Each one's Qty is overwritten with PrintQty on the shared
					// item object, so later readers of OrderItems see the changed quantity.
					if (isAdditional)
					{
						foreach (SalesOrderItem lItem in salesOrder.OrderItems)
						{
							// Extra is parsed with Newtonsoft.Json; malformed JSON throws and is
							// rethrown by the catch.
							SalesOrderItemExtra lExtra = lItem.Extra != null && lItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(lItem.Extra) : null;
							if (lExtra != null && lExtra.FreeItemBx != null && lExtra.FreeItemBx.Flag == 1)
							{
								lItem.Qty = lExtra.FreeItemBx.PrintQty;
								lPrintItems.Add(lItem);
							}
						}

						// This split needs the remark to equal "DINE-IN" exactly, while the header
						// checks use Contains. A remark such as "DINE-IN 2" therefore uses the
						// plain additional list.
						if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
						{
							foreach (SalesOrderItem lItem in salesOrder.AdditionalOrderItemsDineIn)
							{
								lPrintItems.Add(lItem);
							}

							// The take-away list is held by reference and printed after the
							// dine-in items under its own heading.
							lPrintItemsTakeAway = salesOrder.AdditionalOrderItemsTakeAway;
						}
						else
						{
							foreach (SalesOrderItem lItem in salesOrder.AdditionalOrderItems)
							{
								lPrintItems.Add(lItem);
							}
						}
					}
					else if (isCancelled)
					{
						// Cancelled mode uses the same gathering as additional mode, but matches
						// FreeItemBx.Flag 2.
						foreach (SalesOrderItem lItem in salesOrder.OrderItems)
						{
							SalesOrderItemExtra lExtra = lItem.Extra != null && lItem.Extra.Length > 0 ? JsonConvert.DeserializeObject<SalesOrderItemExtra>(lItem.Extra) : null;
							if (lExtra != null && lExtra.FreeItemBx != null && lExtra.FreeItemBx.Flag == 2)
							{
								lItem.Qty = lExtra.FreeItemBx.PrintQty;
								lPrintItems.Add(lItem);
							}
						}

						if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
						{
							// The dine-in list is added after the flagged items gathered just
							// above, so both are printed on a cancelled ticket.
							lPrintItems.AddRange(salesOrder.CancelledOrderItemsDineIn);
							lPrintItemsTakeAway = salesOrder.CancelledOrderItemsTakeAway;
						}
						else
						{
							// In this branch the list is replaced by CancelledOrderItems, so the
							// flagged items gathered above are not among those printed.
							lPrintItems = salesOrder.CancelledOrderItems;
						}
					}
					else
					{
						// New orders and reprints use the active lists, split the same way on an
						// exact "DINE-IN" remark.
						if (salesOrder.Remark != null && salesOrder.Remark == "DINE-IN")
						{
							lPrintItems = salesOrder.ActiveOrderItemsDineIn;
							lPrintItemsTakeAway = salesOrder.ActiveOrderItemsTakeAway;
						}
						else
						{
							lPrintItems = salesOrder.ActiveOrderItems;
						}
					}

					// If the chosen list is null this throws, and the catch then rethrows it.
					if (lPrintItems.Count > 0)
					{
						// An order-type line is drawn when resto mode has a remark containing one
						// of the keywords, or whenever a table number is set, whatever the mode.
						if ((salesOrder.IsRestoMode && salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY") || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS"))) || (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0))
						{
							// With a table number and a keyword remark, "REMARK (TABLE)" is
							// centred on the remark length alone. For example, "DINE-IN" on 36
							// columns pads (36-7)/2 = 14, so x = 84, and the table suffix extends
							// to the right of that.
							if (salesOrder.TableNo != null && salesOrder.TableNo.Length > 0)
							{
								// A table number with a null remark prints the table number
								// alone.
								if (salesOrder.Remark != null && salesOrder.Remark.Length > 0 && (salesOrder.Remark.Contains("DINE-IN") || salesOrder.Remark.Contains("TAKE-AWAY") || salesOrder.Remark.Contains("DELIVERY")  || salesOrder.Remark.Contains("GOFOOD") || salesOrder.Remark.Contains("GRABFOOD") || salesOrder.Remark.Contains("SHOPEEFOOD") || salesOrder.Remark.Contains("TRAVELOKA-EATS")))
								{
									int lPadding1 = 0;
									if ((salesOrder.Remark.Length) < salesOrder.NumberCols)
									{
										lPadding1 = (salesOrder.NumberCols - (salesOrder.Remark.Length)) / 2;
									}
									e.Graphics.DrawString(String.Format("{0} ({1})", salesOrder.Remark, salesOrder.TableNo), fNormal, Brushes.Black, new PointF(lPadding1 * colBuff, height));
								}
                                else
                                {
									int lPadding2 = 0;
									if (salesOrder.TableNo.Length < salesOrder.NumberCols)
									{
										lPadding2 = (salesOrder.NumberCols - salesOrder.TableNo.Length) / 2;
									}
									e.Graphics.DrawString(salesOrder.TableNo, fNormal, Brushes.Black, new PointF(lPadding2 * colBuff, height));
								}

								
							}
							else if (salesOrder.CustomerId == 0 && salesOrder.CustomerName != null && salesOrder.CustomerName.Length > 0)
							{
								e.Graphics.DrawString(String.Format("{0} ({1})",salesOrder.Remark, salesOrder.CustomerName), fNormal, Brushes.Black, new PointF(0, height));
							}
							else
							{
								// Remark is known to be non-null here, because without a table
								// number only the resto-mode remark condition could have let
								// control in.
								int lPadding = 0;
								if ((salesOrder.Remark.Length) < salesOrder.NumberCols)
								{
									lPadding = (salesOrder.NumberCols - (salesOrder.Remark.Length)) / 2;
								}
								e.Graphics.DrawString(salesOrder.Remark, fNormal, Brushes.Black, new PointF(lPadding * colBuff, height));
							}
							height += fHeight;
						}

						// Each item receives the current cursor and returns the advanced one. A
						// filtered-out item returns it unchanged unless the "[AC]" stamp applies.
						foreach (SalesOrderItem lPrintItem in lPrintItems)
						{
							height = PopulateDrawingOrderItemReceiptGroup(salesOrder, lPrintItem, fNormal, height, fHeight, e);
						}
					}

					// A take-away list is set only in the exact "DINE-IN" branches. It follows a
					// blank row, a rule and a centred heading; "TAKE-AWAY" on 36 columns pads 13,
					// so x = 78.
					if (lPrintItemsTakeAway != null && lPrintItemsTakeAway.Count > 0)
					{
						height += fHeight;

						e.Graphics.DrawString(lineStrings.ToString(), fNormal, Brushes.Black, new PointF(0, height));
						height += fHeight;

						String lTakeAway = "TAKE-AWAY";
						int lPadding3 = 0;
						if ((lTakeAway.Length) < salesOrder.NumberCols)
						{
							lPadding3 = (salesOrder.NumberCols - (lTakeAway.Length)) / 2;
						}
						e.Graphics.DrawString(lTakeAway, fNormal, Brushes.Black, new PointF(lPadding3 * colBuff, height));
						height += fHeight;

						foreach (SalesOrderItem lPrintItem in lPrintItemsTakeAway)
						{
							height = PopulateDrawingOrderItemReceiptGroup(salesOrder, lPrintItem, fNormal, height, fHeight, e);
						}
					}
				}

				// Order notes are drawn with one DrawString call and advance the cursor by one
				// line.
				if (salesOrder.Notes != null && salesOrder.Notes.Length > 0)
				{
					height += fHeight;
					e.Graphics.DrawString(salesOrder.Notes, fNormal, Brushes.Black, new PointF(0, height));
					height += fHeight;
				}

				// Three trailing blank rows are added as bottom margin before the total height is
				// returned.
				height += fHeight;
				height += fHeight;
				height += fHeight;

				return height;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Draws one order item at the cursor and returns the new cursor; printerSetting is the
		/// sales order itself. Combo items print a name header, then their components; plain items
		/// print "Nx name". Both are filtered against ValidProductGroupIds, where an empty or null
		/// list lets everything through.
		/// </summary>
		private static int PopulateDrawingOrderItemReceiptGroup(SalesOrder printerSetting, SalesOrderItem orderItem, Font fBold, int height, int fHeight, PrintPageEventArgs e)
		{
			StringBuilder lineStrings = new StringBuilder();

			for (int l = 0; l < printerSetting.NumberCols; l++)
			{
				lineStrings.Append("-");
			}

			// For a combo, the header shows the item name with no quantity. Each component shows
			// its quantity times the item quantity; for example, a component with Qty 2 on an item
			// with Qty 3 prints "6x".
			if (orderItem.ProductComboId > 0)
			{
				bool lFirst = false;

				// A combo with no components draws nothing, except the "[AC]" stamp.
				if (orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
				{
					foreach (SalesOrderItemProduct lOrderItemProduct in orderItem.OrderItemProducts)
					{
						// The header prints at the first component whose group id appears in the
						// list. Components before that match are skipped, because lFirst is still
						// false when the block below checks it.
						if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
						{
							string[] l1validProductGroupIds = printerSetting.ValidProductGroupIds.Split(new char[] { ',' });
							if (l1validProductGroupIds != null)
							{
								foreach (string l1validGroupId in l1validProductGroupIds)
								{
									// Each id is parsed with Convert.ToInt64. A blank or
									// non-numeric entry, for example from a trailing comma,
									// throws, and the catch in the caller rethrows it, failing the
									// whole ticket.
									if (Convert.ToInt64(l1validGroupId) == lOrderItemProduct.ProductGroupId)
									{
										// lFirst ensures that the header and its leading blank row
										// are drawn only once per combo.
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
										break;
									}
								}
							}
						}
						else
						{
							// Without a group filter, the first component triggers the header and
							// every component is then listed.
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
						}

						// Once the header is out, each component is checked against the group list
						// again, so only matching components are listed under it.
						if (lFirst)
						{
							bool lOK = false;
							if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
							{
								string[] l2validProductGroupIds = printerSetting.ValidProductGroupIds.Split(new char[] { ',' });
								if (l2validProductGroupIds != null)
								{
									foreach (string l2validGroupId in l2validProductGroupIds)
									{
										if (Convert.ToInt64(l2validGroupId) == lOrderItemProduct.ProductGroupId)
										{
											lOK = true;
											break;
										}
									}
								}
							}
							else
							{
								lOK = true;
							}

							if (lOK)
							{
								height += fHeight;

								if (lOrderItemProduct.ItemVariantName != null && lOrderItemProduct.ItemVariantName.Length > 0)
								{
									String subItemName = String.Format("  {0}x {1} ({2})", NumberFormat.ToString(lOrderItemProduct.Qty * orderItem.Qty), lOrderItemProduct.ItemName, lOrderItemProduct.ItemVariantName);
									e.Graphics.DrawString(subItemName, fBold, Brushes.Black, new PointF(0, height));
								}
								else
								{
									String subItemName = String.Format("  {0}x {1}", NumberFormat.ToString(lOrderItemProduct.Qty * orderItem.Qty), lOrderItemProduct.ItemName);
									e.Graphics.DrawString(subItemName, fBold, Brushes.Black, new PointF(0, height));
								}

								// Combo add-ons are attached to a component by ProductId. An
								// add-on is listed under every component that shares its
								// ProductId.
								if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
								{
									foreach (SalesOrderItemAddOn lOrderItemAddOn in orderItem.OrderItemAddons)
									{
										if (lOrderItemAddOn.ProductId == lOrderItemProduct.ProductId)
										{
											height += fHeight;

											// On a printer whose name contains "AXQ", the add-on
											// quantity is multiplied by the item quantity cast to
											// int; for example, add-on Qty 2 with item Qty 3
											// prints 6.
											String lOrderItemAddOnQty = NumberFormat.ToString3(printerSetting.PrinterName.Contains("AXQ") ? (lOrderItemAddOn.Qty * (int)orderItem.Qty) : lOrderItemAddOn.Qty);
											e.Graphics.DrawString(String.Format("  +{0} {1}", lOrderItemAddOnQty, lOrderItemAddOn.Name), fBold, Brushes.Black, new PointF(0, height));
										}
									}
								}
							}
						}
					}

					// Notes and the trailing blank row appear only when the combo header was
					// drawn. Notes are split on '\n' and drawn one piece per row.
					if (lFirst)
					{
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
			}
			else
			{
				// A plain item is included when its own ProductGroupId is in the list, or when
				// there is no list.
				bool lOK = false;
				if (printerSetting.ValidProductGroupIds != null && printerSetting.ValidProductGroupIds.Length > 0)
				{
					string[] lvalidProductGroupIds = printerSetting.ValidProductGroupIds.Split(new char[] { ',' });
					if (lvalidProductGroupIds != null)
					{
						foreach (string lvalidGroupId in lvalidProductGroupIds)
						{
							if (Convert.ToInt64(lvalidGroupId) == orderItem.ProductGroupId)
							{
								lOK = true;
								break;
							}
						}
					}
				}
				else
				{
					lOK = true;
				}

				if (lOK)
				{
					height += fHeight;

					if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
					{
						// The whole "Nx name (variant)" line goes through PrintDrawingItem, so a
						// long line can wrap onto a second row.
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
						// Every add-on of a plain item is listed with no ProductId matching,
						// indented three spaces instead of the two used in combos.
						foreach (SalesOrderItemAddOn lOrderItemAddOn in orderItem.OrderItemAddons)
						{
							height += fHeight;

							String lOrderItemAddOnQty = NumberFormat.ToString3((printerSetting.PrinterName.Contains("AXQ") ? (lOrderItemAddOn.Qty * (int)orderItem.Qty) : lOrderItemAddOn.Qty));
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

					// A blank row separates each printed item from the next one.
					height += fHeight;
				}
			}

			// With "[AC]" in the printer name, the current local time is stamped after every item
			// call, including items that were filtered out and drew nothing.
			if (printerSetting.PrinterName.Contains("[AC]"))
			{
				height += fHeight;
				e.Graphics.DrawString(DateTime.Now.ToString("dd MMM yyyy HH:mm"), fBold, Brushes.Black, new PointF(0, height));
				height += fHeight;
				height += fHeight;
			}

			return height;
		}

		/// <summary>
		/// Splits a name longer than NumberCols into at most two rows: the first NumberCols
		/// characters, then all the rest, with no further wrapping. For example, 50 characters on
		/// 36 columns become rows of 36 and 14. height moves only for the wrap and is left on the
		/// last row drawn, so the caller adds the next advance.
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
		#endregion

		#region COMMON TEXT
		/// <summary>
		/// Appends the text form of one order item to printString, starting each line with "\n". It
		/// uses the same combo and group-filter rules as the drawn form, plus optional course-line
		/// filters, and switches layout on markers in PrinterName.
		/// </summary>
		private static void PopulateOrderItemReceiptGroupTextData(SalesOrder salesOrder, SalesOrderItem orderItem, StringBuilder printString, SalesOrder.CourseLine courseLine = null, List<CourseLineOrderItem> courseLineOrderItems = null)
		{
			if (orderItem.ProductComboId > 0)
			{
				bool lFirst = false;

				if (orderItem.OrderItemProducts != null && orderItem.OrderItemProducts.Count > 0)
				{
					foreach (SalesOrderItemProduct lOrderItemProduct in orderItem.OrderItemProducts)
					{
						bool lShow = true;
						// When both course filters are given, courseLineOrderItems decides,
						// because its result is assigned last.
						if (courseLine != null)
						{
							lShow = courseLine.IsOrderItemProductInCourseLine(orderItem, lOrderItemProduct);
						}

						if (courseLineOrderItems != null)
						{
							lShow = isOrderItemProductInCourseLineOrderItems(orderItem, lOrderItemProduct, courseLineOrderItems);
						}

						if (lShow)
						{
							if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
							{
								string[] l0validProductGroupIds = salesOrder.ValidProductGroupIds.Split(new char[] { ',' });
								if (l0validProductGroupIds != null)
								{
									foreach (string l0validGroupId in l0validProductGroupIds)
									{
										if (Convert.ToInt64(l0validGroupId) == lOrderItemProduct.ProductGroupId)
										{
											if (!lFirst)
											{
												printString.Append("\n");

												// With "[CB1]" in the printer name, the combo header
												// is prefixed with the item quantity, written
												// without an "x".
												if (salesOrder.PrinterName.Contains("[CB1]"))
												{
													if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
													{
														printString.Append(String.Format("{0} {1} ({2})", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.ItemVariantName));
													}
													else
													{
														printString.Append(String.Format("{0} {1}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName));
													}
												}
												else
												{
													if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
													{
														printString.Append(String.Format("{0} ({1})", orderItem.ItemName, orderItem.ItemVariantName));
													}
													else
													{
														printString.Append(String.Format("{0}", orderItem.ItemName));
													}
												}
											}

											lFirst = true;
											break;
										}
									}
								}
							}
							else
							{
								if (!lFirst)
								{
									printString.Append("\n");

									if (salesOrder.PrinterName.Contains("[CB1]"))
									{
										if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
										{
											printString.Append(String.Format("{0} {1} ({2})", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.ItemVariantName));
										}
										else
										{
											printString.Append(String.Format("{0} {1}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName));
										}
									}
									else
									{
										if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
										{
											printString.Append(String.Format("{0} ({1})", orderItem.ItemName, orderItem.ItemVariantName));
										}
										else
										{
											printString.Append(String.Format("{0}", orderItem.ItemName));
										}
									}
								}

								lFirst = true;
							}
						}

						if (lFirst)
						{
							bool lOK = false;
							if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
							{
								string[] l2validProductGroupIds = salesOrder.ValidProductGroupIds.Split(new char[] { ',' });
								if (l2validProductGroupIds != null)
								{
									foreach (string l2validGroupId in l2validProductGroupIds)
									{
										if (Convert.ToInt64(l2validGroupId) == lOrderItemProduct.ProductGroupId)
										{
											lOK = true;
											break;
										}
									}
								}
							}
							else
							{
								lOK = true;
							}


							if (lOK)
							{
								// Component lines are indented three spaces and carry the
								// component quantity times the item quantity, as in the drawn
								// form.
								printString.Append("\n");
								if (lOrderItemProduct.ItemVariantName != null && lOrderItemProduct.ItemVariantName.Length > 0)
								{
									printString.Append(String.Format("   {0}x {1} ({2})", NumberFormat.ToString(lOrderItemProduct.Qty * orderItem.Qty), lOrderItemProduct.ItemName, lOrderItemProduct.ItemVariantName));
								}
								else
								{
									printString.Append(String.Format("   {0}x {1}", NumberFormat.ToString(lOrderItemProduct.Qty * orderItem.Qty), lOrderItemProduct.ItemName));
								}

								if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
								{
									foreach (SalesOrderItemAddOn lOrderItemAddOn in orderItem.OrderItemAddons)
									{
										if (lOrderItemAddOn.ProductId == lOrderItemProduct.ProductId)
										{
											// The same "AXQ" rule as the drawn form: the add-on
											// quantity is multiplied by the item quantity
											// truncated to int.
											String lOrderItemAddOnQty = NumberFormat.ToString3(salesOrder.PrinterName.Contains("AXQ") ? (lOrderItemAddOn.Qty * (int)orderItem.Qty) : lOrderItemAddOn.Qty);
											printString.Append("\n");
											printString.Append(String.Format("   +{0} {1}", lOrderItemAddOnQty, lOrderItemAddOn.Name));
										}
									}
								}
							}
						}
					}

					// Notes are appended as a single block, keeping their own line breaks. With
					// "[WL]" in the printer name, a 20-dash rule follows them; without notes, a
					// single "\n" leaves a blank line after the item.
					if (lFirst)
					{
						if (orderItem.FNote != null && orderItem.FNote.Length > 0)
						{
							printString.Append("\n");
							printString.Append(Properties.Resources.notes);
							printString.Append("\n");
							printString.Append(orderItem.FNote);
							printString.Append("\n");

							if (salesOrder.PrinterName.Contains("[WL]"))
							{
								for (int l = 0; l < 20; l++)
								{
									printString.Append("-");
								}
								printString.Append("\n");
							}
						}
						else
						{
							printString.Append("\n");
						}
					}
				}
			}
			else
			{
				// A plain item passes when its ProductGroupId is listed or when there is no list;
				// its add-ons are all printed, with no ProductId matching.
				bool lOK = false;
				if (salesOrder.ValidProductGroupIds != null && salesOrder.ValidProductGroupIds.Length > 0)
				{
					string[] l1validProductGroupIds = salesOrder.ValidProductGroupIds.Split(new char[] { ',' });
					if (l1validProductGroupIds != null)
					{
						foreach (string l1validGroupId in l1validProductGroupIds)
						{
							if (Convert.ToInt64(l1validGroupId) == orderItem.ProductGroupId)
							{
								lOK = true;
								break;
							}
						}
					}
				}
				else
				{
					lOK = true;
				}

				if (lOK)
				{
					printString.Append("\n");

					if (orderItem.ItemVariantName != null && orderItem.ItemVariantName.Length > 0)
					{
						printString.Append(String.Format("{0}x {1} ({2})", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName, orderItem.ItemVariantName));
					}
					else
					{
						printString.Append(String.Format("{0}x {1}", NumberFormat.ToString(orderItem.Qty), orderItem.ItemName));
					}

					if (orderItem.OrderItemAddons != null && orderItem.OrderItemAddons.Count > 0)
					{
						foreach (SalesOrderItemAddOn lOrderItemAddOn in orderItem.OrderItemAddons)
						{
							printString.Append("\n");

							String lOrderItemAddOnQty = NumberFormat.ToString3((salesOrder.PrinterName.Contains("AXQ") ? (lOrderItemAddOn.Qty * (int)orderItem.Qty) : lOrderItemAddOn.Qty));
							printString.Append(String.Format("   +{0} {1}", lOrderItemAddOnQty, lOrderItemAddOn.Name));
						}
					}

					// This uses the same note layout as the combo branch, including the "[WL]"
					// 20-dash rule, and appends a lone "\n" when there are no notes.
					if (orderItem.FNote != null && orderItem.FNote.Length > 0)
					{
						printString.Append("\n");
						printString.Append(Properties.Resources.notes);
						printString.Append("\n");
						printString.Append(orderItem.FNote);
						printString.Append("\n");
						if (salesOrder.PrinterName.Contains("[WL]"))
						{
							for (int l = 0; l < 20; l++)
							{
								printString.Append("-");
							}
							printString.Append("\n");
						}
					}
					else
					{
						printString.Append("\n");
					}
				}
			}
		}
		#endregion
	}
}
