using System;
using System.Collections.Generic;
using Brarovo.Front.Api.IxleMex.Common.Models;
using LightningFront.CommonV2.Communication.Interfaces.Window;

namespace Fries.Domain.BussinesLogic.Entities
{
    /// <summary>
    /// Окно экрана фри: план, заказы, ошибки и статусы загрузки
    /// </summary>
    public class Window : IWindow
    {
        /// <summary>
        /// Never null on a new Window, unlike the array and list members.
        /// </summary>
        public Error Error { get; set; } = new Error();
        public FriesLevel[] FriesLevels { get; set; }
        public CookingLevel CookingLevel { get; set; }
        public List<TimeIntervalCell> PrevHourIntervals { get; set; }
        public List<TimeIntervalCell> NextHourIntervals { get; set; }
        public TimeIntervalCell CurrentInterval { get; set; }
        public bool ShowWarning { get; set; }
        public string WarningMessage { get; set; }
        public Order[] Orders { get; set; }
        public Position[] TotalPositions { get; set; }

        /// <summary>
        /// Статусы загрузки экрана и плагина (пока не все успешны)
        /// </summary>
        public PluginStatus PluginStatus { get; set; }

        /// <summary>
        /// Закрываемое сообщение об ошибке (старые заказы)
        /// </summary>
        public bool ShowingErrorWithTimer { get; set; }
        /// <summary>
        /// Text of the closable error, shown while ShowingErrorWithTimer is set.
        /// </summary>
        public string MessageErrorWithTimer { get; set; }
        public bool ShowingOldOrdersError { get; set; }
        public bool HidingErrorWithTimer { get; set; }
    }

    /// <summary>
    /// Connection error state. TryCount counts up per attempt and is -1 once attempts are
    /// exhausted.
    /// </summary>
    public class Error
    {
        public bool HasError { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Номер попытки; -1 - попытки закончились
        /// </summary>
        public int TryCount { get; set; }
        public int MaxAttempts { get; set; }
        public bool IsErrorOrders { get; set; }
        public bool IsErrorMonitor { get; set; }
    }

    /// <summary>
    /// Уровень фри на экране
    /// </summary>
    public class FriesLevel : Brarovo.Front.Api.IxleMex.Common.Models.FriesLevel
    {
    }

    public class CookingLevel
    {
        public int BasketsQuantity { get; set; }
        public int DegreePrepared { get; set; }
    }

    public class Order
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public string DataCashNumber { get; set; }
        public DateTime OrderTime { get; set; }
        public string OrderStatus { get; set; }
        public string ExternalNumber { get; set; }
        public DateTime? CloseDateTime { get; set; }
        public bool CloseDateTimePriority { get; set; }
        public string SpecialPrefix { get; set; }
        public bool IsCarOrder { get; set; }
        public bool IsMobileOrder { get; set; }
        public Position[] Positions { get; set; }

        /// <summary>
        /// Заказ группы: связь с заказом слева / справа
        /// </summary>
        public bool MultiOrderToLeft { get; set; }
        public bool MultiOrderToRight { get; set; }
    }

    public class Position
    {
        /// <summary>
        /// Decimal, so fractional quantities are kept as they are.
        /// </summary>
        public decimal Count { get; set; }
        public string Modifier { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Статусы загрузки для отображения
    /// </summary>
    public class PluginStatus
    {
        /// <summary>
        /// Initialized so FillPluginStatus can AddRange without a check, and an empty status
        /// carries an empty list rather than null.
        /// </summary>
        public List<ComponentStatus> ComponentStatuses { get; set; } = new List<ComponentStatus>();
    }

    /// <summary>
    /// Статус компонента: название проверки, текст статуса, сообщения
    /// </summary>
    public class ComponentStatus
    {
        /// <summary>
        /// Display text taken from enum attributes, not the enum names.
        /// </summary>
        public string Name { get; set; }
        public string Text { get; set; }
        public string[] Messages { get; set; }
    }
}
