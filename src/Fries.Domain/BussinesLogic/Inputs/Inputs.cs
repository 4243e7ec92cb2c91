using System;
using Fries.Domain.Interfaces.Inputs;
using LightningFront.CommonV2.Communication.Interfaces.Inputs;

namespace Fries.Domain.BussinesLogic.Inputs
{
    /// <summary>
    /// Экран готов к отрисовке
    /// </summary>
    public class GraphicInitialized : IInput
    {
    }

    /// <summary>
    /// The only input Send handles itself: it stops the agent instead of going through UserActions
    /// to the server.
    /// </summary>
    public class GraphicClosing : IGraphicClosing
    {
    }

    /// <summary>
    /// Нажата клавиша
    /// </summary>
    public class KeyPressed : IInput
    {
        public KeyPressed(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>
    /// Повар выбрал заказ для выдачи
    /// </summary>
    public class OrderSelected : IInput
    {
        public OrderSelected(Guid orderId)
        {
            OrderId = orderId;
        }

        public Guid OrderId { get; }
    }

    /// <summary>
    /// Повар закрыл сообщение о старых заказах
    /// </summary>
    public class OldOrdersErrorClosed : IInput
    {
    }
}
