/*
 * Property-only attribute that holds a maximum string length, given through its constructor.
 */
using System;

namespace Brarovo.Front.Api.IxleMex.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class StringMaxLengthAttribute : Attribute
    {
        public int MaxLength { set; get; }

        public StringMaxLengthAttribute(int maxLength) => MaxLength = maxLength;
    }
}
