using System;

namespace Fenmevan.Utils
{
    public static class Math2
    {
        /// <summary>
        /// Note the order: the bounds come first and the value last, unlike MathHelper.Clamp. For
        /// example Clamp(0, 10, 12) gives 10.
        /// </summary>
        public static T Clamp<T>(T min, T max, T value) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
                return min;
            if (value.CompareTo(max) > 0)
                return max;
            return value;
        }
    }
}
