/*
 * Holds a group code string and an integer queue code.
 */
namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class KitchenOrderAdditionalData
    {
        public string group_code { get; set; }

        public int queue_code { get; set; }
    }
}
