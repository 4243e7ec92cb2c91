/*
 * String and integer constants shared across the API: data keys, a relative web API path, a folder
 * name, an interval, default setting counts, error identifiers and an event-log name.
 */
namespace Brarovo.Front.Api.IxleMex.Common
{
    /// <summary>
    /// Every member is const, so the values are copied into compiled callers; changing one needs a
    /// rebuild of the assemblies that use it.
    /// </summary>
    public class Constants
    {
        public const string SaveOrder = "SaveTime";
        public const string CashNumberKey = "ORDER_CASH_NUMBER";
        public const string OrderStatusKey = "ORDER_STATUS";
        public const string DateShown = "DATE_SHOWN";
        public const string KitchenOrderCreateTime = "CreateTime";
        public const string KDSBalancePluginData = "Brarovo.Front.Api.KDSBalancePlugin.Data";
        public const string WebApiFriesUrl = "/api/internal/fri/data";
        public const int PeriodIntervalInMinutes = 15;
        public const string AppdataFolderName = "Fries";
        public const string TerminalNotFoundIikoText = "Terminal with provided code not found!";
        
        public static class DefaultSettingsValues
        {
            public const int DefaultExternalNumberCount = 4;
            public const int DefaultExternalNumberCountMOP = 4;
            public const int DefaultInternalNumberCount = 4;
            public const int DefaultDeliveryPrefixMaxLength = 2;
        }

        #region [Error Names]
        public static class ErrorsNames
        {
            public const string ConnectionRefused = "ConnectionRefused";
            public const string TerminalNotFound = "TerminalNotFound";
            /// <summary>
            /// The value ends in Message while the field name does not, so lookups must use the
            /// value.
            /// </summary>
            public const string IikoWebUnavalibale = "IikoWebUnavalibaleMessage";
            public const string EmptyData = "EmptyData";
            public const string ParsingOldOrdersError = "ParsingOldOrdersError";
        }
        #endregion

        public static class BaseEventLogSettings
        {
            public const string Application = "Application";
        }
    }
}
