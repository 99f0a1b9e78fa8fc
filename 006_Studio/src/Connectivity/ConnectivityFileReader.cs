using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads a binary .conn file (little-endian): an Int32 count, then per connection point an Int32
    /// PhysicalT and the twelve Singles of its 3x4 placement in the part's space, row by row
    /// (m00 m01 m02 m03 m10 ... m23).
    /// </summary>
    public class ConnectivityFileReader : IPhysicsFileReader
    {
        public bool TryReadFile(PhysicsReaderData data, out PhysicsFile file)
        {
            file = null;
            if (!(data is BinaryReaderData binaryData))
            {
                return false;
            }
            try
            {
                BinaryReader reader = binaryData.Reader;
                int count = reader.ReadInt32();
                if (count < 0)
                {
                    return false;
                }
                List<IConnectivity> list = new List<IConnectivity>(count);
                for (int i = 0; i < count; i++)
                {
                    int type = reader.ReadInt32();
                    if (!Enum.IsDefined(typeof(PhysicalT), type))
                    {
                        return false;
                    }
                    Matrix4x4 matrix = Matrix4x4.identity;
                    for (int row = 0; row < 3; row++)
                    {
                        for (int column = 0; column < 4; column++)
                        {
                            matrix[row, column] = reader.ReadSingle();
                        }
                    }
                    list.Add(type == (int)PhysicalT.Stud ? new Stud(matrix) : type == (int)PhysicalT.Hole ? new Hole(matrix) : new Connectivity((PhysicalT)type, matrix));
                }
                file = new ConnectivityFile(list);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }
    }
}
