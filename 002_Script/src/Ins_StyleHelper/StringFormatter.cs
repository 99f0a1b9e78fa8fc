/*
 * Formats vector components as space-separated text through string.Format, so float output follows
 * the current culture's number format.
 */
using UnityEngine;

namespace Ins_StyleHelper
{
    public class StringFormatter
    {
        public static string Vector4(Vector4 vec)
        {
            return string.Format("{0} {1} {2} {3}", vec.x, vec.y, vec.z, vec.w);
        }

        public static string Vector2(Vector2 vec)
        {
            return string.Format("{0} {1}", vec.x, vec.y);
        }
    }
}
