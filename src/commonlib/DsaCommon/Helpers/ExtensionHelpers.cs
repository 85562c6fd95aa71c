/*
 * Turns an enum value into display text: the text of the member's DescriptionAttribute if it has
 * one, otherwise the member name, with a lowercased form for installation telemetry.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Intel.DSA.Common.Helpers
{
    public static class Extensions
    {
        public static string GetDescription(this Enum GenericEnum)
        {
            Type genericEnumType = GenericEnum.GetType();
            // A combined flags value or an undefined number yields ToString text that names no
            // member, so GetMember returns an empty array and the plain ToString text is returned.
            System.Reflection.MemberInfo[] memberInfo = genericEnumType.GetMember(GenericEnum.ToString());
            if ((memberInfo != null && memberInfo.Length > 0))
            {
                var _Attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if ((_Attribs != null && _Attribs.Count() > 0))
                {
                    return ((DescriptionAttribute)_Attribs.ElementAt(0)).Description;
                }
            }
            return GenericEnum.ToString();
        }

        public static string GetInstallationTelemetryDescription(this Enum GenericEnum)
        {
            var description = GenericEnum.GetDescription();
            return description.ToLower();
        }
    }
}
