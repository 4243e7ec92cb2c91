/*
 * Combined order model with an MD5 hash computed over a fixed subset of its fields. CalculateHash
 * serializes that subset to JSON and hashes its bytes; HashCode is only a settable slot that
 * CalculateHash does not fill.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using System.Collections.Generic;
    using System.Security.Cryptography;

    using Brarovo.Front.Api.IxleMex.Domain.Helpers;

    /// <summary>
    /// Описывает объедененную модель заказа.
    /// </summary>
    public class OrderInfo
    {
        public Guid Id {
            get;
            set;
        }

        public int SortIndex {
            get;
            set;
        }

        public string DataCashNumber {
            get;
            set;
        }

        public string Number {
            get;
            set;
        }

        public bool IsCarOrder {
            get;
            set;
        }

        public bool IsMobileOrder {
            get;
            set;
        }

        public List<ProductInfo> ProductInfos {
            get;
            set;
        }

        public DateTime TimeCreated {
            get;
            set;
        }

        public string OrderStatus {
            get;
            set;
        }

        public bool IsCanceled {
            get;
            set;
        }

        /// <summary>
        /// Set by the caller; CalculateHash returns a new hash and does not store it here.
        /// </summary>
        public byte[] HashCode {
            get;
            set;
        }

        public Guid? GroupId {
            get;
            set;
        }

        public bool IsOwnerGroup {
            get;
            set;
        }

        public string ExternalNumber {
            get;
            set;
        }

        public DateTime CreateDate {
            get;
            set;
        }

        public DateTime? CloseDateTime {
            get;
            set;
        }

        public bool CloseDateTimePriority {
            get;
            set;
        }

        public string SpecialPrefix {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty dictionary, so it is only null if set to null.
        /// </summary>
        public Dictionary<string, string> AllExternalData {
            get;
            set;
        } = new Dictionary<string, string>();

        /// <summary>
        /// Вычисляет хэшкод для экземпляра.
        /// </summary>
        /// <returns>Байтовый массив, содержащий хэшкод.</returns>
        public byte[] CalculateHash()
        {
            var json = this.GetJson();
            using (MD5 md5Hash = MD5.Create())
            {
                // A new MD5 instance is created and disposed on each call, and the 16-byte digest
                // goes back to the caller.
                return md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(json));
            }
        }

        private string GetJson()
        {
            // Only these twelve members enter the hash; IsCarOrder, IsMobileOrder, IsCanceled,
            // CreateDate, CloseDateTimePriority, AllExternalData and HashCode are left out, so
            // changing them keeps the hash the same. Member order here fixes the JSON order, so
            // reordering it changes every hash.
            return SerializeHelper.Serialize(new { this.Number, this.DataCashNumber, this.OrderStatus, this.Id, this.SortIndex, this.ProductInfos, this.TimeCreated, this.GroupId, this.IsOwnerGroup, this.ExternalNumber, this.CloseDateTime, this.SpecialPrefix });
        }
    }
}
