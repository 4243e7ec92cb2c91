namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Настройки балансировщика
    /// </summary>
    public class BalancerSettings
    {
        /// <summary>
        /// Код балансировщика
        /// </summary>
        public string BalancerCode { get; set; } = string.Empty;

        /// <summary>
        /// Идентификатор модуля балансировщика
        /// </summary>
        public int BalancerModuleId { get; set; }
    }
}
