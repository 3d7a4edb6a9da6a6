/*
 * A log entry whose Id and Timestamp are set at construction, giving each new entry a fresh GUID
 * string and the local time with offset. Deserialization errors are reported rather than thrown.
 */
using System;
using TALDEVAN.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TALDEVAN.Models
{
    public class AppLogModel
    {
        public string Id{ get; set; } = Guid.NewGuid().ToString();
        public string UserName{ get; set; }
        public DateTimeOffset Timestamp{ get; set; } = DateTimeOffset.Now;
        public string Area{ get; set; }
        public string Message{ get; set; }
        public string CallerName{ get; set; }
        public string Data { get; set; }
        /// <summary>
        /// Json.NET calls this when a member fails to deserialize. Marking the error handled lets
        /// deserialization continue, and the failing member keeps its default or initializer value.
        /// </summary>
        [OnError]
        internal void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            AppCenterManager.Report(new Exception($"{GetType()} deserialization failed for field {errorContext.Member} \nError:{errorContext.Error}\nPath:{errorContext.Path}"), AppCenterManager.Severity.Error);
            errorContext.Handled = true;
        }
    }
}
