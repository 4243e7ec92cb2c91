using Brarovo.Front.Api.IxleMex.Domain.IikoWebModels;
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Contracts
{
    /// <summary>
    /// GetFaderResetTime works on a plan already fetched by GetSalesPlan and may return null when
    /// no reset time is available.
    /// </summary>
    public interface IiikoWebDataService
    {
        /// <summary>
        /// Получает план.
        /// </summary>
        /// <returns>План.</returns>
        IikoSalesPlan GetSalesPlan();

        /// <summary>
        /// Получает время извлечения фишек из сейфа.
        /// </summary>
        /// <returns>Время извлечения.</returns>
        TimeSpan? GetFaderResetTime(IikoSalesPlan data);

        /// <summary>
        /// Получает количество заказов за промежуток времени.
        /// </summary>
        /// <param name="from">Время, начиная от.</param>
        /// <param name="to">Время, до.</param>
        /// <returns>Количество заказов.</returns>
        int GetPastOrders(DateTime from, DateTime to);
    }
}
