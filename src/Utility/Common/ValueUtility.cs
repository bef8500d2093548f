/*
 * Argument checks that throw with the given name as the parameter name: ArgumentNullException for
 * a null object, ArgumentException for a null or empty string. A string of only spaces passes.
 */
using System;

namespace TrackIt.Utility.Common
{
    public static class ValueUtility
    {
        public static void AssertNotNullObject(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// A null string also gives ArgumentException here, not ArgumentNullException.
        /// </summary>
        public static void AssertNotEmptyOrNullString(string name, string value)
        {
            if (IsEmptyOrNullString(value))
            {
                throw new ArgumentException("Value must not be empty or null.", name);
            }
        }

        public static bool IsEmptyOrNullString(string value)
        {
            return String.IsNullOrEmpty(value);
        }

        public static bool IsNotEmptyOrNullString(string value)
        {
            return !IsEmptyOrNullString(value);
        }
    }
}
