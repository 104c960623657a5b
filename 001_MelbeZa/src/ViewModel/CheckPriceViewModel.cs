using MelbeZa.Data;
using MelbeZa.Helper;
using MelbeZa.Model.db;
using MelbeZa.Properties;
using System;

namespace MelbeZa.ViewModel
{
    /// <summary>
    /// View model of CheckPriceWindow, the customers' price checker: a scanned code is looked up
    /// as the till's barcode scan does it, combo first, then product, then variant, and its name
    /// and price are shown.
    /// </summary>
    public class CheckPriceViewModel : ViewModelBase
    {
        public RelayCommand CheckPriceCommand { get; set; }

        private string _barcode;
        public string Barcode
        {
            get { return _barcode; }
            set { this.MutateVerbose(ref _barcode, value, RaisePropertyChanged()); }
        }

        private string _itemName;
        public string ItemName
        {
            get { return _itemName; }
            set { this.MutateVerbose(ref _itemName, value, RaisePropertyChanged()); }
        }

        private string _itemPrice;
        public string ItemPrice
        {
            get { return _itemPrice; }
            set { this.MutateVerbose(ref _itemPrice, value, RaisePropertyChanged()); }
        }

        private string _itemPhotoUrl;
        public string ItemPhotoUrl
        {
            get { return _itemPhotoUrl; }
            set { this.MutateVerbose(ref _itemPhotoUrl, value, RaisePropertyChanged()); }
        }

        public CheckPriceViewModel()
        {
            CheckPriceCommand = new RelayCommand(CheckPrice);
        }

        private void CheckPrice(object parameter)
        {
            try
            {
                if (Barcode == null || Barcode.Length == 0) return;
                ItemName = Barcode + " - " + Resources.item_not_found;
                ItemPrice = null;
                ItemPhotoUrl = null;

                ProductCombo productCombo = DataAccess.Instance.GetActiveProductComboBySKU(Store.Id, Barcode);
                if (productCombo != null)
                {
                    ShowItem(productCombo.Name, productCombo.SellPrice, productCombo.PhotoUrl);
                    return;
                }

                Product product = DataAccess.Instance.GetActiveProductBySKU(Store.Id, Barcode);
                if (product != null)
                {
                    ShowItem(product.Name, product.SellPrice, product.PhotoUrl);
                    return;
                }

                ProductVariant productVariant = DataAccess.Instance.GetActiveProductVariantBySKU(Store.Id, Barcode);
                product = productVariant == null ? null : DataAccess.Instance.GetProductById(productVariant.ProductId);
                if (product != null)
                {
                    ShowItem($"{product.Name} - {productVariant.Name}", productVariant.SellPrice, productVariant.PhotoUrl ?? product.PhotoUrl);
                }
            }
            catch (Exception ex)
            {
                ItemName = ex.Message;
            }
            finally
            {
                // The field is emptied for the next scan, as the till does after a scan.
                Barcode = "";
            }
        }

        private void ShowItem(string name, decimal price, string photoUrl)
        {
            ItemName = name;
            ItemPrice = NumberFormat.ToString(price);
            ItemPhotoUrl = photoUrl;
        }
    }
}
