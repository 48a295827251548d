/*
 * Returns the Description attribute text of an enum member, or null when the member or the
 * attribute is missing.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Common
{
    public  class EnumHelper
    {
        public static string GetDescription(Enum value)
        {
            var name = Enum.GetName(value.GetType(), value);
            // Undefined numbers and combined flag values have no name, so the lookup stops here.
            if (name == null)
                return null;
            var fieldInfo = value.GetType().GetField(name);
            if (fieldInfo != null)
            {
                var dis = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute), false) as DescriptionAttribute;
                return dis?.Description;

            }
            return null;

        }
    }
}
