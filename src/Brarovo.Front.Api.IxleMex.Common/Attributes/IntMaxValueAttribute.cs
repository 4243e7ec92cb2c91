/*
 * Property-only attribute that holds an integer upper limit, given through its constructor.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IntMaxValueAttribute : Attribute
    {
        public int MaxCount { set; get; }

        public IntMaxValueAttribute(int maxCount) => MaxCount = maxCount;
    }
}
