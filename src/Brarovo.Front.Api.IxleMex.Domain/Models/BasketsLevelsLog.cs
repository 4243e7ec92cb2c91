namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Логгирования отчета уровня корзины
    /// </summary>
    public class BasketsLevelsLog
    {
        /// <summary>
        /// Количество корзин скорректированное
        /// </summary>
        public decimal AdjustedQuantity { get; set; }

        /// <summary>
        /// Текущий фейдер
        /// </summary>
        public decimal CurrentFader { get; set; }

        /// <summary>
        /// Время хранения в минутках
        /// </summary>
        public decimal StorageTimeMinutes { get; set; }

        /// <summary>
        /// Финальное количество
        /// </summary>
        public decimal FinalQty { get; set; }

        /// <summary>
        /// Количество мало
        /// </summary>
        public decimal NumSmall { get; set; }

        /// <summary>
        /// Количество средне
        /// </summary>
        public decimal NumMed { get; set; }

        /// <summary>
        /// Количество большой порции
        /// </summary>
        public decimal NumLarge { get; set; }

        /// <summary>
        /// Корзин маленькая порция
        /// </summary>
        public int BasketSmall { get; set; }

        /// <summary>
        /// Корзин средняя порция
        /// </summary>
        public int BasketMed { get; set; }

        /// <summary>
        /// Корзин большая порция
        /// </summary>
        public int BasketLarge { get; set; }

        /// <summary>
        /// Максимум режим 1
        /// </summary>
        public int MaxMode1 { get; set; }

        /// <summary>
        /// Максимум режим 2
        /// </summary>
        public int MaxMode2 { get; set; }

        /// <summary>
        /// Максимум режим 3
        /// </summary>
        public int MaxMode3 { get; set; }
    }
}
