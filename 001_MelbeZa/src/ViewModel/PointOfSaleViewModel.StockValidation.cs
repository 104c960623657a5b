/*
 * Checks whether the open sales order can be filled from stock, and adds custom-priced and deposit
 * lines to it. ValidateOrderItemsBeforePayment walks every active line of SalesOrder, totals how
 * much of each product or variant the whole order takes, and shows one alert listing every
 * shortage it finds. ValidateOrderItemStock tests a single line at a proposed quantity, also
 * counting held orders, unit converters and material usage, and returns a ValidateStock for the
 * first shortage or null. Both hand products that do not track inventory to
 * ValidateProductMaterialByProduct, and both flag shortages only when Store.DisallowSellNoStock is
 * set. The two add methods pass SalesOrder by reference to DataAccess and assign the result back
 * through the SalesOrder setter before refreshing the view.
 */
using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace MelbeZa.ViewModel
{
    public partial class PointOfSaleViewModel : ViewModelBase, EDCDelegate
    {
        /// <summary>
        /// Unit picked in the unit selector. ValidateOrderItemStock falls back to it when no unit
        /// is passed, and in that method's product branch any non-null unit switches the check to
        /// StockReady in this unit. Setting it raises no change notification.
        /// </summary>
        public UOM UomComboxSelected { get; set; }
        /// <summary>
        /// Backing field for SalesOrder; the setter reads its Id before overwriting it.
        /// </summary>
        private SalesOrder _salesOrder;
        /// <summary>
        /// The open order. Every set raises its change (the order number after payment, too); when
        /// another order opens, the held orders, which leave out the open one, are reloaded.
        /// </summary>
        public SalesOrder SalesOrder
        {
            get { return _salesOrder; }
            set
            {
                // Ids are compared through null propagation. Null to null counts as the same order
                // and reloads nothing. Null to an order with Id 5 compares null with 5 and
                // reloads. The old Id must be read here, before the next line replaces the field.
                bool otherOrder = _salesOrder?.Id != value?.Id;
                _salesOrder = value;
                // Raised on every set, even when the same instance comes back, so bindings pick up
                // changes DataAccess made to that instance.
                RaisePropertyChanged(nameof(SalesOrder));
                // The reload runs after the field holds the new order, so LoadHeldOrders works
                // from the order now open.
                if (otherOrder)
                    LoadHeldOrders();
            }
        }
        /// <summary>
        /// Holds the line last returned by DataAccess in AddOrderItemByCustom or
        /// AddOrderItemByDeposit. It is a plain property with no change notification.
        /// </summary>
        public SalesOrderItem SalesOrderItem { get; set; }
        public SalesOrderItemProduct SalesOrderItemProduct { get; set; }
        /// <summary>
        /// Deposit chosen for AddOrderItemByDeposit. While it is null, that method returns without
        /// adding anything or showing a message.
        /// </summary>
        public MasterDeposit SelMasterDeposit { get; set; }
        /// <summary>
        /// Passed unchanged to DataAccess.AddOrderItemByDeposit together with the selected deposit;
        /// nothing in this file assigns it.
        /// </summary>
        public decimal CustomerDepositBalance { get; set; }
        private string _customItemName;
        private decimal _customItemPrice;
        /// <summary>
        /// Name typed for a custom line. AddOrderItemByCustom rejects null or empty text and resets
        /// it to an empty string after a successful add. Writes go through MutateVerbose with
        /// RaisePropertyChanged, so bound inputs follow the value.
        /// </summary>
        public string CustomItemName
        {
            get { return _customItemName; }
            set { this.MutateVerbose(ref _customItemName, value, RaisePropertyChanged()); }
        }
        /// <summary>
        /// Price for the custom line. It is passed as is, zero included, and reset to 0 after a
        /// successful add.
        /// </summary>
        public decimal CustomItemPrice
        {
            get { return _customItemPrice; }
            set { this.MutateVerbose(ref _customItemPrice, value, RaisePropertyChanged()); }
        }

        /// <summary>
        /// Returns false after showing one stock_not_enough alert when any active line would take
        /// more than is available. Returns true when the store allows selling without stock, when
        /// every line fits, or when an exception is caught and shown. Quantities are summed as
        /// stored, with no unit converter, and held orders are not counted, which differs from
        /// ValidateOrderItemStock.
        /// </summary>
        private bool ValidateOrderItemsBeforePayment()
        {
            try
            {
                // With the flag off, nothing is looked up or checked, and the method reports
                // success whatever the stock is.
                if (!Store.DisallowSellNoStock)
                {
                    return true;
                }

                // Messages are gathered first and shown together, so the cashier sees every
                // shortage in a single alert rather than one at a time.
                List<string> errorLines = new List<string>();

                // Each line is visited in turn, but the total for its product is recomputed over
                // the whole order every time. Two lines of the same product therefore produce the
                // same total and the same message text.
                foreach (SalesOrderItem salesOrderItem in SalesOrder.ActiveOrderItems)
                {
                    // Only lines with ProductId above 1 enter the product branch. Lines with
                    // ProductId 0 or 1 are checked only when they qualify as a combo with
                    // components, and are otherwise passed over.
                    if (salesOrderItem.ProductId > 1)
                    {
                        // A product that cannot be loaded is skipped rather than reported as
                        // short.
                        Product product = DataAccess.Instance.GetProductById(salesOrderItem.ProductId);
                        if (product == null)
                        {
                            continue;
                        }

                        ProductVariant productVariant = null;
                        // The line's own variant is used when set. A product with variants but no
                        // variant on the line falls back to its first active variant, and stock is
                        // then read from that variant. A product without variants keeps
                        // productVariant null and is matched by product Id.
                        if (salesOrderItem.ProductVariantId > 0)
                        {
                            productVariant = DataAccess.Instance.GetProductVariantById(salesOrderItem.ProductVariantId);
                        }
                        else
                        {
                            if (product.HasVariant)
                            {
                                var variants = DataAccess.Instance.GetActiveProductVariants(product.Id);
                                if (variants != null && variants.Count > 0)
                                {
                                    productVariant = variants[0];
                                }
                            }
                        }


                        // The total includes the current line itself. Example for product A
                        // without variants: a line of 3, plus a combo line of 2 whose A component
                        // has Qty 3, gives 3 + 2 × 3 = 9.
                        decimal totalQty = 0;

                        foreach (SalesOrderItem orderItem in SalesOrder.ActiveOrderItems)
                        {
                            // When a variant was resolved, lines are matched by variant Id only,
                            // so lines of other variants of the same product are not added.
                            // Without a variant, matching is by product Id.
                            if (productVariant != null && orderItem.ProductVariantId == productVariant.Id)
                            {
                                totalQty += orderItem.Qty;
                            }
                            else if (productVariant == null && orderItem.ProductId == product.Id)
                            {
                                totalQty += orderItem.Qty;
                            }

                            // Component quantities are per unit of their parent line, so each is
                            // multiplied by the parent's Qty before being added.
                            if (orderItem.OrderItemProducts != null)
                            {
                                foreach (SalesOrderItemProduct op in orderItem.OrderItemProducts)
                                {
                                    if (productVariant != null && op.ProductVariantId == productVariant.Id)
                                    {
                                        totalQty += orderItem.Qty * op.Qty;
                                    }
                                    else if (productVariant == null && op.ProductId == product.Id)
                                    {
                                        totalQty += orderItem.Qty * op.Qty;
                                    }
                                }
                            }

                        }

                        // Tracked products compare the total against stock minus held quantity.
                        // Untracked products are checked through their materials instead.
                        if (product.TrackInventory)
                        {
                            if (productVariant != null)
                            {
                                // Compares against the variant's own StockQty and HoldQty, not the
                                // parent product's figures.
                                if (totalQty > productVariant.StockQty - productVariant.HoldQty)
                                {
                                    // The text reads product name, variant name, the localized
                                    // left word and the figure returned by Positive for the
                                    // available amount and the total.
                                    string msg = string.Format("- {0} {1} {2} {3}",
                                        product.Name,
                                        productVariant.Name,
                                        Resources.left,
                                        NumberFormat.ToString(Positive(productVariant.StockQty - productVariant.HoldQty, totalQty)));

                                    // Every line of the same product yields identical text here,
                                    // so this check lists the product once.
                                    if (!errorLines.Contains(msg))
                                    {
                                        errorLines.Add(msg);
                                    }
                                }
                            }
                            else
                            {
                                // With StockQty 10 and HoldQty 2, 8 is available. The total of 9
                                // from the example above exceeds it, so the product is reported.
                                if (totalQty > product.StockQty - product.HoldQty)
                                {
                                    // The same format is used for a product without variant in the
                                    // combo branch below, so a product short both as a line and as
                                    // a component is listed once.
                                    string msg = string.Format("- {0} {1} {2}",
                                        product.Name,
                                        Resources.left,
                                        NumberFormat.ToString(Positive(product.StockQty - product.HoldQty, totalQty)));

                                    if (!errorLines.Contains(msg))
                                    {
                                        errorLines.Add(msg);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The whole-order total is passed as the quantity to check. A
                            // non-empty string is treated as a shortage; null or empty means the
                            // materials suffice.
                            string materialError = ValidateProductMaterialByProduct(product, productVariant, totalQty);
                            if (materialError != null && materialError.Length > 0)
                            {
                                // Material text gets the same dash prefix so it lines up with the
                                // stock lines in the alert.
                                string msg = string.Format("- {0}", materialError);
                                if (!errorLines.Contains(msg))
                                {
                                    errorLines.Add(msg);
                                }
                            }
                        }
                    }
                    else if (salesOrderItem.ProductComboId > 1 && salesOrderItem.OrderItemProducts != null && salesOrderItem.OrderItemProducts.Count > 0)
                    {
                        // Combo line. Each component is checked on its own against a whole-order
                        // total, so a product sold both as a separate line and inside a combo is
                        // counted from both places.
                        foreach (var itemProd in salesOrderItem.OrderItemProducts)
                        {
                            // A component whose product cannot be loaded is skipped, and the next
                            // component is checked.
                            Product product = DataAccess.Instance.GetProductById(itemProd.ProductId);

                            if (product == null)
                            {
                                continue;
                            }

                            ProductVariant productVariant = null;
                            // Variant resolution is the same as for a product line: the
                            // component's own variant, or the first active variant of a product
                            // that has variants.
                            if (itemProd.ProductVariantId > 0)
                            {
                                productVariant = DataAccess.Instance.GetProductVariantById(itemProd.ProductVariantId);
                            }
                            else
                            {
                                if (product.HasVariant)
                                {
                                    var variants = DataAccess.Instance.GetActiveProductVariants(product.Id);
                                    if (variants != null && variants.Count > 0)
                                    {
                                        productVariant = variants[0];
                                    }
                                }
                            }

                            // Same whole-order total as the product branch, component quantities
                            // multiplied by their parent line's Qty.
                            decimal totalQty = 0;

                            // ActiveOrderItems is null-checked before the loop that sums the
                            // total.
                            if (SalesOrder.ActiveOrderItems != null)
                            {
                                foreach (SalesOrderItem orderItem in SalesOrder.ActiveOrderItems)
                                {
                                    if (productVariant != null && orderItem.ProductVariantId == productVariant.Id)
                                    {
                                        totalQty += orderItem.Qty;
                                    }
                                    else if (productVariant == null && orderItem.ProductId == product.Id)
                                    {
                                        totalQty += orderItem.Qty;
                                    }

                                    if (orderItem.OrderItemProducts != null)
                                    {
                                        foreach (SalesOrderItemProduct op in orderItem.OrderItemProducts)
                                        {
                                            if (productVariant != null && op.ProductVariantId == productVariant.Id)
                                            {
                                                totalQty += orderItem.Qty * op.Qty;
                                            }
                                            else if (productVariant == null && op.ProductId == product.Id)
                                            {
                                                totalQty += orderItem.Qty * op.Qty;
                                            }
                                        }
                                    }

                                }
                            }

                            // Tracked components compare against stock minus held quantity;
                            // untracked ones are checked through ValidateProductMaterialByProduct.
                            if (product.TrackInventory)
                            {
                                if (productVariant != null)
                                {
                                    if (totalQty > productVariant.StockQty - productVariant.HoldQty)
                                    {
                                        // This variant message puts a dash between product and
                                        // variant and shows the available amount without Positive.
                                        // Its text therefore differs from the same variant's
                                        // message in the product branch, and the duplicate check
                                        // keeps both lines.
                                        string msg = string.Format("- {0} - {1} {2} {3}",
                                            product.Name,
                                            productVariant.Name,
                                            Resources.left,
                                            NumberFormat.ToString(productVariant.StockQty - productVariant.HoldQty));

                                        if (!errorLines.Contains(msg))
                                        {
                                            errorLines.Add(msg);
                                        }
                                        // break ends the scan of this combo's remaining components
                                        // after its first shortage. The outer loop still goes on
                                        // to the later lines of the order.
                                        break;
                                    }
                                }
                                else
                                {
                                    if (totalQty > product.StockQty - product.HoldQty)
                                    {
                                        // Same format as the product-branch message for a product
                                        // without variant, so the duplicate check merges the two.
                                        string msg = string.Format("- {0} {1} {2}",
                                            product.Name,
                                            Resources.left,
                                            NumberFormat.ToString(Positive(product.StockQty - product.HoldQty, totalQty)));

                                        if (!errorLines.Contains(msg))
                                        {
                                            errorLines.Add(msg);
                                        }
                                        // Stops checking this combo's other components once one
                                        // product is short.
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Untracked component: the whole-order total is handed to the
                                // material check, as for a product line.
                                string materialError = ValidateProductMaterialByProduct(product, productVariant, totalQty);
                                if (materialError != null && materialError.Length > 0)
                                {
                                    string msg = string.Format("- {0}", materialError);
                                    if (!errorLines.Contains(msg))
                                    {
                                        errorLines.Add(msg);
                                    }
                                    // Stops at the first component whose materials fall short.
                                    break;
                                }
                            }
                        }
                    }
                }


                // Lines are joined with newlines into one alert body, and the caller receives
                // false.
                if (errorLines.Count > 0)
                {
                    string error = string.Join("\n", errorLines);
                    ShowAlert(Resources.stock_not_enough, error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // After the message is shown, control reaches the final return, so the method
                // reports true.
                showError(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Adds a free-text line named CustomItemName at CustomItemPrice to the open order through
        /// DataAccess, after three checks. The parameter is not read.
        /// </summary>
        private void AddOrderItemByCustom(object parameter)
        {
            try
            {
                // The name is checked first, so an empty name is reported even when custom items
                // are disabled for the store.
                if (this.CustomItemName == null || this.CustomItemName.Length == 0)
                {
                    ShowAlert(Resources.error, String.Format(Resources.field_required, Resources.name));
                    return;
                }

                // Store-level switch. When it is set, no custom line can be added, whatever the
                // inputs hold.
                if (Store.DisallowedCustomItem)
                {
                    showError(Resources.error_function_is_disabled);
                    return;
                }

                if (SalesOrder != null)
                {
                    if (SalesOrder.OrderItems != null)
                    {
                        // Any active line with ProductId 1 and a variant set blocks the add with
                        // error_mixed_deposit_transaction, so a custom line cannot join an order
                        // holding such a line.
                        foreach (SalesOrderItem salesOrderItem in SalesOrder.ActiveOrderItems)
                        {
                            if (salesOrderItem.ProductId == 1 && salesOrderItem.ProductVariantId > 0)
                            {
                                showError(Resources.error_mixed_deposit_transaction);
                                return;
                            }
                        }
                    }
                }

                // A property cannot be passed by ref, so the order goes through a local. The order
                // DataAccess leaves in it is assigned back through the setter, which raises the
                // change and reloads held orders if its Id differs.
                SalesOrder so = SalesOrder;
                SalesOrderItem = DataAccess.Instance.AddOrderItemByCustom(Store, User, MacAddress.GetPCUniqueNo(), ref so, CustomItemName, CustomItemPrice);
                SalesOrder = so;
                // The refresh runs after the assignment, so the view draws the order DataAccess
                // returned.
                RefreshOrderView(true);

                // Inputs are cleared only after a successful add. When an exception is thrown they
                // keep their values, so the entry can be retried.
                this.CustomItemName = "";
                this.CustomItemPrice = 0;

            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Adds a line for SelMasterDeposit, with CustomerDepositBalance, to the open order through
        /// DataAccess. It uses the same by-reference pattern as the custom add.
        /// </summary>
        private void AddOrderItemByDeposit()
        {
            try
            {
                // With no deposit selected, the method returns silently, without an alert.
                if (SelMasterDeposit == null)
                {
                    return;
                }

                // Same ref round-trip as AddOrderItemByCustom, so the setter sees any order
                // DataAccess returns.
                SalesOrder so = SalesOrder;
                this.SalesOrderItem = DataAccess.Instance.AddOrderItemByDeposit(Store, User, MacAddress.GetPCUniqueNo(), ref so, SelMasterDeposit, CustomerDepositBalance);
                SalesOrder = so;
                RefreshOrderView(true);
                // Customer deposit data is reloaded after the add and the refresh, with null as
                // the argument.
                LoadCustomerDeposit(null);
            }
            catch (Exception ex)
            {
                showError(ex.Message);
            }
        }

        /// <summary>
        /// Checks whether salesOrderItem can take qty in the given unit, counting what other lines
        /// of the open order and every held order already take. Returns a ValidateStock for the
        /// first shortage found, with IsShortage true and Message set, plus Error or Title
        /// depending on the branch. Returns null when nothing is short or the store allows selling
        /// without stock.
        /// </summary>
        private ValidateStock ValidateOrderItemStock(SalesOrderItem salesOrderItem, decimal qty, UOM unit = null)
        {
            // When no unit is passed, the unit from the selector is used, which may itself be
            // null.
            if (unit == null)
            {
                unit = UomComboxSelected;
            }

            ValidateStock validateStock = new ValidateStock();

            // Product lines need a ProductId above 1. Combo lines are handled in the else branch,
            // and any other line falls through to return null.
            if (salesOrderItem.ProductId > 1)  //product
            {
                Product product = DataAccess.Instance.GetProductById(salesOrderItem.ProductId);
                if (product != null)
                {
                    ProductVariant productVariant = null;
                    // Only the line's own variant Id is used. Unlike the other branches there is
                    // no fallback to a first active variant, so a line without a variant is
                    // totalled and checked by product Id.
                    if (salesOrderItem.ProductVariantId > 0)
                    {
                        productVariant = DataAccess.Instance.GetProductVariantById(salesOrderItem.ProductVariantId);
                    }
                    // With UOM on, the factor is the unit's DecimalConverter, or 1 if the unit is
                    // null; with UOM off it is 1. Example: qty 2 in a unit with DecimalConverter
                    // 12 gives totalQty 24 base units.
                    decimal unitConverter = Store.IsUomEnabled ? unit?.DecimalConverter ?? 1m : 1m;
                    decimal totalQty = qty * unitConverter;

                    // Collects only what other lines take, so a shortage message can show how much
                    // is left for this line after them.
                    decimal totalUsedBySelf = 0;

                    if (SalesOrder != null && SalesOrder.ActiveOrderItems != null)
                    {
                        foreach (SalesOrderItem orderItem in SalesOrder.ActiveOrderItems)
                        {
                            // The line itself is skipped because qty replaces its stored quantity;
                            // counting both would double it.
                            if (orderItem.Id == salesOrderItem.Id)
                            {
                                continue;
                            }

                            if (productVariant != null && orderItem.ProductVariantId == productVariant.Id)
                            {
                                // Other lines are converted with their own stored Converter, so
                                // lines kept in different units add up in base units.
                                decimal oiUnitConverter = Store.IsUomEnabled ? orderItem.Converter : 1m;
                                decimal addQty = orderItem.Qty * oiUnitConverter;
                                totalQty += addQty;
                                totalUsedBySelf += addQty;
                            }
                            else if (productVariant == null && orderItem.ProductId == product.Id)
                            {
                                decimal oiUnitConverter = Store.IsUomEnabled ? orderItem.Converter : 1m;
                                decimal addQty = orderItem.Qty * oiUnitConverter;
                                totalQty += addQty;
                                totalUsedBySelf += addQty;
                            }

                            // Components of other lines add parent Qty × component Qty × component
                            // Converter for the product or variant under check.
                            if (orderItem.OrderItemProducts.Any())
                            {
                                foreach (SalesOrderItemProduct op in orderItem.OrderItemProducts)
                                {
                                    if (productVariant != null && op.ProductVariantId == productVariant.Id)
                                    {
                                        decimal opUnitConverter = Store.IsUomEnabled ? op.Converter : 1m;
                                        decimal addQty = orderItem.Qty * op.Qty * opUnitConverter;
                                        totalQty += addQty;
                                        totalUsedBySelf += addQty;
                                    }
                                    else if (productVariant == null && op.ProductId == product.Id)
                                    {
                                        decimal opUnitConverter = Store.IsUomEnabled ? op.Converter : 1m;
                                        decimal addQty = orderItem.Qty * op.Qty * opUnitConverter;
                                        totalQty += addQty;
                                        totalUsedBySelf += addQty;
                                    }
                                }
                            }


                            // Every other line whose product lists materials adds orderItem.Qty ×
                            // material.Qty for each material matching the checked line's product
                            // or variant. These amounts count as stock used up by making that
                            // product, and no converter is applied to them.
                            if (orderItem.ProductId > 0)
                            {
                                //bikin material , pengurangan stok product material
                                Product findProduct = DataAccess.Instance.GetProductById(orderItem.ProductId);
                                // A product that cannot be loaded gives null here through the
                                // null-conditional, and its line adds no material usage.
                                ProductExtra extra = findProduct?.ExtraDeserialize;
                                if (extra != null)
                                {
                                    if (extra.Materials != null && extra.Materials.Count > 0)
                                    {
                                        foreach (ProductMaterial material in extra.Materials)
                                        {
                                            if (productVariant != null)
                                            {
                                                if (salesOrderItem.ProductVariantId != material.MaterialProductVariantId)
                                                {
                                                    continue;
                                                }
                                            }
                                            else
                                            {
                                                if (salesOrderItem.ProductId != material.MaterialProductId)
                                                {
                                                    continue;
                                                }
                                            }

                                            // material.Qty is cast to decimal before multiplying.
                                            // Example: a line of 4 whose product uses 0.5 of this
                                            // material adds 2.
                                            decimal _qty = orderItem.Qty * (decimal)material.Qty;
                                            totalQty += _qty;
                                            totalUsedBySelf += _qty;
                                        }
                                    }

                                }
                            }
                        }
                    }

                    // Held orders are counted too, so stock set aside in a parked sale is included
                    // in the total. Their converters are applied whether or not UOM is enabled,
                    // and their direct and component quantities go into totalQty only, not
                    // totalUsedBySelf.
                    if (HeldOrders != null && HeldOrders.Count > 0)
                    {
                        foreach (HeldOrderDTO heldOrder in HeldOrders)
                        {
                            if (heldOrder.SalesOrder != null && heldOrder.SalesOrder.ActiveOrderItems != null)
                            {
                                foreach (SalesOrderItem orderItem in heldOrder.SalesOrder.ActiveOrderItems)
                                {
                                    // Skipping is by line Id even across orders, so a held line
                                    // whose Id equals the checked line's Id is left out.
                                    if (orderItem.Id == salesOrderItem.Id)
                                    {
                                        continue;
                                    }

                                    if (productVariant != null && orderItem.ProductVariantId == productVariant.Id)
                                    {
                                        totalQty += orderItem.Qty * orderItem.Converter;
                                    }
                                    else if (productVariant == null && orderItem.ProductId == product.Id)
                                    {
                                        totalQty += orderItem.Qty * orderItem.Converter;
                                    }

                                    if (orderItem.OrderItemProducts != null)
                                    {
                                        foreach (SalesOrderItemProduct op in orderItem.OrderItemProducts)
                                        {
                                            if (productVariant != null && op.ProductVariantId == productVariant.Id)
                                            {
                                                totalQty += orderItem.Qty * op.Qty * op.Converter;
                                            }
                                            else if (productVariant == null && op.ProductId == product.Id)
                                            {
                                                totalQty += orderItem.Qty * op.Qty * op.Converter;
                                            }
                                        }
                                    }

                                    // Held-order material usage is added to both totalQty and
                                    // totalUsedBySelf, unlike the held direct quantities above.
                                    if (orderItem.ProductId > 0)
                                    {
                                        //bikin material , pengurangan stok product material
                                        Product findProduct = DataAccess.Instance.GetProductById(orderItem.ProductId);
                                        ProductExtra extra = findProduct?.ExtraDeserialize;
                                        if (extra != null)
                                        {
                                            if (extra.Materials != null && extra.Materials.Count > 0)
                                            {
                                                foreach (ProductMaterial material in extra.Materials)
                                                {
                                                    if (productVariant != null)
                                                    {
                                                        // Here materials are matched against the resolved
                                                        // productVariant and product ids rather than the
                                                        // checked line's ids.
                                                        if (productVariant.Id != material.MaterialProductVariantId)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (product.Id != material.MaterialProductId)
                                                        {
                                                            continue;
                                                        }
                                                    }

                                                    decimal _qty = orderItem.Qty * (decimal)material.Qty;
                                                    totalQty += _qty;
                                                    totalUsedBySelf += _qty;
                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                    }


                    // All totals are computed before this test. Nothing is flagged unless the
                    // store disallows selling without stock, so with the flag off the method
                    // returns null.
                    if (Store.DisallowSellNoStock)
                    {
                        if (product.TrackInventory)
                        {
                            // Any non-null unit, passed in or taken from UomComboxSelected,
                            // selects the StockReady comparison, whether or not UOM is enabled for
                            // the store.
                            if (unit != null)  // UOM Style                                
                            {
                                // The variant's StockReady is used when a variant was loaded,
                                // otherwise the product's. The product is already known to be
                                // non-null at this point.
                                decimal productStockReady = productVariant != null
                                    ? productVariant.StockReady
                                    : (product != null ? product.StockReady : 0);

                                if (productStockReady < totalQty)
                                {
                                    // Example: StockReady 24, DecimalConverter 12 and other lines
                                    // taking 6. A request for 2 gives totalQty 24 + 6 = 30, which
                                    // exceeds 24, and the message shows (24 - 6) / 12 = 1.5 units
                                    // left.
                                    decimal str_fixStockQty = (productStockReady - totalUsedBySelf) / unit.DecimalConverter;

                                    string txtStockQty = NumberFormat.ToString(str_fixStockQty);

                                    // The remaining amount is labelled with the unit's UomID.
                                    string txtStock = string.Format("{0} {1}",
                                        txtStockQty,
                                        unit.UomID);

                                    validateStock.Title = string.Format("{0}",
                                        Resources.stock_not_enough);

                                    // Without a variant, productVariant?.Name is null, which
                                    // string.Format writes as empty text between the dash and the
                                    // left word.
                                    validateStock.Error = string.Format("{0} - {1} {2} {3}",
                                        product.Name,
                                        productVariant?.Name,
                                        Resources.left,
                                        txtStock);

                                    // Message repeats the Error text, ends it with a period, and
                                    // adds the ignore_out_of_stock_info line after a newline.
                                    validateStock.Message = string.Format("{0} - {1} {2} {3}.\n{4}",
                                        product.Name,
                                        productVariant?.Name,
                                        Resources.left,
                                        txtStock,
                                        Resources.ignore_out_of_stock_info);

                                    validateStock.IsShortage = true;
                                }
                            }
                            else
                            {
                                // Without a unit, available stock is StockQty minus HoldQty. For a
                                // variant only Error, Message and IsShortage are filled, and Title
                                // keeps its initial value.
                                if (productVariant != null)
                                {
                                    if (productVariant.StockQty - productVariant.HoldQty < totalQty)
                                    {
                                        validateStock.Error = string.Format("{0} - {1} {2} {3}",
                                            product.Name,
                                            productVariant.Name,
                                            Resources.left,
                                            NumberFormat.ToString(Positive(productVariant.StockQty - productVariant.HoldQty, totalQty)));

                                        validateStock.Message = string.Format("{0} - {1} {2} {3}.\n{4}",
                                            product.Name,
                                            productVariant.Name,
                                            Resources.left,
                                            NumberFormat.ToString(Positive(productVariant.StockQty - productVariant.HoldQty, totalQty)),
                                            Resources.ignore_out_of_stock_info);
                                        validateStock.IsShortage = true;
                                    }
                                }
                                else
                                {
                                    // For a product without variant only Title, Message and
                                    // IsShortage are filled, and Error keeps its initial value.
                                    if (product.StockQty - product.HoldQty < totalQty)
                                    {
                                        validateStock.Title = string.Format("{0}",
                                            Resources.stock_not_enough);

                                        validateStock.Message = string.Format("{0} {1} {2}.\n{3}",
                                            product.Name,
                                            Resources.left,
                                            NumberFormat.ToString(Positive(product.StockQty - product.HoldQty, totalQty)),
                                            Resources.ignore_out_of_stock_info);
                                        validateStock.IsShortage = true;
                                    }
                                }
                            }


                        }
                        else
                        {
                            // Untracked products are checked through their materials against the
                            // full total. Any non-empty text becomes both Error and the first part
                            // of Message.
                            string materialError = ValidateProductMaterialByProduct(product, productVariant, totalQty);
                            if (materialError != null && materialError.Length > 0)
                            {
                                validateStock.Error = materialError;
                                validateStock.Message = string.Format("{0}.\n{1}", materialError, Resources.ignore_out_of_stock_info);
                                validateStock.IsShortage = true;
                            }
                        }
                    }

                    // Returns at once on a shortage; otherwise control drops to the final return
                    // null.
                    if (validateStock.IsShortage)
                    {
                        return validateStock;
                    }
                }
            }
            else if (salesOrderItem.ProductComboId > 1)
            {
                // A combo line is checked component by component, and a missing or empty component
                // list yields null.
                if (salesOrderItem.OrderItemProducts != null)
                {
                    if (salesOrderItem.OrderItemProducts.Count > 0)
                    {
                        foreach (SalesOrderItemProduct orderItemProduct in salesOrderItem.OrderItemProducts)
                        {
                            Product product = DataAccess.Instance.GetProductById(orderItemProduct.ProductId);
                            if (product == null)
                            {
                                continue;
                            }

                            ProductVariant productVariant = null;
                            // A component without a variant falls back to the product's first
                            // active variant when the product has variants. The product branch
                            // above has no such fallback.
                            if (orderItemProduct.ProductVariantId > 0)
                            {
                                productVariant = DataAccess.Instance.GetProductVariantById(orderItemProduct.ProductVariantId);
                            }
                            else
                            {
                                if (product.HasVariant)
                                {
                                    var variants = DataAccess.Instance.GetActiveProductVariants(product.Id);
                                    if (variants != null && variants.Count > 0)
                                    {
                                        productVariant = variants[0];
                                    }
                                }
                            }

                            // Each component uses its own Converter rather than the unit argument.
                            // Example: 2 combos with component Qty 3 and Converter 1 give totalQty
                            // 6.
                            decimal unitConverter = Store.IsUomEnabled ? orderItemProduct.Converter : 1m;
                            decimal totalQty = qty * orderItemProduct.Qty * unitConverter;

                            decimal totalUsedBySelf = 0;

                            if (SalesOrder != null && SalesOrder.ActiveOrderItems != null)
                            {
                                foreach (SalesOrderItem orderItem in SalesOrder.ActiveOrderItems)
                                {
                                    // The checked combo line itself is skipped, as in the product
                                    // branch, because qty stands in for its stored quantity.
                                    if (orderItem.Id == salesOrderItem.Id)
                                    {
                                        continue;
                                    }

                                    if (productVariant != null && orderItem.ProductVariantId == productVariant.Id)
                                    {
                                        decimal oiUnitConverter = Store.IsUomEnabled ? orderItem.Converter : 1m;
                                        decimal addQty = orderItem.Qty * oiUnitConverter;
                                        totalQty += addQty;
                                        totalUsedBySelf += addQty;
                                    }
                                    else if (productVariant == null && orderItem.ProductId == product.Id)
                                    {
                                        decimal oiUnitConverter = Store.IsUomEnabled ? orderItem.Converter : 1m;
                                        decimal addQty = orderItem.Qty * oiUnitConverter;
                                        totalQty += addQty;
                                        totalUsedBySelf += addQty;
                                    }

                                    // Components of other lines are added per unit of their parent
                                    // line, each converted with its own Converter when UOM is on.
                                    if (orderItem.OrderItemProducts.Any())
                                    {
                                        foreach (SalesOrderItemProduct op in orderItem.OrderItemProducts)
                                        {
                                            if (productVariant != null && op.ProductVariantId == productVariant.Id)
                                            {
                                                decimal opUnitConverter = Store.IsUomEnabled ? op.Converter : 1m;
                                                decimal addQty = orderItem.Qty * op.Qty * opUnitConverter;
                                                totalQty += addQty;
                                                totalUsedBySelf += addQty;
                                            }
                                            else if (productVariant == null && op.ProductId == product.Id)
                                            {
                                                decimal opUnitConverter = Store.IsUomEnabled ? op.Converter : 1m;
                                                decimal addQty = orderItem.Qty * op.Qty * opUnitConverter;
                                                totalQty += addQty;
                                                totalUsedBySelf += addQty;
                                            }
                                        }
                                    }


                                    // Material usage of other lines in the open order is matched
                                    // against this component's resolved product and variant.
                                    if (orderItem.ProductId > 0)
                                    {
                                        //bikin material , pengurangan stok product material
                                        Product findProduct = DataAccess.Instance.GetProductById(orderItem.ProductId);
                                        ProductExtra extra = findProduct?.ExtraDeserialize;
                                        if (extra != null)
                                        {
                                            if (extra.Materials != null && extra.Materials.Count > 0)
                                            {
                                                foreach (ProductMaterial material in extra.Materials)
                                                {
                                                    if (productVariant != null)
                                                    {
                                                        if (productVariant.Id != material.MaterialProductVariantId)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (product.Id != material.MaterialProductId)
                                                        {
                                                            continue;
                                                        }
                                                    }

                                                    decimal _qty = orderItem.Qty * (decimal)material.Qty;
                                                    totalQty += _qty;
                                                    totalUsedBySelf += _qty;
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                            // Held orders add their direct and component quantities, always with
                            // converters. Unlike the product branch, they add no material usage
                            // here.
                            if (HeldOrders != null && HeldOrders.Count > 0)
                            {
                                foreach (HeldOrderDTO heldOrder in HeldOrders)
                                {
                                    if (heldOrder.SalesOrder != null && heldOrder.SalesOrder.ActiveOrderItems != null)
                                    {
                                        foreach (SalesOrderItem orderItem in heldOrder.SalesOrder.ActiveOrderItems)
                                        {
                                            if (orderItem.Id == salesOrderItem.Id)
                                            {
                                                continue;
                                            }

                                            if (productVariant != null && orderItem.ProductVariantId == productVariant.Id)
                                            {
                                                totalQty += orderItem.Qty * orderItem.Converter;
                                            }
                                            else if (productVariant == null && orderItem.ProductId == product.Id)
                                            {
                                                totalQty += orderItem.Qty * orderItem.Converter;
                                            }

                                            if (orderItem.OrderItemProducts != null)
                                            {
                                                foreach (SalesOrderItemProduct op in orderItem.OrderItemProducts)
                                                {
                                                    if (productVariant != null && op.ProductVariantId == productVariant.Id)
                                                    {
                                                        totalQty += orderItem.Qty * op.Qty * op.Converter;
                                                    }
                                                    else if (productVariant == null && op.ProductId == product.Id)
                                                    {
                                                        totalQty += orderItem.Qty * op.Qty * op.Converter;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                            if (Store.DisallowSellNoStock)
                            {
                                if (product.TrackInventory)
                                {
                                    // The StockReady comparison is chosen by the product's or
                                    // variant's IncludeUom flag rather than by a unit. The unit
                                    // argument plays no part in this branch.
                                    bool prodVari = productVariant != null ? productVariant.IncludeUom : false;
                                    if (product.IncludeUom || prodVari)
                                    {
                                        decimal productStockReady = productVariant != null
                                        ? productVariant.StockReady
                                        : (product != null ? product.StockReady : 0);

                                        if (productStockReady < totalQty)
                                        {
                                            // The remaining amount is shown in the component's
                                            // unit: StockReady minus totalUsedBySelf, divided by
                                            // orderItemProduct.Converter, labelled with
                                            // orderItemProduct.Uom.UomID.
                                            decimal str_fixStockQty = (productStockReady - totalUsedBySelf) / orderItemProduct.Converter;

                                            string txtStockQty = NumberFormat.ToString(str_fixStockQty);
                                            string txtStock = string.Format("{0} {1}",
                                                txtStockQty,
                                                orderItemProduct.Uom.UomID);

                                            validateStock.Title = string.Format("{0}",
                                                Resources.stock_not_enough);

                                            validateStock.Error = string.Format("{0} - {1} {2} {3}",
                                                product.Name,
                                                productVariant?.Name,
                                                Resources.left,
                                                txtStock);

                                            validateStock.Message = string.Format("{0} - {1} {2} {3}.\n{4}",
                                                product.Name,
                                                productVariant?.Name,
                                                Resources.left,
                                                txtStock,
                                                Resources.ignore_out_of_stock_info);

                                            validateStock.IsShortage = true;
                                            // break stops at the first short component, so the
                                            // caller receives that component's details only.
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Without IncludeUom, stock is StockQty minus HoldQty of
                                        // the variant or product. In both of these branches Title
                                        // keeps its initial value.
                                        if (productVariant != null)
                                        {
                                            if (productVariant.StockQty - productVariant.HoldQty < totalQty)
                                            {
                                                validateStock.Message = string.Format("{0} - {1} {2} {3}.\n{4}",
                                                    product.Name,
                                                    productVariant.Name,
                                                    Resources.left,
                                                    NumberFormat.ToString(Positive(productVariant.StockQty - productVariant.HoldQty, totalQty)),
                                                    Resources.ignore_out_of_stock_info);

                                                validateStock.Error = string.Format("{0} - {1} {2} {3}",
                                                    product.Name,
                                                    productVariant.Name,
                                                    Resources.left,
                                                    NumberFormat.ToString(Positive(productVariant.StockQty - productVariant.HoldQty, totalQty)));

                                                validateStock.IsShortage = true;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (product.StockQty - product.HoldQty < totalQty)
                                            {
                                                validateStock.Message = string.Format("{0} {1} {2}.\n{3}",
                                                    product.Name,
                                                    Resources.left,
                                                    NumberFormat.ToString(Positive(product.StockQty - product.HoldQty, totalQty)),
                                                    Resources.ignore_out_of_stock_info);

                                                validateStock.Error = string.Format("{0} {1} {2}",
                                                    product.Name,
                                                    Resources.left,
                                                    NumberFormat.ToString(Positive(product.StockQty - product.HoldQty, totalQty)));

                                                validateStock.IsShortage = true;
                                                break;
                                            }
                                        }
                                    }


                                }
                                else
                                {
                                    // An untracked component is checked through its materials, and
                                    // the first non-empty result ends the loop.
                                    string materialError = ValidateProductMaterialByProduct(product, productVariant, totalQty);
                                    if (materialError != null && materialError.Length > 0)
                                    {
                                        validateStock.Error = materialError;
                                        validateStock.Message = string.Format("{0}.\n{1}", materialError, Resources.ignore_out_of_stock_info);
                                        validateStock.IsShortage = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // After the loop, a shortage from any component is returned; otherwise control
                    // reaches the final return.
                    if (validateStock.IsShortage)
                    {
                        return validateStock;
                    }
                }
            }

            // Reached when nothing is short, when the store allows selling without stock, when the
            // product cannot be loaded, or when the line has neither a ProductId nor a
            // ProductComboId above 1.
            return null;
        }

    }
}
