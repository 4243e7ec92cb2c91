namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using System.Collections.Generic;
    using Brarovo.Front.Api.IxleMex.Common.Attributes;

    /// <summary>
    /// Список настроек нумерации заказов
    /// </summary>
    public class NumberCount
    {
        /// <summary>
        /// Номер следующего заказа
        /// </summary>
        [IntMaxValue(4)]
        public int ExternalNumberCount { get; set; }

        /// <summary>
        /// Номер следующего заказа, созданного Front
        /// </summary>
        [IntMaxValue(4)]
        public int ExternalNumberCountMOP { get; set; }

        /// <summary>
        /// Номер следующего внутреннего заказа
        /// </summary>
        [IntMaxValue(4)]
        public int InternalNumberCount { get; set; }

        /// <summary>
        /// Префиксы доставок
        /// </summary>
        [StringMaxLength(2)]
        public List<DeliveryPrefix> DeliveryPrefix { get; set; } = new List<DeliveryPrefix>();
    }
}
