namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using System.Collections.Generic;
    using Brarovo.Front.Api.IxleMex.Common;
    using Brarovo.Front.Api.IxleMex.Common.Attributes;

    /// <summary>
    /// Список настроек нумерации заказов
    /// </summary>
    public class NumberCount
    {
        /// <summary>
        /// Номер следующего заказа
        /// </summary>
        [IntMaxValue(Constants.DefaultSettingsValues.DefaultExternalNumberCount)]
        public int ExternalNumberCount { get; set; }

        /// <summary>
        /// Номер следующего заказа, созданного Front
        /// </summary>
        [IntMaxValue(Constants.DefaultSettingsValues.DefaultExternalNumberCountMOP)]
        public int ExternalNumberCountMOP { get; set; }

        /// <summary>
        /// Номер следующего внутреннего заказа
        /// </summary>
        [IntMaxValue(Constants.DefaultSettingsValues.DefaultInternalNumberCount)]
        public int InternalNumberCount { get; set; }

        /// <summary>
        /// Префиксы доставок
        /// </summary>
        [StringMaxLength(Constants.DefaultSettingsValues.DefaultDeliveryPrefixMaxLength)]
        public List<DeliveryPrefix> DeliveryPrefix { get; set; } = new List<DeliveryPrefix>();
    }
}
