namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Модель данных размера продукта.
    /// </summary>
    public class ProductSizeInfo
    {
        /// <summary>
        /// Наименование размера.
        /// </summary>
        public string Name {
            // Serialized inside ProductInfo into OrderInfo's hash, so changing these properties
            // changes computed hashes.
            get;
            set;
        }

        /// <summary>
        /// Индекс на Front.
        /// </summary>
        public int MenuIndex {
            get;
            set;
        }

        /// <summary>
        /// Наименование размера для отображения на кухне.
        /// </summary>
        public string KitchenName {
            get;
            set;
        }
    }
}
