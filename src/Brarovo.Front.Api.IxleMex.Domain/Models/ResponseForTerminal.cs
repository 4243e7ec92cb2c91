namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Объект-ответ на запрос состояния статуса терминала
    /// </summary>
    public class ResponseForTerminal : Response
    {
        /// <summary>
        /// Idентификатор ресторана
        /// </summary>
        public string id { get; set; }
        
        /// <summary>
        /// Внешний код ресторана
        /// </summary>
        public string code { get; set; }
        
        /// <summary>
        /// Имя Ресторана
        /// </summary>
        public string name { get; set; }
        
        /// <summary>
        /// Ресторан активен
        /// </summary>
        public bool isActive { get; set; }

        /// <summary>
        /// Показывать Источник Заказа
        /// </summary>
        public bool showOrderSource { get; set; }
        
        /// <summary>
        /// Отображать Источник Заказа
        /// </summary>
        public string[] orderSourceToShow { get; set; }

        /// <summary>
        /// Показывать тип Заказа
        /// </summary>
        public bool showOrderType { get; set; }

        /// <summary>
        /// Показывать Секцию Ресторана
        /// </summary>
        public bool showOrderSection { get; set; }
        
        /// <summary>
        /// Показывать Упаковку
        /// </summary>
        public bool showOrderItemPackingType { get; set; }

        /// <summary>
        /// Показывать Доставочный код
        /// </summary>
        public bool showQueueCode { get; set; }

        /// <summary>
        /// Показывать Невыручные Блюда
        /// </summary>
        public bool showNonRevenuePayments { get; set; }

        /// <summary>
        /// Показывать Отмененные Заказыs
        /// </summary>
        public bool showCancelledOrders { get; set; }

        /// <summary>
        /// Тип терминала в Ресторане
        /// </summary>
        public string terminalMode { get; set; }

        /// <summary>
        /// Отправлять заказ на экран выполнения целиком, только после приготовления всех его позиций, или приготовления ничего
        /// </summary>
        public bool bumpAllMultiOrders { get; set; }
    }
}
