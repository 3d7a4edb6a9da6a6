/*
 * Flag states None, Filled, Ok, Warning and Error; the color names are aliases, so Green equals Ok
 * and Red equals Error.
 */
using System;

namespace TALDEVAN.ViewModels
{
    [Flags]
    public enum StateColorEnum
    {
        None = 0,
        Filled = 1,
        Ok = 2,
        Warning = 4,
        Error = 8,
        Hidden = None,
        Green = Ok,
        Yellow = Warning,
        Red = Error
    }
}
