/*
 * Data classes for the fries and orders views. FriesMonitorView, StatusMonitorView and
 * FriesOrdersView each extend BaseFriesInfo, which holds the warning, error and attempt-count
 * fields all three share; the remaining types are the cells and info objects those views contain.
 * ComponentStatus copies an IComponentDefinitionState into a plain status entry. Beyond defaults
 * the classes hold no logic: list properties that have an initializer start empty, and the others
 * start null.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.IxleMex.Common.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces;

namespace Brarovo.Front.Api.IxleMex.Common.Models
{
    public class FriesMonitorView : BaseFriesInfo
    {
        /// <summary>
        /// No initializer, so it is null until assigned, unlike the three lists that follow.
        /// </summary>
        public TimeIntervalCell CurrentInterval { get; set; }
        public List<FriesLevel> FriesLevels { get; set; } = new List<FriesLevel>();
        public List<TimeIntervalCell> PrevHourIntervals { get; set; } = new List<TimeIntervalCell>();
        public List<TimeIntervalCell> NextHourIntervals { get; set; } = new List<TimeIntervalCell>();
        /// <summary>
        /// A public field rather than a property, with no initializer, so it starts null.
        /// </summary>
        public BasketsLevelInfo BasketsLevels;
    }

    public class StatusMonitorView : BaseFriesInfo
    {
        public PluginStatus PluginStatus { get; set; }
    }

    public class FriesOrdersView : BaseFriesInfo
    {
        public List<OrderCell> CurrentOrders { get; set; } = new List<OrderCell>();

        /// <summary>
        /// Null until assigned, unlike CurrentOrders.
        /// </summary>
        public List<ProductInfoCell> TotalProductInfos { get; set; }
        public ErrorThatCanBeClose ErrorThatCanBeClose { get; set; }
    }

    public class ProductInfoCell
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public string ModifierName { get; set; }
    }

    public class BasketsLevelInfo
    {
        public int BasketsQuantity { get; set; }
        public CookingLevelsEnum DegreePrepared { get; set; }
    }

    /// <summary>
    /// Ячейка заказа
    /// </summary>
    public class OrderCell
    {
        public Guid Id { get; set; }
        public int SortIndex { get; set; }
        public string DataCashNumber { get; set; }
        public string Number { get; set; }
        public DateTime HeaderInfoTime { get; set; }
        public bool IsCarOrder { get; set; }
        /// <summary>
        /// No initializer, so it is null until assigned.
        /// </summary>
        public List<ProductInfoCell> ProductInfos { get; set; }
        public string OrderStatus { get; set; }
        public bool IsCanceled { get; set; }
        public bool IsMobileOrder { get; set; }

        /// <summary>
        /// Id Группы
        /// </summary>
        public Guid? GroupId { get; set; }

        /// <summary>
        /// Является ли текущий заказ заказом группы (объединяем все заказы группы для операции в ФР)
        /// </summary>
        public bool IsOwnerGroup { get; set; }

        /// <summary>
        /// Номер заказа, присланный клиентом из онлайн заказа (для связи с приложением выдачи заказов)
        /// </summary>
        public string ExternalNumber { get; set; }

        /// <summary>
        /// Номер указывающий на тип доставки
        /// </summary>
        public string SpecialPrefix { get; set; }
        
        /// <summary>
        ///  Поле отбражающее фиксированную(запланированную) длительность приготовления блюда
        /// </summary>
        public DateTime? CloseDateTime { get; set; }
        /// <summary>
        /// Поле опредлеяющее приоритет отображения времени готовности на Front или iiko
        /// </summary>
        public bool CloseDateTimePriority { get; set; }
    }

    public class ProductCell
    {
        public string ProductId { get; set; }
        public int SortIndex { get; set; }
        public string Name { get; set; }
        public int ItemsPerTray { get; set; }
        public int NumberOfTrays { get; set; }
        public string TextColor { get; set; }
        public string BgColor { get; set; }
        public bool ShowUpArrow { get; set; }
    }

    /// <summary>
    /// Every string property defaults to empty, so unset text reads as empty rather than null.
    /// </summary>
    public class TimeIntervalCell
    {
        public int SortIndex { get; set; }
        public string Interval { get; set; } = string.Empty;
        public int PlannedNumber { get; set; }
        public int ActualNumber { get; set; }
        /// <summary>
        /// Nullable, so a missing percentage can be told apart from zero; the string Percentage
        /// defaults to empty instead.
        /// </summary>
        public int? ActualNumberPercentage { get; set; }
        public string Percentage { get; set; } = string.Empty;
        public string TextColor { get; set; } = string.Empty;
        public string BgColor { get; set; } = string.Empty;
    }

    public class PluginStatus
    {
        public ComponentStatus[] ComponentStatuses { get; set; }
    }

    public class ComponentStatus
    {
        public ComponentDefinitionStateId Id { get; set; }
        /// <summary>
        /// Qualified with global:: because inside this namespace the name LoadingStatus would first
        /// resolve to Brarovo.Front.Api.IxleMex.Common.LoadingStatus.
        /// </summary>
        public global::LoadingStatus.Helpers.Enums.Status Status { get; set; }
        public string[] Messages { get; set; }

        public ComponentStatus() { }
        /// <summary>
        /// A null Status becomes the enum's default value, and the Messages array is taken as
        /// returned, not copied.
        /// </summary>
        public ComponentStatus(IComponentDefinitionState cs)
        {
            Id = cs.Id;
            Status = cs.Status.GetValueOrDefault();
            Messages = cs.Messages;
        }
    }

    public class BaseFriesInfo
    {
        public bool ShowWarning { get; set; }
        public string WarningMessage { get; set; }
        public string ErrorMessage { get; set; }
        public bool Error { get; set; }
        public int TryCount { get; set; }
        public int MaxAttempts { get; set; }
    }

    public class BaseInfo
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class ErrorThatCanBeClose
    {
        public bool IsErrorExists { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsOldOrdersError { get; set; }

        /// <summary>
        /// Starts in the no-error state with an empty, non-null message.
        /// </summary>
        public ErrorThatCanBeClose()
        {
            IsErrorExists = false;
            ErrorMessage = string.Empty;
            IsOldOrdersError = false;
        }
    }
}
