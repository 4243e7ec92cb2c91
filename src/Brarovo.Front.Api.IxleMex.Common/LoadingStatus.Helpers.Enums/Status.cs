/*
 * Loading states of a check component. Each value carries a Russian display text and a hex color
 * through StatusValueAttribute, and Unknown and Canceled share the same gray.
 */
using LoadingStatus.Helpers.Enums.Attributes;

namespace LoadingStatus.Helpers.Enums
{
    /// <summary>
    /// Статус компонента проверки.
    /// </summary>
    public enum Status
    {
        [StatusValue("Неизвестно", "#808080")]
        Unknown,
        [StatusValue("Ожидание", "#FFFF00")]
        Waiting,
        [StatusValue("Успешно", "#00FF00")]
        Success,
        [StatusValue("Предупреждение", "#FFA500")]
        Warning,
        [StatusValue("Ошибка", "#FF0000")]
        Error,
        [StatusValue("Отменено", "#808080")]
        Canceled
    }
}
