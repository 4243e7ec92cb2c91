/*
 * Empty marker attribute with no data; code that reads it decides its effect.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Common.Attributes
{
    public class IgnoreCheckAttribute : Attribute
    {
        public IgnoreCheckAttribute() { }
    }
}
