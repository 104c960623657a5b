using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Dapper;
using MelbeZa.Data;
using MelbeZa.Model;
using MelbeZa.Model.db;

namespace MelbeZa.Tests
{
    /// <summary>
    /// A fresh SQLite file made by DataAccess's own SetupDatabase and handed to DataAccess.Instance
    /// (InitDB needs WPF), with a signed-in store and user and a small catalogue.
    /// </summary>
    public class Till : IDisposable
    {
        public const string DeviceId = "00-11-22-33-44-55";
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melbeza-" + Guid.NewGuid().ToString("N") + ".SQLite");
        public readonly DataAccess Db = DataAccess.Instance;
        public readonly Store Store;
        public readonly User User = new User { Id = 7, Name = "Ani" };

        public Till(Action<Store> setup = null)
        {
            // The program sets the culture at start; NumberFormat reads it.
            Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
            SQLiteConnection.CreateFile(Path);
            var conn = new SQLiteConnection($"Data Source={Path};Version=3");
            conn.SetPassword("test");
            conn.Open();
            typeof(DataAccess).GetField("_dbConn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Db, conn);
            typeof(DataAccess).GetMethod("SetupDatabase", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Db, null);

            Store = new Store { Id = 1, Name = "Warung", RoleId = "CS", CurrencyId = "IDR", CurrencySymbol = "Rp", UomEnabled = "0" };
            setup?.Invoke(Store);
            Db.Store = Store;
            Db.User = User;
            new StoreInfo { Id = Store.Id }.Save(conn);

            Coffee = AddProduct(10, "Coffee", 20000, 10);
            Tea = AddProduct(11, "Tea", 15000, 10);
            new ProductVariant { Id = 12, StoreId = 1, ProductId = 11, Name = "Large", CurrencyId = "IDR", SellPrice = 18000, TrackInventory = true, StockQty = 5, Active = true }.Save(conn);
            LargeTea = Db.GetProductVariantById(12);
        }

        public SQLiteConnection Conn => Db.DbConn;
        public readonly Product Coffee, Tea;
        public readonly ProductVariant LargeTea;

        public Product AddProduct(long id, string name, decimal price, decimal stock)
        {
            new Product { Id = id, StoreId = 1, Name = name, ProductGroupId = 1, ProductGroupName = "Drinks", CurrencyId = "IDR", SellPrice = price, TrackInventory = true, StockQty = stock, Active = true }.Save(Conn);
            return Db.GetProductById(id);
        }

        /// <summary>
        /// A draft order with the given products, one each, as the POS page adds them.
        /// </summary>
        public SalesOrder Order(params Product[] products)
        {
            SalesOrder order = null;
            foreach (var product in products)
                Db.AddOrderItemByProduct(Store, User, DeviceId, ref order, product, null, 1, null);
            return Db.GetSalesOrderById(order.Id);
        }

        public SalesOrder PayCash(SalesOrder order)
        {
            return Db.UpdatePayment(Store, User, DeviceId, order, 1, "CASH", 0, 0, order.TotalAmount, "", "");
        }

        public decimal Stock(long productId) => Conn.ExecuteScalar<decimal>("SELECT StockQty FROM Product WHERE Id = @productId", new { productId });

        public void Dispose()
        {
            Conn.Close();
            SQLiteConnection.ClearAllPools();
            File.Delete(Path);
        }
    }
}
