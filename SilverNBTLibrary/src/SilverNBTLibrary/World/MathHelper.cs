/*
 * Floors a double to an int: casting truncates toward zero, so a negative value with a fraction
 * steps down one, e.g. -2.5 casts to -2 and then becomes -3.
 */
using System;

namespace SilverNBTLibrary.World
{
    internal static class MathHelper
    {
        /// <summary>
        /// 目標: (int)Math.Floor(value) と等価の結果で、かつより高速であるコード
        /// </summary>
        /// <param name="value">対象となるdouble桁数値</param>
        public static int FloorDouble(this double value)
        {
            int origin = (int)value;
            return value < origin ? origin - 1: origin;
        }

    }
}
