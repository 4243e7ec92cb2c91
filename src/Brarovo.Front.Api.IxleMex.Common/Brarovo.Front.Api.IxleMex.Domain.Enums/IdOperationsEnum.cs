namespace Brarovo.Front.Api.IxleMex.Domain.Enums
{
    /// <summary>
    /// Перечисление действий
    /// </summary>
    public enum IdOperations
    {
        /// <summary>
        /// Не поддерживается/неизвестно
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Переключение вида меню
        /// </summary>
        SwitchMenu = 1,
        /// <summary>
        /// Инкремент посетителей
        /// </summary>
        IncrementVisitors = 2,
        /// <summary>
        /// Декремент посетителей
        /// </summary>
        DecrementVisitors = 3,
        /// <summary>
        /// Выдать текущий заказ
        /// </summary>
        ServeCurrent = 4,
        /// <summary>
        /// Обновить вид
        /// </summary>
        UpdateView = 5,
        /// <summary>
        /// Юзер контрола сообщил о статусе загрузки (перешёл в режим терминала).
        /// </summary>
        TerminalLoadingStatus = 6,
        /// <summary>
        /// Юзер контрола сообщил о скрытии сообщения о старых заказах.
        /// </summary>
        HideOldOrdersError = 7
    }
}
