/*
 * Lists the outcomes a user area request can have, each with a readable text in its Description
 * attribute, which GetEnumDescription reads by reflection for display.
 */
using System;
using System.ComponentModel;

namespace SupportLib
{
    /// <summary>
    /// The answer of the user area to a request.
    /// </summary>
    public enum ErrCode
    {
        [Description("No error")]
        None,
        [Description("Access from this address is blocked")]
        BlockedIp,
        [Description("The server does not answer")]
        NoServerConnection,
        [Description("This user is already registered")]
        UserAlreadyExists,
        [Description("No user is registered with this login")]
        UserNotFound,
        [Description("The password is wrong")]
        WrongPassword,
        [Description("No licence of this product can be activated on this computer")]
        CannotActivateThisHardware,
        [Description("An unexpected error occurred")]
        Unknown
    }

    public static class EnumSupport
    {
        /// <summary>
        /// The text of the value's Description attribute, or the value's name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            // A value with no named member, such as (ErrCode)42, has the ToString "42", so no
            // field is found and the fallback below returns "42".
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            // A member without the attribute also falls back to its own name.
            return attribute?.Description ?? value.ToString();
        }
    }
}
