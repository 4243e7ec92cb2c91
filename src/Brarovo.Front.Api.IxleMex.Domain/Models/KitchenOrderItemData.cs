/*
 * One item of a kitchen order, with id, optional parent item id, deleted flag and its own actions,
 * plus a ToString that puts the scalar fields on one line and then each action after an
 * "itemActions: " heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class KitchenOrderItemData
    {
        public Guid id { get; set; }

        public List<KVSAction> actions { get; set; }

        public Guid? parentItemId { get; set; }

        public bool deleted { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append($"id = {id}; ");
            // A null parentItemId prints as empty text after the equals sign.
            builder.Append($"parentItemId = {parentItemId}; ");
            builder.Append($"deleted = {deleted}; ");

            if (actions?.Any() == true)
            {
                foreach (var item in actions)
                {
                    builder.AppendLine("itemActions: ");
                    builder.AppendLine(item.ToString());
                }
            }
            return builder.ToString();
        }
    }
}
