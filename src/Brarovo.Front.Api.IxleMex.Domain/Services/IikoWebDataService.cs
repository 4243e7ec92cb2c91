/*
 * Fetches the terminal's sales plan and its past order count from an iikoWeb server over HTTP,
 * adding the escaped terminal code to each URL. Both requests go through Get, which blocks on one
 * shared HttpClient. A missing address or a connection failure raises IikoWebApiException; a
 * non-success status raises HttpUnsuccessfulStatusCodeException carrying the response body.
 * GetFaderResetTime reads only a plan that has already been loaded.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Brarovo.Front.Api.IxleMex.Common;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using Brarovo.Front.Api.IxleMex.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;
using Brarovo.Front.Api.IxleMex.Domain.Models;

namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    /// <summary>
    /// Данные iikoWeb по HTTP: план продаж терминала и число заказов за период.
    /// </summary>
    public class IikoWebDataService : IiikoWebDataService
    {
        private const string PastOrdersUrl = "/api/internal/fri/orders";
        /// <summary>
        /// A single static client is shared by all instances; its 30-second timeout applies to
        /// every request.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly FriesPluginConfig config;
        private readonly IFriesLogger logger;

        public IikoWebDataService(FriesPluginConfig config, IFriesLogger logger)
        {
            this.config = config;
            this.logger = logger;
        }

        public IikoSalesPlan GetSalesPlan()
        {
            // A null terminal code becomes an empty terminal parameter instead of failing on null.
            var json = Get($"{Constants.WebApiFriesUrl}?terminal={Uri.EscapeDataString(config.PluginSettings.TerminalCode ?? string.Empty)}");
            var response = IikoSalesPlanResponse.FromJson(json);
            if (response?.IikoSalesPlan == null)
                throw new IikoWebApiException("iikoWeb returned no sales plan.");
            logger.Info($"[{nameof(IikoWebDataService)}] Sales plan loaded: {response.IikoSalesPlan.Intervals.Count} intervals, {response.IikoSalesPlan.ProductItems.Count} products.");
            return response.IikoSalesPlan;
        }

        /// <summary>Время открытия ресторана: начало первого интервала плана.</summary>
        public TimeSpan? GetFaderResetTime(IikoSalesPlan data)
        {
            // Intervals are ordered by Index, not by time. For example, interval 2 at 12:00 and
            // interval 1 at 09:00 give 09:00. A missing plan, no intervals or a start time that
            // does not parse all yield null.
            var opening = data?.Intervals?.OrderBy(interval => interval.Index).FirstOrDefault()?.StartTime;
            return TimeSpan.TryParse(opening, CultureInfo.InvariantCulture, out var time) ? time : (TimeSpan?)null;
        }

        public int GetPastOrders(DateTime from, DateTime to)
        {
            // The period is sent as hours and minutes only, so 13:05 on any day is sent as
            // from=13:05. A null deserialization result counts as zero orders.
            var json = Get($"{PastOrdersUrl}?terminal={Uri.EscapeDataString(config.PluginSettings.TerminalCode ?? string.Empty)}&from={from:HH:mm}&to={to:HH:mm}");
            return SerializeHelper.Deserialize<PastOrdersResponse>(json)?.Data ?? 0;
        }

        private string Get(string pathAndQuery)
        {
            if (string.IsNullOrWhiteSpace(config.PluginSettings.IikoWebAddress))
                throw new IikoWebApiException("iikoWeb address (PluginSettings.IikoWebAddress) is not set.");
            HttpResponseMessage response;
            string body;
            try
            {
                // .Result blocks the calling thread until the request completes or times out.
                // Exceptions arrive wrapped in an AggregateException, which is why the message is
                // taken from GetBaseException.
                response = httpClient.GetAsync(config.PluginSettings.IikoWebAddress.TrimEnd('/') + pathAndQuery).Result;
                body = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception e)
            {
                throw new IikoWebApiException($"iikoWeb is not available: {e.GetBaseException().Message}", e);
            }
            if (!response.IsSuccessStatusCode)
                throw new CloudApi.Client.HttpUnsuccessfulStatusCodeException($"iikoWeb answered {(int)response.StatusCode} {response.ReasonPhrase}", body);
            return body;
        }

        private class PastOrdersResponse
        {
            public int Data { get; set; }
        }
    }
}
