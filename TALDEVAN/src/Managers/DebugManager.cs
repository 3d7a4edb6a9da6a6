/*
 * Gates trace output by type: WriteLine returns early unless the given type's flags are set in
 * ActivatedTraces, then looks up that type's name.
 */
using System;

namespace TALDEVAN.Managers
{
    public static class DebugManager
    {
        [Flags]
        public enum TraceType
        {
            TaskManager = 0
        }

        private static TraceType ActivatedTraces = TraceType.TaskManager;

        public static void WriteLine(string line, TraceType traceType)
        {
            if (ActivatedTraces.HasFlag(traceType) == false)
                return;

            var traceTypeName = Enum.GetName(typeof(TraceType), traceType);
        }
    }
}
