/*
 * Maps screen input to the command text sent to the plugin. Initialization and closing the
 * old-orders message give fixed operations, a pressed key gives its configured command, and a
 * selected order gives the serve command followed by the order id. Any other input gives an empty
 * string.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.IxleMex.Domain.Enums;
using Fries.Domain.BussinesLogic.Inputs;
using Fries.Domain.Interfaces;
using LightningFront.CommonV2.Communication.Interfaces.Inputs;

namespace Fries.Domain.BussinesLogic.Logics
{
    /// <summary>
    /// Действия повара: ввод экрана в команду плагину
    /// </summary>
    public class UserActions
    {
        private readonly LightningView view;
        private readonly InputDevicesSettings inputDevicesSettings;

        public UserActions(LightningView view, InputDevicesSettings inputDevicesSettings)
        {
            this.view = view;
            this.inputDevicesSettings = inputDevicesSettings;
        }

        /// <summary>
        /// Команда плагину; пустая строка, если вводу команда не нужна
        /// </summary>
        public string GetUserAction(IInput input)
        {
            switch (input)
            {
                case GraphicInitialized _:
                    return IdOperations.UpdateView.ToString();
                case KeyPressed key:
                    // Key names match ignoring case, so "f1" matches an entry named "F1"; the
                    // first configured match wins, and an unknown key gives an empty string.
                    return inputDevicesSettings.Keys.FirstOrDefault(k => string.Equals(k.Name, key.Key, StringComparison.OrdinalIgnoreCase))?.Value ?? string.Empty;
                case OrderSelected order:
                    // The command and id are separated by one space: the enum name, then the Guid
                    // in its default hyphenated form.
                    return $"{IdOperations.ServeCurrent} {order.OrderId}";
                case OldOrdersErrorClosed _:
                    // The view hides the message here, before the command is returned.
                    view.HideOldOrdersError();
                    return IdOperations.HideOldOrdersError.ToString();
                default:
                    // Covers GraphicClosing and null input, since a null input matches no type
                    // pattern.
                    return string.Empty;
            }
        }
    }
}
