namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using Brarovo.Front.Api.IxleMex.Common.Enums;

    /// <summary>
    /// Количество корзин на уровне готовности
    /// </summary>
    public class BasketsLevel
    {
        /// <summary>
        /// Количество корзин
        /// </summary>
        public int BasketsQuantity { get; set; }

        /// <summary>
        /// Степень готовности
        /// </summary>
        public CookingLevelsEnum DegreePrepared { get; set; }
    }
}
