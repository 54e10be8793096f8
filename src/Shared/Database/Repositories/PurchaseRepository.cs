/*
 * Keeps purchase records in the purchases table through DatabaseManager.Shared directly, without
 * the base repository. Data and Signature are passed through Crypto.Encrypt before they are
 * written and through Crypto.Decrypt when they are read. Each pair of calls uses the same label
 * string, so a label changed on one side only would no longer match stored rows. Records are found
 * and deleted by product_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paprika.Shared.Database.Queries;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;

namespace Paprika.Shared.Database.Repositories
{
    public class PurchaseRepository
    {
        public void Save(Purchase purchase)
        {
            // SQLite's REPLACE INTO inserts the row, or first removes any existing row that breaks
            // a uniqueness constraint, so saving again overwrites the stored record.
            var sql = "REPLACE INTO purchases (product_id, data, signature, is_refunded, last_validated) VALUES (@product_id, @data, @signature, @is_refunded, @last_validated)";

            var parameters = new Dictionary<string, dynamic>();
            parameters["product_id"] = purchase.ProductId;
            parameters["data"] = Crypto.Encrypt(purchase.Data, "Purchase Data");
            parameters["signature"] = Crypto.Encrypt(purchase.Signature, "Purchase Signature");
            parameters["is_refunded"] = purchase.IsRefunded;
            parameters["last_validated"] = purchase.LastValidated;

            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// The whole table is read at once. Each row's two stored fields are decrypted with the
        /// labels used when it was saved.
        /// </summary>
        public List<Purchase> FindPurchases()
        {
            return DatabaseManager.Shared.ExecuteReader("SELECT product_id, data, signature, is_refunded, last_validated FROM purchases", null, reader =>
            {
                return new Purchase()
                {
                    ProductId = reader.Get<string>("product_id"),
                    Data = Crypto.Decrypt(reader.Get<string>("data"), "Purchase Data"),
                    Signature = Crypto.Decrypt(reader.Get<string>("signature"), "Purchase Signature"),
                    IsRefunded = reader.Get<bool>("is_refunded"),
                    LastValidated = reader.Get<DateTime?>("last_validated")
                };
            }).ToList();
        }

        /// <summary>
        /// Removes every row with this purchase's product_id.
        /// </summary>
        public void Delete(Purchase purchase)
        {
            var sql = "DELETE FROM purchases WHERE product_id = @product_id";

            var parameters = new Dictionary<string, dynamic>();
            parameters["product_id"] = purchase.ProductId;

            DatabaseManager.Shared.ExecuteNonQuery(sql, parameters);
        }
    }
}
