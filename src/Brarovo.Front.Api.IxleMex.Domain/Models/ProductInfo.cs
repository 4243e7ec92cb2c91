using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Модель данных продукта.
    /// </summary>
    public class ProductInfo
    {
        /// <summary>
        /// Описывает наименование продукта.
        /// </summary>
        public string Name {
            get;
            set;
        }

        /// <summary>
        /// Описывает количество данного продукта.
        /// </summary>
        public decimal Amount {
            get;
            set;
        }

        /// <summary>
        /// Описывает наименование группы модификаторов.
        /// </summary>
        public string ModifierName {
            get;
            set;
        }

        /// <summary>
        /// Описывает код быстрого ввода продукта.
        /// </summary>
        public string FastCode {
            get;
            set;
        }

        /// <summary>
        /// Описывает код быстрого ввода продукта составляющей основу группу модификторов.
        /// </summary>
        public string ParentFastCode {
            get;
            set;
        }

        /// <summary>
        /// Описывает номер продукта при печати заказа.
        /// </summary>
        public string Number {
            get;
            set;
        }

        /// <summary>
        /// Описывает размер продукта.
        /// </summary>
        public ProductSizeInfo Size {
            // The whole object, including Size, is serialized into OrderInfo's hash, so adding or
            // renaming a property here changes every hash.
            get;
            set;
        }

        /// <summary>
        /// Описывает время печати в Iiko.
        /// </summary>
        public DateTime PrintTime {
            // Json.NET writes a DateTime according to its Kind, so the same moment with a
            // different Kind hashes differently.
            get;
            set;
        }
    }
}
