using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads a text .col file: one collider a line, "shape m00 m01 m02 m03 m10 m11 m12 m13 m20 m21 m22 m23
    /// sx sy sz" with shape box, sphere or cylinder. Empty lines and lines starting with '#' are skipped;
    /// any other malformed line rejects the file.
    /// </summary>
    public class ColliderFileReader : IPhysicsFileReader
    {
        public bool TryReadFile(PhysicsReaderData data, out PhysicsFile file)
        {
            file = null;
            if (!(data is StringReaderData stringData))
            {
                return false;
            }
            List<ICollider> list = new List<ICollider>();
            for (int i = stringData.StartIndex; i < stringData.Lines.Length; i++)
            {
                string line = stringData.Lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length != 16 || !Enum.TryParse(fields[0], true, out ColliderShape shape))
                {
                    return false;
                }
                float[] values = new float[15];
                for (int k = 0; k < 15; k++)
                {
                    if (!float.TryParse(fields[k + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[k]))
                    {
                        return false;
                    }
                }
                Matrix4x4 matrix = Matrix4x4.identity;
                for (int row = 0; row < 3; row++)
                {
                    for (int column = 0; column < 4; column++)
                    {
                        matrix[row, column] = values[row * 4 + column];
                    }
                }
                list.Add(new PhysicsCollider(shape, matrix, new Vector3(values[12], values[13], values[14])));
            }
            file = new ColliderFile(list);
            return true;
        }
    }
}
