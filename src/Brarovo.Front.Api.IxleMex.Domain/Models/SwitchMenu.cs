namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using Brarovo.Front.Api.IxleMex.Common.Enums;

    /// <summary>
    ///  Настройки переключения и отображения блюд
    /// </summary>
    public class SwitchMenu
    {
        /// <summary>
        /// Интервал отображения блюд
        /// </summary>
        public ShowInterval ShowInterval { get; set; }

        /// <summary>
        /// Время при автоматическом переключении 
        /// </summary>
        public int AutomaticTime { get; set; }

        /// <summary>
        /// Время при ручном переключении 
        /// </summary>
        public int ManualTime { get; set; }
    }
}
