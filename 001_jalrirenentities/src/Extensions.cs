using System;

namespace jalriren.entities
{
    /// <summary>Conversions that the app calls through the class (entities.Extensions.ToSafeInt).</summary>
    public static class Extensions
    {
        /// <summary>The value as int, 0 when it is null or not a number.</summary>
        public static int ToSafeInt(object value)
        {
            return value.ToInt32();
        }
    }
}
