namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    /// <summary>
    /// Префикс к номеру заказа
    /// </summary>
    public class DeliveryPrefix : BaseInfo
    {
    }
}
