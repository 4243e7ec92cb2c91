namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    ///  Названия с значением характеристик 
    /// </summary>
    public class BaseInfo
    {
        /// <summary>
        /// Характеристика
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Значение характеристики
        /// </summary>
        public string Value { get; set; }
    }
}
