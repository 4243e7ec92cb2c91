/*
 * Empty marker attribute with no data; usable on any target, as no AttributeUsage limits it.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Common.Attributes
{
    public class IgnoreValueAttribute : Attribute
    {
        public IgnoreValueAttribute() { }
    }
}
