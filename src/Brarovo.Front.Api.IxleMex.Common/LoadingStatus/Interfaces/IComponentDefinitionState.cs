using Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Enums;
using LoadingStatus.Helpers.Enums;

namespace Brarovo.Front.Api.IxleMex.Common.LoadingStatus.Interfaces
{
    /// <summary>
    /// Описывает структуру состояния компоненты проверки статуса.
    /// </summary>
    public interface IComponentDefinitionState
    {
        /// <summary>
        /// Идентификатор компонента проверки в системе.
        /// </summary>
        ComponentDefinitionStateId Id { get; set; }
        /// <summary>
        /// Статус компонента проверки на текущий момент.
        /// </summary>
        Status? Status { set; get; }
        /// <summary>
        /// Сообщение о доступности или недоступности плагина
        /// </summary>
        string[] Messages { get; set; }
    }
}
