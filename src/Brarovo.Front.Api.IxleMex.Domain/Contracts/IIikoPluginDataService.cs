using Brarovo.Front.Api.Data.Kitchen;
using Brarovo.Front.Api.IxleMex.Domain.Models;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    /// <summary>
    /// Описывает контроллер получения информации о заказе от Iiko.
    /// </summary>
    public interface IIikoPluginDataService
    {
        /// <summary>
        /// Отображает IKitchenOrder -> OrderInfo.
        /// </summary>
        /// <param name="kitchenOrder">Модель IKitchenOrder.</param>
        /// <param name="terminalRole">Описывает тип терминала.</param>
        /// <returns>РОбъект-модель с информацией о заказе.</returns>
        OrderInfo MapOrderInfo(IKitchenOrder kitchenOrder, string terminalRole, bool canShowMultiOrders);
    }
}
