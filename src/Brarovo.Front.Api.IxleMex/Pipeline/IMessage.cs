namespace Brarovo.Front.Api.IxleMex.Pipeline
{
    /// <summary>
    /// Сообщение очереди обработчика плагина.
    /// </summary>
    public interface IMessage
    {
    }
}
