using System;
using System.IO;

namespace Brarovo.Common.Config
{
    public static class Config
    {
        /// <summary>Папка Par рядом с программой: настройки экранов лежат в Par/&lt;экран&gt;/.</summary>
        public static string PathToPar { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Par");
    }
}
