namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Список настроек для фритюра
    /// </summary>
    public class FriSettings
    {
        /// <summary>
        /// Корзин маленькая порция
        /// </summary>
        public int BasketSmall { get; set; } = 350;

        /// <summary>
        /// Корзин средняя порция
        /// </summary>
        public int BasketMed { get; set; } = 450;

        /// <summary>
        /// Корзин большая порция
        /// </summary>
        public int BasketLarge { get; set; } = 700;

        /// <summary>
        /// Максимум режим 1
        /// </summary>
        public int MaxMode1 { get; set; } = 2;

        /// <summary>
        /// Максимум режим 2
        /// </summary>
        public int MaxMode2 { get; set; } = 3;

        /// <summary>
        /// Максимум режим 3
        /// </summary>
        public int MaxMode3 { get; set; } = 4;

        /// <summary>
        /// Min в лотке
        /// </summary>
        public decimal MinInTray { get; set; } = 0.5m;

        /// <summary>
        /// Max в лотке
        /// </summary>
        public decimal MaxInTray { get; set; } = 1.5m;

        /// <summary>
        /// Время хранения
        /// </summary>
        public decimal StorageTimeMinutes { get; set; } = 0.3333m;

        /// <summary>
        /// Процент смещения готовности заказа к следующему уровню для обновления фритюра
        /// </summary>
        public int PercentageThreshold { get; set; } = 20;
    }
}
