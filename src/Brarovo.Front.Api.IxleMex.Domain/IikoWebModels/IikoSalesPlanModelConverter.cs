/*
 * Json.NET models for a sales-plan response: the response holds status flags and a plan, which
 * carries the current interval, product items, fries levels, per-interval service plans with
 * preparation plans and values, integer transaction counts keyed by string, and the interval list.
 * FromJson reads with Helpers.Converter settings, while ToJson writes with this namespace's
 * internal Converter, whose settings match. Collection properties start empty, so a missing JSON
 * key leaves an empty collection, though an explicit null in the JSON still sets null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Brarovo.Front.Api.IxleMex.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Brarovo.Front.Api.IxleMex.Domain.IikoWebModels
{
    public partial class IikoSalesPlanResponse
    {
        /// <summary>
        /// Inside this namespace the name Converter means the internal class below, but
        /// SerializeHelper reads with Helpers.Converter.Settings.
        /// </summary>
        public static IikoSalesPlanResponse FromJson(string json) => SerializeHelper.DeserializeWithStandartSettings<IikoSalesPlanResponse>(json);
    }

    public partial class Dimensions
    {
        [JsonProperty("x")]
        public int X { get; set; }

        [JsonProperty("y")]
        public int Y { get; set; }
    }

    public partial class IikoFriesLevels
    {
        /// <summary>
        /// The JSON text must parse as a Guid or deserialization fails.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("baseUnit")]
        public string BaseUnit { get; set; }

        [JsonProperty("values")]
        public List<PreparationPlanValue> Values { get; set; } = new List<PreparationPlanValue>();
    }

    public partial class IikoSalesPlan
    {
        /// <summary>
        /// The interval the plan belongs to, mapped from the snake_case key current_interval.
        /// </summary>
        [JsonProperty("current_interval")]
        public Interval CurrentInterval { get; set; }

        [JsonProperty("items")]
        public List<ProductItem> ProductItems { get; set; } = new List<ProductItem>();

        /// <summary>
        /// Read from the short key fri.
        /// </summary>
        [JsonProperty("fri")]
        public IikoFriesLevels FriesLevels { get; set; }

        /// <summary>
        /// Maps the key data, the same key the response uses for the whole plan, one level deeper.
        /// </summary>
        [JsonProperty("data")]
        public List<IikoServicePlan> IikoServicePlans { get; set; } = new List<IikoServicePlan>();

        /// <summary>
        /// Keys stay strings as sent; each value must be an integer.
        /// </summary>
        [JsonProperty("transactions")]
        public Dictionary<string, int> Transactions { get; set; } = new Dictionary<string, int>();

        [JsonProperty("intervals")]
        public List<Interval> Intervals { get; set; } = new List<Interval>();
    }

    public partial class IikoSalesPlanResponse
    {
        [JsonProperty("error")]
        public bool Error { get; set; }

        [JsonProperty("warning")]
        public bool Warning { get; set; }

        /// <summary>
        /// Null when the response has no data key, so check it and the Error flag before use.
        /// </summary>
        [JsonProperty("data")]
        public IikoSalesPlan IikoSalesPlan { get; set; }

        [JsonProperty("formValidationError")]
        public bool FormValidationError { get; set; }
    }

    public partial class IikoServicePlan
    {
        [JsonProperty("dimensions")]
        public Dimensions Dimensions { get; set; }

        [JsonProperty("interval_index")]
        public int IntervalIndex { get; set; }

        [JsonProperty("prep_plan")]
        public List<PreparationPlan> PreparationPlans { get; set; } = new List<PreparationPlan>();
    }

    public partial class Interval
    {
        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Because DateParseHandling is None, time strings reach these properties exactly as sent
        /// instead of being parsed as dates and reformatted.
        /// </summary>
        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("startTime")]
        public string StartTime { get; set; }

        [JsonProperty("endTime")]
        public string EndTime { get; set; }
    }

    public partial class PreparationPlan
    {
        /// <summary>
        /// Filled from item_id, whereas ProductItem.ProductId comes from prepStageItemId.
        /// </summary>
        [JsonProperty("item_id")]
        public string ProductId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sortIndex")]
        public int SortIndex { get; set; }

        [JsonProperty("unitToBaseUnitRatio")]
        public int UnitToBaseUnitRatio { get; set; }

        [JsonProperty("baseUnit")]
        public string BaseUnit { get; set; }

        [JsonProperty("values")]
        public List<PreparationPlanValue> Values { get; set; } = new List<PreparationPlanValue>();
    }

    public partial class PreparationPlanValue
    {
        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("systemQuantity")]
        public int SystemQuantity { get; set; }

        [JsonProperty("adjustedQuantity")]
        public int AdjustedQuantity { get; set; }

        [JsonProperty("adjustedBy")]
        public string AdjustedBy { get; set; }

        /// <summary>
        /// Typed object, so it holds whatever the JSON has: a raw string for a date, since date
        /// parsing is off, null, or a JToken for nested objects.
        /// </summary>
        [JsonProperty("adjustedOn")]
        public object AdjustedOn { get; set; }
    }

    public partial class ProductItem
    {
        /// <summary>
        /// Filled from prepStageItemId, not item_id as in PreparationPlan.
        /// </summary>
        [JsonProperty("prepStageItemId")]
        public string ProductId { get; set; }

        [JsonProperty("sortIndex")]
        public int SortIndex { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("storageTimeMinutes")]
        public int StorageTimeMinutes { get; set; }

        [JsonProperty("trays")]
        public int Trays { get; set; }

        [JsonProperty("rounding")]
        public decimal Rounding { get; set; }

        [JsonProperty("textColor")]
        public string TextColor { get; set; }

        [JsonProperty("bgColor")]
        public string BgColor { get; set; }

        [JsonProperty("minInTray")]
        public int MinInTray { get; set; }

        [JsonProperty("maxInTray")]
        public int MaxInTray { get; set; }

        [JsonProperty("traysAvailable")]
        public int TraysAvailable { get; set; }

        [JsonProperty("minPortion")]
        public int MinPortion { get; set; }

        /// <summary>
        /// Interval indexes as integers; empty when the key is absent.
        /// </summary>
        [JsonProperty("serveIntervals")]
        public List<int> ServeIntervals { get; set; } = new List<int>();
    }

    /// <summary>
    /// Carries most ProductItem fields with the same types, using PrepStageItemId in place of
    /// ProductId and lacking Rounding and ServeIntervals; with no JsonProperty attributes, Json.NET
    /// would use the property names as keys.
    /// </summary>
    public class ShowedFriesType
    {
        public string PrepStageItemId {
            get;
            set;
        }

        public int SortIndex {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public int StorageTimeMinutes {
            get;
            set;
        }

        public int Trays {
            get;
            set;
        }

        public string TextColor {
            get;
            set;
        }

        public string BgColor {
            get;
            set;
        }

        public int MinInTray {
            get;
            set;
        }

        public int MaxInTray {
            get;
            set;
        }

        public int TraysAvailable {
            get;
            set;
        }

        public int MinPortion {
            get;
            set;
        }
    }

    /// <summary>
    /// Internal twin of Helpers.Converter with identical settings; inside this namespace it hides
    /// that class.
    /// </summary>
    internal static class Converter
    {
        /// <summary>
        /// Extension method, so it is called as response.ToJson().
        /// </summary>
        public static string ToJson(this IikoSalesPlanResponse self) => SerializeHelper.Serialize(self, Settings);

        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            }
        };
}
}
