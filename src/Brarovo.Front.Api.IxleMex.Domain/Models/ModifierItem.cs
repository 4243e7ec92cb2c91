/*
 * Modifier line data: id, name, decimal amount and a deleted flag, with no behaviour of its own.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Domain.Models
{
    public class ModifierItem
    {
        public Guid Id {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public decimal Amount {
            get;
            set;
        }

        public bool Deleted {
            get;
            set;
        }
    }
}
