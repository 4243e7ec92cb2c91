/*
 * Identifies a deleted kitchen order item by id and integer state, with a ToString printing both
 * as "id = ...; state = ...; ".
 */
using System;
using System.Text;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class DeletedKitchenOrderItemData
    {
        public Guid id { get; set; }

        public int state { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append($"id = {id}; ");
            builder.Append($"state = {state}; ");
            return builder.ToString();
        }
    }
}
