namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Список настроек для фритюра
    /// </summary>
    public class Fri
    {
        /// <summary>
        /// Артикул блюда модификатора
        /// </summary>
        public string ModifierFriesArticle { get; set; }
    }
}
