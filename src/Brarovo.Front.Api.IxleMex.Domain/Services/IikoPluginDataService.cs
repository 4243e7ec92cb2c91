/*
 * Maps a kitchen order into the OrderInfo shown on a kitchen display, keeping only the items
 * routed to this terminal's balancer code. MapOrderInfo drives every step. It loads the order's
 * external data once into a dictionary that the later helpers share. It takes routing data from
 * the balancer notification service, or else deserializes it from that dictionary. It then filters
 * routing items, builds and sorts product lines, and sets status, origin flags, shown time, prefix
 * and display number. A null result means the order is not shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.IxleMex.Common;
using Brarovo.Front.Api.IxleMex.Domain.Contracts;
using Brarovo.Front.Api.IxleMex.Domain.Helpers;
using Brarovo.Front.Api.IxleMex.Domain.Models;

namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    public  class IikoPluginDataService : IIikoPluginDataService
    {
        private readonly FriesPluginConfig config;
        private readonly IBalancerNotificationService balancerNotificationService;
        /// <summary>
        /// Each of these three digit limits is the configured value capped at its default from
        /// Constants, so the config can shorten displayed numbers but never lengthen them past the
        /// default.
        /// </summary>
        private readonly int externalNumberCount;
        private readonly int externalNumberCountMop;
        private readonly int internalNumberCount;

        public IikoPluginDataService(FriesPluginConfig config, IBalancerNotificationService balancerNotificationService)
        {
            this.config = config;
            this.balancerNotificationService = balancerNotificationService;
            // Takes the smaller of configured and default: a configured count of 6 with a default
            // of 4 gives 4, while a configured 3 stays 3.
            this.externalNumberCount = config.NumberCount.ExternalNumberCount > Constants.DefaultSettingsValues.DefaultExternalNumberCount ? Constants.DefaultSettingsValues.DefaultExternalNumberCount : config.NumberCount.ExternalNumberCount;
            this.externalNumberCountMop = config.NumberCount.ExternalNumberCountMOP > Constants.DefaultSettingsValues.DefaultExternalNumberCountMOP ? Constants.DefaultSettingsValues.DefaultExternalNumberCountMOP : config.NumberCount.ExternalNumberCountMOP;
            this.internalNumberCount = config.NumberCount.InternalNumberCount > Constants.DefaultSettingsValues.DefaultInternalNumberCount ? Constants.DefaultSettingsValues.DefaultInternalNumberCount : config.NumberCount.InternalNumberCount;
        }

        /// <summary>
        /// Returns null for a null order and for an order with no non-deleted items routed to this
        /// balancer; otherwise returns a fully filled OrderInfo.
        /// </summary>
        public OrderInfo MapOrderInfo(IKitchenOrder kitchenOrder, string terminalRole, bool canShowMultiOrders)
        {
            PluginContext.Log.Info($"[IikoPluginDataService.MapOrderInfo] Start mapping order {kitchenOrder?.Id}.");

            if (kitchenOrder == null)
            {
                return null;
            }

            var orderInfo = new OrderInfo { Id = kitchenOrder.Id };
            if (canShowMultiOrders)
                orderInfo.GroupId = kitchenOrder.GroupKitchenOrderId;

            // Routing data from the balancer notification service wins; the serialized copy in the
            // order's external data is read only when the service has nothing for this order.
            var routingData = GetKitchenOrderDataFromBalancerNotification(orderInfo.Id);

            // External data is loaded once here and passed to every helper below, so they all see
            // the same snapshot; the DATE_SHOWN value written later in UpdateDateShown is not
            // added to it.
            orderInfo.AllExternalData = GetAllExternalData(kitchenOrder);
            routingData = routingData ?? GetKitchenOrderDataSerialized(orderInfo.Id, orderInfo.AllExternalData);

            var items = GetKitchenOrderItemData(kitchenOrder.Id, routingData);
            if (items == null || !items.Any())
            {
                PluginContext.Log.Info(string.Format(
                    "[IikoPluginDataService.AddRoutingItems] Not found items for the order \"{0}\" in the routing data.",
                    kitchenOrder.Id));
                return null;
            }

            if(!AddItems(kitchenOrder, orderInfo, items))
                return null;

            // Must follow AddItems, which sets OrderStatus from ORDER_STATUS and clears
            // IsCanceled; the routing flags here then override that. routingData is non-null at
            // this point because GetKitchenOrderItemData returns null for null routing data and
            // the method would already have returned.
            SetOrderStatus(orderInfo, routingData);

            // Runs before SetOrderNumber, which picks the external digit limit by IsMobileOrder.
            SetIsCarOrMobileOrder(kitchenOrder, orderInfo);
            
            UpdateDateShown(kitchenOrder, orderInfo, orderInfo.AllExternalData);

            // Set before SetOrderNumber, which prepends it to external numbers.
            orderInfo.SpecialPrefix = GetSpecialPrefixForOrder(kitchenOrder.OriginName);

            orderInfo.DataCashNumber = GetExternalDataValueByKey(kitchenOrder.Id, orderInfo.AllExternalData, "ORDER_CASH_NUMBER");

            SetOrderNumber(kitchenOrder, orderInfo);
            orderInfo.SortIndex = 0;

            return orderInfo;
        }

        /// <summary>
        /// Matches the origin name against the configured car and mobile origin names, ignoring
        /// case in the current culture; a blank origin leaves both flags false.
        /// </summary>
        private void SetIsCarOrMobileOrder(IKitchenOrder kitchenOrder, OrderInfo orderInfo)
        {
            if (string.IsNullOrWhiteSpace(kitchenOrder.OriginName))
            {
                orderInfo.IsCarOrder = false;
                orderInfo.IsMobileOrder = false;
            }
            else
            {
                orderInfo.IsCarOrder = string.Equals(config.OrderSettings.CarOrder, kitchenOrder.OriginName, StringComparison.CurrentCultureIgnoreCase);
                orderInfo.IsMobileOrder = string.Equals(config.OrderSettings.MobileOrder, kitchenOrder.OriginName, StringComparison.CurrentCultureIgnoreCase);
            }
        }
        /// <summary>
        /// Chooses the displayed number in this priority: an external number trimmed to its digit
        /// limit with the origin prefix, then an empty number for internal pickup or car delivery
        /// orders, then the internal number trimmed with no prefix. Example: external "100234", not
        /// mobile, limit 4, prefix "D" gives "D0234".
        /// </summary>
        private void SetOrderNumber(IKitchenOrder kitchenOrder, OrderInfo orderInfo)
        {
            orderInfo.Number = kitchenOrder.Number.ToString();
            if (!string.IsNullOrWhiteSpace(kitchenOrder.ExternalNumber))
            {
                PluginContext.Log.Info($"[IikoPluginDataService.MapOrderInfo] Get externalNumber for the order {orderInfo.Id}. ExternalNumber = \"{kitchenOrder.ExternalNumber}\"");
                orderInfo.ExternalNumber = kitchenOrder.ExternalNumber;
            }

            if (!string.IsNullOrWhiteSpace(kitchenOrder.ExternalNumber))
            {
                orderInfo.Number = orderInfo.IsMobileOrder
                    ? GetOrderNumber(kitchenOrder.ExternalNumber, externalNumberCountMop, orderInfo.SpecialPrefix)
                    : GetOrderNumber(kitchenOrder.ExternalNumber, externalNumberCount, orderInfo.SpecialPrefix);
                return;
            }

            // Only orders explicitly marked as not external and typed as DeliveryPickUp or
            // DeliveryCar get an empty number; all others fall through to the internal number.
            if (kitchenOrder.IsExternal == false)
                if (kitchenOrder.OrderType.OrderServiceType == OrderServiceTypes.DeliveryPickUp ||
                    kitchenOrder.OrderType.OrderServiceType == OrderServiceTypes.DeliveryCar)
                {
                    orderInfo.Number = string.Empty;
                    return;
                }

            orderInfo.Number = GetOrderNumber(kitchenOrder.Number.ToString(), internalNumberCount, string.Empty);
        }
        /// <summary>
        /// Keeps the last numberCount characters and prepends the prefix; a null prefix
        /// concatenates as empty. Example: "123456" with count 4 and prefix "M" gives "M3456",
        /// while "12" stays "12".
        /// </summary>
        private string GetOrderNumber(string number, int numberCount, string specialPrefix)
        {
            var shortedNumber = (number.Length > numberCount) ? $"{number.Substring(number.Length - numberCount)}" : number;
            return specialPrefix + shortedNumber;
        }

        /// <summary>
        /// Later checks override earlier ones: a parsable SaveTime gives the saved status, paid
        /// overrides it, and deleted overrides both and marks the order canceled. When none
        /// applies, the status set by AddItems stays. routingData must be non-null.
        /// </summary>
        public void SetOrderStatus(OrderInfo orderInfo, KitchenOrderData routingData)
        {
            if (GetDateTimeFromKitchenOrder(orderInfo.Id, orderInfo.AllExternalData, "SaveTime").HasValue)
                orderInfo.OrderStatus = "Сохранен";

            if (routingData.paid)
            {
                PluginContext.Log.Info(string.Format(
                    "[IikoPluginDataService.AddRoutingItems] Set order status \"Оплачен\" for the order {0}.",
                    orderInfo.Id));
                orderInfo.OrderStatus = "Оплачен";
            }

            if (routingData.deleted)
            {
                PluginContext.Log.Info(string.Format(
                    "[IikoPluginDataService.AddRoutingItems] Set order status \"Отменен\" for the order {0}.",
                    orderInfo.Id));
                orderInfo.OrderStatus = "Отменен";
                orderInfo.IsCanceled = true;
            }
        }

        /// <summary>
        /// Fills the creation date, product lines and the status mapped from ORDER_STATUS;
        /// CreateDate is left untouched when CreateTime is missing or not parsable.
        /// </summary>
        private bool AddItems(IKitchenOrder kitchenOrder, OrderInfo orderInfo, List<KitchenOrderItemData> items)
        {
            PluginContext.Log.Info(string.Format(
                "[IikoPluginDataService.AddRoutingItems] Start checking routing for the order \"{0}\".",
                kitchenOrder.Id));

            var createDate = GetDateTimeFromKitchenOrder(kitchenOrder.Id, orderInfo.AllExternalData, "CreateTime");
            if (createDate.HasValue)
                orderInfo.CreateDate = createDate.Value;

            // Only product items of the kitchen order are matched; other item kinds in
            // kitchenOrder.Items are ignored.
            orderInfo.ProductInfos =
                AddProducts(kitchenOrder.Items.OfType<IKitchenOrderProductItem>().ToList(), items);

            var orderStatus = GetExternalDataValueByKey(kitchenOrder.Id, orderInfo.AllExternalData, "ORDER_STATUS");
            orderInfo.OrderStatus = OrderStatusMapToDto(orderStatus);
            orderInfo.IsCanceled = false;

            return true;
        }

        /// <summary>
        /// Returns null when routing data is missing or flagged clear, when no order-level action
        /// targets this balancer code, or when there is no item list. Otherwise returns the
        /// non-deleted items that have at least one action for the balancer code, compared ignoring
        /// case. The result may be an empty list, which MapOrderInfo treats like null.
        /// </summary>
        private List<KitchenOrderItemData> GetKitchenOrderItemData(Guid orderId, KitchenOrderData routingData)
        {
            PluginContext.Log.Info($"[IikoPluginDataService.AddRoutingItems] Start checking routing for the order \"{orderId}\".");

            if (routingData == null || routingData.clear)
                return null;

            if (
                !routingData.actions.Any(
                    action =>
                        string.Equals(action.terminalCode, config.BalancerSettings.BalancerCode,
                            StringComparison.CurrentCultureIgnoreCase)))
            {
                PluginContext.Log.Info(string.Format(
                    "[IikoPluginDataService.AddRoutingItems] Routing data is not null for the order \"{0}\", but this order not for BalancerCode = \"{1}\"",
                    orderId, config.BalancerSettings.BalancerCode));
                return null;
            }

            var items = routingData.items;
            if(items == null)
                return null;

            var itemsForMyTerminalRole =
                items.Where(
                    item =>
                        item?.actions != null &&
                        item.actions.Any(
                            action =>
                                string.Equals(action.terminalCode, config.BalancerSettings.BalancerCode,
                                    StringComparison.CurrentCultureIgnoreCase)) &&
                        !item.deleted);

            if (itemsForMyTerminalRole == null)
                return null;

            return itemsForMyTerminalRole.ToList();
        }

        /// <summary>
        /// Walks routing items in their order and looks up the kitchen product with the same Id;
        /// routing items with no matching product are skipped. Because AddKitchenProduct may merge
        /// lines, the result can have fewer lines than matched items.
        /// </summary>
        private List<ProductInfo> AddProducts(List<IKitchenOrderProductItem> cookingItems, List<KitchenOrderItemData> items)
        {
            List<ProductInfo> products = new List<ProductInfo>();
            foreach (var item in items)
            {
                var cookingItem = cookingItems.FirstOrDefault(itemFromOrder => itemFromOrder.Id == item.id);
                if (cookingItem != null)
                {
                    AddKitchenProduct(cookingItem, products);
                }
            }

            return SortPositions(products);
        }

        private void AddKitchenProduct(IKitchenOrderProductItem productItem, List<ProductInfo> products)
        {

            // Products whose article number is listed in NotShownArticles are dropped entirely,
            // together with their modifiers.
            if (!CheckProductNeedShow(productItem.Product?.Number))
                return;

            var productInfo = new ProductInfo
            {
                Number = productItem.Product?.Number,
                Size = SizeProductMapToDto(productItem.Size),
                FastCode = productItem.Product?.FastCode,
                Amount = productItem.Amount,
                PrintTime = productItem.PrintTime
            };

            // The kitchen name is preferred over the menu name, and a size kitchen name is
            // appended after a space: product kitchen name "Burger" with size kitchen name "L"
            // gives "Burger L".
            if (productItem.Size != null && !string.IsNullOrWhiteSpace(productItem.Size.KitchenName))
                productInfo.Name = !string.IsNullOrEmpty(productItem.Product?.KitchenName)
                    ? productItem.Product.KitchenName + " " + productItem.Size.KitchenName
                    : productItem.Product?.Name + " " + productItem.Size.KitchenName;
            else
                productInfo.Name = string.IsNullOrEmpty(productItem.Product?.KitchenName)
                    ? productItem.Product?.Name ?? ""
                    : productItem.Product?.KitchenName ?? "";
            var parentProductGroup = PluginContext.Operations.TryGetParentByProduct(productItem.Product);
            if (parentProductGroup != null && !string.IsNullOrWhiteSpace(parentProductGroup.FastCode))
                productInfo.ParentFastCode = parentProductGroup.FastCode;

            // Must run before the duplicate lookup below, because ModifierName is part of the
            // merge key.
            AddModifier(productItem, productInfo);

            // Lines merge when article number, size menu index and modifier name (ignoring case)
            // all match; two such items with amounts 1 and 2 become one line of amount 3 carrying
            // the later PrintTime.
            var productWithNumberLikeModif = products.FirstOrDefault(parsedItem =>
                    parsedItem != null &&
                    parsedItem.Number == productInfo.Number &&
                    parsedItem.Size?.MenuIndex == productItem.Size?.MenuIndex &&
                    string.Equals(parsedItem.ModifierName, productInfo.ModifierName, StringComparison.CurrentCultureIgnoreCase));

            if (productWithNumberLikeModif != null)
            {
                productWithNumberLikeModif.Amount += productItem.Amount;
                if (productWithNumberLikeModif.PrintTime < productItem.PrintTime)
                    productWithNumberLikeModif.PrintTime = productItem.PrintTime;
                PluginContext.Log.Info($"[IikoPluginDataService.AddKitchenProduct] productWithNumberLikeModif is not null. Name = {productWithNumberLikeModif.Name}, Number = {productWithNumberLikeModif.Number}, Size = {productWithNumberLikeModif.Size?.MenuIndex}.");
                PluginContext.Log.Info($"[IikoPluginDataService.AddKitchenProduct] productItem.Size = {productItem.Size?.MenuIndex}.");
            }
            else
                products.Add(productInfo);
        }

        private bool CheckProductNeedShow(string number)
            => config.NotShownArticles.All(article => article.Value != number);

        /// <summary>
        /// Derives at most one modifier name for the line. A zero-amount modifier whose article
        /// equals the configured fries article names it first. Each visible modifier's group of
        /// entries with the same product Id is then examined, and the last group that qualifies
        /// sets modifiersCorrection.
        /// </summary>
        private void AddModifier(IKitchenOrderProductItem productItem, ProductInfo productInfo)
        {
            var modifierFries =
                productItem.ZeroAmountModifiersData?.FirstOrDefault(modif => string.Equals(modif.Product.Number,
                    config.Fri.ModifierFriesArticle, StringComparison.CurrentCultureIgnoreCase));

            if (modifierFries != null)
                productInfo.ModifierName = modifierFries.Product.Name;

            var modifiersCorrection = new ModifierItem();

            if (productItem.Modifiers != null && productItem.Modifiers.Any())
            {
                foreach (var modifier in productItem.Modifiers)
                {
                    if (CheckProductNeedShow(modifier.Product?.Number))
                    {
                        var sameProductModifiers = productItem.Modifiers.Where(mod => mod.Product.Id == modifier.Product.Id)?.ToList();
                        
                        var notDeletedModifiers = sameProductModifiers?.Where(mod => !mod.Deleted)?.ToList();
                        var lastDeletedModifier = sameProductModifiers?.LastOrDefault(mod => mod.Deleted);

                        // Case with several entries, some still active: if their amounts add up to
                        // the amount of the last deleted entry, the first active entry is taken.
                        // Example: a deleted entry of 2 and active entries of 1 and 1 give a
                        // correction with amount 1.
                        if (sameProductModifiers?.Count > 1 && notDeletedModifiers != null && notDeletedModifiers.Any())
                        {
                            if (notDeletedModifiers?.Sum(mod => mod.Amount) == lastDeletedModifier?.Amount)
                            {
                                var firstNotDeletedModifier = notDeletedModifiers.FirstOrDefault();
                                if (firstNotDeletedModifier != null)
                                    modifiersCorrection = new ModifierItem
                                    {
                                        Id = firstNotDeletedModifier.Id,
                                        Amount = firstNotDeletedModifier.Amount,
                                        Deleted = firstNotDeletedModifier.Deleted,
                                        Name = firstNotDeletedModifier.Product?.Name
                                    };
                            }
                        }
                        else if (notDeletedModifiers != null && !notDeletedModifiers.Any() && lastDeletedModifier != null)
                        {
                            // Case where every entry of the group is deleted: the amount is kept
                            // only when the product line itself is deleted, otherwise it is 0,
                            // which later lets the deleted modifier's name be shown.
                            modifiersCorrection = new ModifierItem
                            {
                                Id = lastDeletedModifier.Id,
                                Amount = productItem.Deleted ? lastDeletedModifier.Amount : 0,
                                Deleted = lastDeletedModifier.Deleted,
                                Name = lastDeletedModifier.Product?.Name
                            };
                        }
                    }
                }
            }

            // A correction that was actually found (non-empty Id) with zero amount names the line
            // only if the fries check gave no name.
            if (modifiersCorrection.Id != Guid.Empty && modifiersCorrection.Amount == 0 && string.IsNullOrWhiteSpace(productInfo.ModifierName))
            {
                productInfo.ModifierName = modifiersCorrection.Name;
            }

            // A positive correction amount clears any name already set, including the fries name;
            // in the example above, the correction of 1 empties ModifierName.
            if (modifiersCorrection.Amount > 0 && !string.IsNullOrWhiteSpace(productInfo.ModifierName))
            {
                productInfo.ModifierName = string.Empty;
            }
        }

        /// <summary>
        /// Reorders product lines by fast codes, removing entries from the passed list as it goes.
        /// Lines without a fast code and lines without a parent fast code are set aside first. The
        /// rest are grouped by parent fast code in numeric order and ordered by their own fast code
        /// inside each group. Output: each group followed by its code-less children by PrintTime,
        /// then leftover code-less lines by PrintTime, then root lines by PrintTime.
        /// </summary>
        private List<ProductInfo> SortPositions(List<ProductInfo> items)
        {
            List<ProductInfo> sortedItems = new List<ProductInfo>();

            var fastCodeResidue = items.Where(item => string.IsNullOrWhiteSpace(item.FastCode))?.ToList();
            if (fastCodeResidue != null && fastCodeResidue.Any())
                foreach (var fastCode in fastCodeResidue)
                    items.Remove(fastCode);

            // Runs after the first removal, so root lines here all have a fast code; code-less
            // lines stay in fastCodeResidue even when they have no parent.
            var rootPosition = items.Where(item => string.IsNullOrWhiteSpace(item.ParentFastCode))?.ToList();
            if (rootPosition != null && rootPosition.Any())
                foreach (var root in rootPosition)
                    items.Remove(root);

            // For an article present in several sizes, its sized lines are moved to the end
            // ordered by size MenuIndex. Because OrderBy is stable, this order survives the
            // fast-code sort below as a tie-breaker among lines with the same fast code.
            var numbersItems = items.Select(item => item.Number).Distinct()?.ToList();
            if (numbersItems != null && numbersItems.Any())
            {
                foreach (var number in numbersItems)
                {
                    var numbers = items.Where(item => item.Number == number && item.Size != null)?.Distinct()?.ToList();
                    if (numbers != null && numbers.Any() && numbers.Count() > 1)
                    {
                        foreach (var n in numbers)
                        {
                            items.Remove(n);
                        }

                        items.AddRange(numbers.OrderBy(item => item.Size.MenuIndex));
                    }
                }
            }

            // GroupBy keeps the order in which keys first appear, so groups follow the numeric
            // parent fast code order, with non-numeric keys last. Example: parents "10", "2" and
            // "A" come out as 2, 10, A.
            foreach (var childGroup in items.OrderBy(a => FastCodeNumber(a.ParentFastCode)).GroupBy(item => item.ParentFastCode))
            {
                sortedItems.AddRange(childGroup.OrderBy(a => FastCodeNumber(a.FastCode)).ToList());

                if (fastCodeResidue != null && fastCodeResidue.Any())
                {
                    // The key is never null here because lines with a blank parent fast code were
                    // removed above.
                    var child = fastCodeResidue.Where(item => item.ParentFastCode == childGroup.Key.ToString())?.ToList();
                    if (child != null && child.Any())
                    {
                        sortedItems.AddRange(child.OrderBy(a => a.PrintTime));
                        foreach (var ch in child)
                            fastCodeResidue.Remove(ch);
                    }
                }
            }

            if (fastCodeResidue != null && fastCodeResidue.Any())
                sortedItems.AddRange(fastCodeResidue.OrderBy(a => a.PrintTime));
            if (rootPosition != null && rootPosition.Any())
                sortedItems.AddRange(rootPosition.OrderBy(a => a.PrintTime));
            return sortedItems;
        }

        // Быстрый код не из цифр - после числовых
        private static int FastCodeNumber(string fastCode) => int.TryParse(fastCode, out var number) ? number : int.MaxValue;

        /// <summary>
        /// Copies name, menu index and kitchen name; a null size stays null, which
        /// AddKitchenProduct and SortPositions treat as no size.
        /// </summary>
        private static ProductSizeInfo SizeProductMapToDto(IProductSize size)
        {
            if (size == null) return null;
            return new ProductSizeInfo
            {
                Name = size.Name,
                MenuIndex = size.MenuIndex,
                KitchenName = size.KitchenName
            };
        }

        /// <summary>
        /// Blank values, and values the letter pattern does not match at the start, are returned
        /// unchanged. "Closed" and "Deleted" get their own display strings, and every other
        /// matching value maps to the same default string.
        /// </summary>
        private static string OrderStatusMapToDto(string orderStatus)
        {
            if (string.IsNullOrWhiteSpace(orderStatus) || Regex.Match(orderStatus, "^[A-z]*").Length == 0)
            {
                return orderStatus;
            }

            switch (orderStatus)
            {
                case "Closed":
                    return "Оплачен";

                case "Deleted":
                    return "Удален";

                default:
                    return "Итого";
            }
        }
        /// <summary>
        /// Reads DATE_SHOWN. When it is missing or not parsable, the current local time is written
        /// back to the order's external data in round-trip "O" format, so later mappings of the
        /// same order reuse the first time it was shown.
        /// </summary>
        private void UpdateDateShown(IKitchenOrder order, OrderInfo orderInfo, Dictionary<string, string> allExternalData)
        {
            var dateCreated = GetDateTimeFromKitchenOrder(orderInfo.Id, allExternalData, "DATE_SHOWN");
            if (dateCreated.HasValue)
            {
                orderInfo.TimeCreated = dateCreated.Value;
                return;
            }

            var now = DateTime.Now;
            PluginContext.Operations.AddOrUpdateKitchenOrderExternalData(order, "DATE_SHOWN", new ExternalDataItem(now.ToString("O"), true));
            orderInfo.TimeCreated = now;
        }
        /// <summary>
        /// Returns null when the key is missing, blank or not parsable; parsing uses
        /// DateTime.TryParse with the current culture.
        /// </summary>
        private DateTime? GetDateTimeFromKitchenOrder(Guid orderId, Dictionary<string, string> allExternalData, string key)
        {
            var dateString = GetExternalDataValueByKey(orderId, allExternalData, key);
            DateTime date;
            return !string.IsNullOrWhiteSpace(dateString) && DateTime.TryParse(dateString, out date) ? date : null;
        }

        /// <summary>
        /// Returns null for a blank origin. Returns an empty string when no configured delivery
        /// prefix matches the origin name (ignoring case), or when the match is longer than the
        /// allowed maximum. Either result adds nothing when concatenated in GetOrderNumber.
        /// </summary>
        private string GetSpecialPrefixForOrder(string originName)
        {
            if (string.IsNullOrWhiteSpace(originName))
                return null;

            var deliveryPrefix = config.NumberCount.DeliveryPrefix?.FirstOrDefault(prefix => 
                string.Equals(prefix.Name, originName, StringComparison.CurrentCultureIgnoreCase));

            if (deliveryPrefix == null)
                return string.Empty;

            if (deliveryPrefix.Value.Length > Constants.DefaultSettingsValues.DefaultDeliveryPrefixMaxLength)
                return string.Empty;

            return deliveryPrefix.Value;
        }

        /// <summary>
        /// Falls back to an empty dictionary, so the lookup helpers below can call ContainsKey
        /// without a null check. Keys compare with the default case-sensitive string comparer.
        /// </summary>
        private Dictionary<string, string> GetAllExternalData(IKitchenOrder order)
        {
            return PluginContext.Operations.GetKitchenOrderAllExternalData(order, false)?.ToDictionary(k => k.Key, v => v.Value) ??
                   new Dictionary<string, string>();
        }
        /// <summary>
        /// A missing key yields an empty string rather than null, which callers test with
        /// IsNullOrWhiteSpace.
        /// </summary>
        private string GetExternalDataValueByKey(Guid orderId, Dictionary<string, string> allExternalData, string key)
        {
            if (!allExternalData.ContainsKey(key))
            {
                PluginContext.Log.Info($"[IikoPluginDataService.GetExternalDataValueByKey] For order {orderId} {key} is empty");
                return string.Empty;
            }

            PluginContext.Log.Info($"[IikoPluginDataService.GetExternalDataValueByKey] For order {orderId} {key} = {allExternalData[key]}");
            return allExternalData[key];
        }
        /// <summary>
        /// Fallback source of routing data: null when the plugin data key is absent or blank,
        /// otherwise the stored text is deserialized into KitchenOrderData.
        /// </summary>
        private KitchenOrderData GetKitchenOrderDataSerialized(Guid orderId, Dictionary<string, string> allExternalData)
        {
             
            if (!allExternalData.ContainsKey("Brarovo.Front.Api.KDSBalancePlugin.Data"))
            {
                PluginContext.Log.Info($"[IikoPluginDataService.GetKitchenOrderDataSerialized] Routing data is null or for the order \"{orderId}\"");
                return  null;
            }

            PluginContext.Log.Info($"IikoPluginDataService:GetKitchenOrderDataSerialized for order \"{orderId}\" data = \"{allExternalData["Brarovo.Front.Api.KDSBalancePlugin.Data"]}\"");

            if (string.IsNullOrWhiteSpace(allExternalData["Brarovo.Front.Api.KDSBalancePlugin.Data"]))
                return null;
            return SerializeHelper.Deserialize<KitchenOrderData>(allExternalData["Brarovo.Front.Api.KDSBalancePlugin.Data"]);
        }
        /// <summary>
        /// Primary source of routing data; a null result sends MapOrderInfo to the serialized copy
        /// in external data.
        /// </summary>
        private KitchenOrderData GetKitchenOrderDataFromBalancerNotification(Guid orderId)
        {
            var data = balancerNotificationService.GetKithenOrderData(orderId);
            if (data != null)
            {
                PluginContext.Log.Info($"{data}");
                return data;
            }
            return null;
        }
    }
}
