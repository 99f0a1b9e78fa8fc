// Stand-in for the partner tool's LXFML reader library (PartnerTools.LxfmlReader): the text form of a bone's
// "transformation" attribute, twelve numbers: the images of the X, Y and Z axes, then the position.
using System.Globalization;
using UnityEngine;

namespace PartnerTools.LxfmlReader.Runtime.Utils
{
    public static class LxfmlTransformation
    {
        public static bool TryParse(string text, out Matrix4x4 matrix)
        {
            matrix = Matrix4x4.identity;
            var values = text?.Split(',');
            if (values == null || values.Length != 12)
            {
                return false;
            }

            var v = new float[12];
            for (var i = 0; i < 12; i++)
            {
                if (!float.TryParse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                {
                    return false;
                }
            }

            matrix = new Matrix4x4(new Vector4(v[0], v[1], v[2], 0), new Vector4(v[3], v[4], v[5], 0),
                new Vector4(v[6], v[7], v[8], 0), new Vector4(v[9], v[10], v[11], 1));
            return true;
        }

        public static string Format(Matrix4x4 m)
        {
            var v = new[] { m.m00, m.m10, m.m20, m.m01, m.m11, m.m21, m.m02, m.m12, m.m22, m.m03, m.m13, m.m23 };
            return string.Join(",", System.Array.ConvertAll(v, f => f.ToString("R", CultureInfo.InvariantCulture)));
        }
    }
}
