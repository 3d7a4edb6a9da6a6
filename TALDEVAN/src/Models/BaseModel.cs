/*
 * Abstract base for models keyed by the type parameter T and a Guid. Each instance starts with a
 * new Id and its construction time as ChangeDate. Deserialization errors are reported and
 * swallowed.
 */
using System;
using System.Runtime.CompilerServices;
using TALDEVAN.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TALDEVAN.Models
{
    public abstract class BaseModel<T> : IBaseModel
    {
        [OnError]
        protected void OnError(System.Runtime.Serialization.StreamingContext context, ErrorContext errorContext)
        {
            AppCenterManager.Report(new Exception($"{GetType()} deserialization failed for field {errorContext.Member} \nError:{errorContext.Error}\nPath:{errorContext.Path}"), AppCenterManager.Severity.Error);
            errorContext.Handled = true;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTimeOffset ChangeDate { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// Both overloads build the same "{T}#{id}" string using T's full type name. So a key
        /// computed from a bare id matches the key of the instance with that Id.
        /// </summary>
        public string GetKey()
        {
            return $"{typeof(T)}#{Id}";
        }

        public static string GetKey(Guid id)
        {
            return $"{typeof(T)}#{id}";
        }
    }
}
