/*
 * Attribute for enum fields that carries a display text and a color string;
 * EnumHelper.GetAttributeOfType reads it back.
 */
using System;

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
