namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    using Common.Attributes;

    /// <summary>
    /// Настройки взаимодействия
    /// </summary>
    public class PluginInteraction
    {
        /// <summary>
        /// Номер UDP порта
        /// </summary>
        public int UdpPortNumber { get; set; } = 15000;

        /// <summary>
        /// Номер TCP порта
        /// </summary>
        public int TcpPortNumber { get; set; } = 15001;

        /// <summary>
        /// Первый октет ip-адреса
        /// </summary>
        [IgnoreCheck]
        public string FirstIpOctet { get; set; } = string.Empty;
        /// <summary>
        /// Адрес рассылки UDP для синхронизации с плагинами других терминалов
        /// </summary>
        [IgnoreCheck]
        public string UdpSendAddress { get; set; } = "255.255.255.255";
    }
}
