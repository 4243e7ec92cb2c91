/*
 * Snapshot of a kitchen order with revision, state flags, queue data, actions, items and deleted
 * items, plus a ToString that writes them all as text. Scalar fields go on one line; each action,
 * item and deleted item then gets its own heading line followed by its own ToString output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class KitchenOrderData
    {
        public Guid kitchenOrderId { get; set; }

        public int revision { get; set; }

        public List<KVSAction> actions { get; set; }

        public List<KitchenOrderItemData> items { get; set; }

        public int order_state { get; set; }

        public KitchenOrderAdditionalData queue { get; set; }

        public List<DeletedKitchenOrderItemData> deleted_items { get; set; }

        public bool deleted { get; set; }

        public bool paid { get; set; }

        public int state { get; set; }

        public bool clear { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append($"kitchenOrderId = {kitchenOrderId}; ");
            builder.Append($"state = {state}; ");
            builder.Append($"deleted = {deleted}; ");
            builder.Append($"paid = {paid}; ");
            builder.Append($"clear = {clear}; ");
            builder.Append($"revision = {revision}; ");
            // Queue, actions, items and deleted_items may each be null; each is checked first, and
            // a null or empty one adds nothing.
            if(queue != null)
            {
                // No line break follows, so the first heading goes on the same line as the scalar
                // fields.
                builder.Append($"queue.group_code = {queue.group_code}; queue.queue_code = {queue.queue_code};");
            }
            if(actions?.Any() == true)
            {
                // The heading repeats before every entry, so three actions print "actions: " three
                // times.
                foreach (var item in actions)
                {
                    builder.AppendLine("actions: ");
                    builder.AppendLine(item.ToString());
                }
            }
            if (items?.Any() == true)
            {
                foreach(var item in items)
                {
                    builder.AppendLine("items: ");
                    builder.AppendLine(item.ToString());
                }
            }
            if (deleted_items?.Any() == true)
            {
                foreach (var item in deleted_items)
                {
                    builder.AppendLine("deleted_items: ");
                    builder.AppendLine(item.ToString());
                }
            }
            return builder.ToString();
        }
    }
}
