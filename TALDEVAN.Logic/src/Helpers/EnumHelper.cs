/*
 * Enum utilities built on Enum.Parse and reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TALDEVAN.Logic.Helpers
{
    public static class EnumHelper
    {
        #region Methods

        /// <summary>
        /// Parses value.ToString() as a name or number. A null value or an unknown name returns
        /// default(T), which is Unknown for BookingFunction.
        /// </summary>
        public static T Parse<T>(object value)
        {
            try
            {
                return (T) Enum.Parse(typeof(T), value.ToString());
            }
            catch (ArgumentException)
            {
                return default(T);
            }
            catch (NullReferenceException)
            {
                return default(T);
            }
        }

        public static bool ContainsFlag<T>(T value, T flag) where T : struct, IConvertible
        {
            if (!typeof(T).GetTypeInfo().IsEnum)
            {
                throw new ArgumentException("T must be an enum type");
            }

            // The two values are compared with a bitwise AND of their int values. A value of 6
            // with a flag of 2 gives 2, so the result is true. A flag of 0 is always false.
            return (Convert.ToInt32(value) & Convert.ToInt32(flag)) > 0;
        }

        public static IEnumerable<T> GetValues<T>() where T : struct, IConvertible
        {
            if (!typeof(T).GetTypeInfo().IsEnum)
            {
                throw new ArgumentException("T must be an enum type");
            }

            // Each declared name is parsed back into its value, in the order Enum.GetNames returns
            // them.
            return Enum.GetNames(typeof(T)).Select(Parse<T>);
        }

        public static T GetAttributeOfType<T>(this Enum enumVal) where T : Attribute
        {
            // The member is looked up by its ToString name. An undefined value such as (RentType)9
            // finds no member, so [0] throws. A missing attribute returns null.
            return (T) enumVal.GetType().GetMember(enumVal.ToString())[0]
                    .GetCustomAttributes(typeof(T), false)
                    .ToList()
                    .FirstOrDefault();
        }

        #endregion
    }
}
