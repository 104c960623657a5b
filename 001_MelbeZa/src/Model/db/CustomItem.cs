using MelbeZa.Data;
using System;
using System.Data.SQLite;

namespace MelbeZa.Model.db
{
    /// <summary>
    /// An open item typed in at the till, kept by name so it can be picked again with its price.
    /// </summary>
    public class CustomItem
    {
        public string Id { get; set; }

        public long StoreId { get; set; }

        public string Name { get; set; }

        public decimal Price { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }

    public static class CustomItemExtensions
    {
        public static long Save(this CustomItem customItem, SQLiteConnection connection)
        {
            connection.ExecuteNonQuery(@"
                INSERT INTO CustomItem (Id, StoreId, Name, Price)
                VALUES (@Id, @StoreId, @Name, @Price)", customItem);

            return connection.LastInsertRowId;
        }
    }
}
