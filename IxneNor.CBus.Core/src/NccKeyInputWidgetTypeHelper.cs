/*
 * Turns raw integers into three enum types, checking each one against the values its enum
 * declares. Each TryParseFromInt returns false with a fallback member instead of casting an
 * undeclared number, so the out value is always a named member.
 */
using IxneNor.CBus.Language;
using System;

namespace IxneNor.CBus.Core
{
    public static class NccKeyInputWidgetTypeHelper
    {
        public static bool TryParseFromInt(int intVal, out NccKeyInputWidgetType result)
        {
            // Enum.IsDefined matches only declared values, so any integer not named in the enum
            // takes the fallback branch.
            if (Enum.IsDefined(typeof(NccKeyInputWidgetType), intVal))
            {
                result = (NccKeyInputWidgetType)intVal;
                return true;
            }
            else
            {
                result = NccKeyInputWidgetType.Unused;
                return false;
            }
        }
    }
    public static class NccKeyInputWidgetCustomFunctionTypeHelper
    {
        public static bool TryParseFromInt(int intVal, out NccKeyInputWidgetCustomFunctionType result)
        {
            if (Enum.IsDefined(typeof(NccKeyInputWidgetCustomFunctionType), intVal))
            {
                result = (NccKeyInputWidgetCustomFunctionType)intVal;
                return true;
            }
            else
            {
                result = NccKeyInputWidgetCustomFunctionType.Unused;
                return false;
            }
        }
    }
    public static class NccKeyInputSequenceItemTypeHelper
    {
        public static bool TryParseFromInt(int intVal, out NccKeyInputSequenceItemType result)
        {
            if (Enum.IsDefined(typeof(NccKeyInputSequenceItemType), intVal))
            {
                result = (NccKeyInputSequenceItemType)intVal;
                return true;
            }
            else
            {
                // The fallback here is Delay, not Unused as in the two helpers above.
                result = NccKeyInputSequenceItemType.Delay;
                return false;
            }
        }
    }
}
