namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Список настроек заказов
    /// </summary>
    public class OrderSettings
    {
        /// <summary>
        /// Артикул для заказа из "машины" 
        /// </summary>
        public string CarOrder { get; set; }

        /// <summary>
        /// Артикул для заказа из приложения для мобильных телефонов 
        /// </summary>
        public string MobileOrder { get; set; }
    }
}
