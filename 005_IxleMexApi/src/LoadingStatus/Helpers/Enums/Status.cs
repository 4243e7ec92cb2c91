using System;
using System.Linq;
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

namespace LoadingStatus.Helpers.Enums.Attributes
{
    /// <summary>Текст и цвет статуса.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StatusValueAttribute : Attribute
    {
        public StatusValueAttribute(string text, string color)
        {
            Text = text;
            Color = color;
        }

        public string Text { get; }
        public string Color { get; }
    }
}

namespace LoadingStatus.Helpers.Enums.Helpers
{
    public static class EnumHelper
    {
        /// <summary>Атрибут типа T у значения перечисления.</summary>
        public static T GetAttributeOfType<T>(Enum value) where T : Attribute
        {
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            return member?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
