/*
 * Turns a plain product, a combo or a variant into one view model with shared id, name, currency,
 * price and photo fields, built through the three static factories. Each factory keeps its source
 * entity in the matching property. The computed getters derive display values from the copied
 * fields: formatted price, available quantity, size-specific photo URLs and photo and variant
 * flags.
 */
using MelbeZa.Helper;
using MelbeZa.Model.db;
using System;

namespace MelbeZa.Model
{
    /// <summary>
    /// View model for one sellable item; each factory below sets just one of Product, ProductCombo
    /// or ProductVariant.
    /// </summary>
    public class ProductDTO
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public string CurrencyId { get; set; }
        public decimal SellPrice { get; set; }
        public string PhotoUrl { get; set; }

        public bool HasVariant {  get; set; }
        public bool IsCombo { get; set; }
        public bool HideQty { get; set; }
        public bool IsViewProduct { get; set; }

        public Product Product { get; set; }
        public ProductCombo ProductCombo { get; set; }
        public ProductVariant ProductVariant { get; set; }


        /// <summary>
        /// Price text from NumberFormat.ToString; the raw decimal stays in SellPrice for
        /// arithmetic.
        /// </summary>
        public string FSellPrice
        {
            get
            {
                return NumberFormat.ToString(SellPrice);
            }
        }

        /// <summary>
        /// Available quantity as text. It is empty unless the item is not a combo, has a Product
        /// with TrackInventory true, and has HideQty false and HasVariant false.
        /// </summary>
        public string FQty
        {
            get
            {
                if (!IsCombo) {
                    if (Product != null && Product.TrackInventory == true) {
                        if (HideQty == false)
                        {
                            if (!HasVariant)
                            {
                                // Held units are not available, so StockQty 10 and HoldQty 3 give
                                // 7, formatted by ToString3.
                                return NumberFormat.ToString3(Product.StockQty - Product.HoldQty);
                            } else
                            {
                                return "";
                            }
                        } else
                        {
                            return "";
                        }
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Medium-size URL: every "xs_" becomes "md_", so ".../xs_a.jpg" gives ".../md_a.jpg"; a
        /// null or empty URL is returned unchanged.
        /// </summary>
        public string PhotoMDUrl
        {
            get
            {
                if (PhotoUrl != null && PhotoUrl.Length > 0)
                {
                    return PhotoUrl.Replace("xs_", "md_");
                } else
                {
                    return PhotoUrl;
                }
            }
        }

        /// <summary>
        /// Same rewrite as PhotoMDUrl, using "lg_" for the large image.
        /// </summary>
        public string PhotoLGUrl
        {
            get
            {
                if (PhotoUrl != null && PhotoUrl.Length > 0)
                {
                    return PhotoUrl.Replace("xs_", "lg_");
                }
                else
                {
                    return PhotoUrl;
                }
            }
        }

        /// <summary>
        /// True only when there is no photo URL and the DTO was built for product viewing; other
        /// entries without a photo report false.
        /// </summary>
        public bool NoPhoto
        {
            get
            {
                if (PhotoUrl != null && PhotoUrl.Length > 0)
                {
                    return false;
                }
                else
                {
                    if (IsViewProduct)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public bool NoVariant
        {
            get
            {
                return !HasVariant;
            }
        }

        /// <summary>
        /// Keeps the entity so FQty can read its stock fields; product must be non-null because its
        /// members are read directly.
        /// </summary>
        public static ProductDTO FromProduct(Product product, bool hideQty, bool isViewProduct)
        {
            ProductDTO productDTO = new ProductDTO()
            {
                Id = product.Id,
                Name = product.Name,
                CurrencyId = product.CurrencyId,
                SellPrice = product.SellPrice,
                HasVariant = product.HasVariant,
                HideQty = hideQty,
                PhotoUrl = product.PhotoUrl,
                Product = product,
                IsViewProduct = isViewProduct
            };

            return productDTO;
        }

        /// <summary>
        /// Sets IsCombo, so FQty stays empty; HasVariant keeps its default of false.
        /// </summary>
        public static ProductDTO FromProductCombo(ProductCombo productCombo, bool hideQty, bool isViewProduct)
        {
            ProductDTO productDTO = new ProductDTO()
            {
                Id = productCombo.Id,
                Name = productCombo.Name,
                CurrencyId = productCombo.CurrencyId,
                SellPrice = productCombo.SellPrice,
                HideQty = hideQty,
                IsCombo = true,
                PhotoUrl = productCombo.PhotoUrl,
                ProductCombo = productCombo,
                IsViewProduct = isViewProduct
            };

            return productDTO;
        }

        public static ProductDTO FromProductVariant(ProductVariant productVariant, bool hideQty, bool isViewProduct)
        {
            ProductDTO productDTO = new ProductDTO()
            {
                Id = productVariant.Id,
                Name = productVariant.Name,
                CurrencyId = productVariant.CurrencyId,
                SellPrice = productVariant.SellPrice,
                HideQty = hideQty,
                IsCombo = true,
                PhotoUrl = productVariant.PhotoUrl,
                ProductVariant = productVariant,
                IsViewProduct = isViewProduct
            };

            return productDTO;
        }
    }
}
