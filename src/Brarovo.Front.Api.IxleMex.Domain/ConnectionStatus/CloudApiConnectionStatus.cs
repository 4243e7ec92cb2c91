using System;
using System.Reactive.Subjects;
using System.Threading;

namespace Brarovo.Front.Api.IxleMex.Domain.ConnectionStatus
{
    /// <summary>
    /// Описывает статус подключения к Api.
    /// </summary>
    public class CloudApiConnectionStatus
    {
        /// <summary>
        /// Имя подписки на обратные сообщения об статусе подключения к Api.
        /// </summary>
        private const string CloudApiConnectionStatusNotificationSubscriptionName = "CloudApiConnectionStatus";

        /// <summary>
        /// Объект синхронизации, подключения к Api.
        /// </summary>
        public static readonly EventWaitHandle Connected;

        /// <summary>
        /// Инициализирует поля класса предопределёнными значениями.
        /// Производит подписку на обратные сообщения об статусе подключения к Api.
        /// </summary>
        static CloudApiConnectionStatus()
        {
            // Manual reset and initially unsignalled: waiters block until the first "Alive", then
            // all pass until "Inactive" resets it.
            Connected = new EventWaitHandle(false, EventResetMode.ManualReset);
            // Runs on first use of this class, so notifications are received only after Connected
            // is first touched.
            PluginContext.Operations.GetExternalNotificationSubscription(CloudApiConnectionStatusNotificationSubscriptionName).Subscribe(OnExternalNotificationSubscription);
        }

        /// <summary>
        /// Обработчик обратных сообщений.
        /// </summary>
        /// <param name="message">Обратное сообщение.</param>
        /// <exception cref="Exception">Объект-исключение.</exception>
        private static void OnExternalNotificationSubscription(string message)
        {
            switch (message)
            {
                case "Alive":
                    Connected.Set();
                    break;

                case "Inactive":
                    Connected.Reset();
                    break;

                default:
                    // Any other message throws inside the subscription callback.
                    throw new Exception(string.Empty);
            }
        }
    }
}
