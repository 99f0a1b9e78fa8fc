/*
 * Loads a binary connectivity file for the shared base database. The file is opened as a stream
 * and handed to the connectivity reader inside a BinaryReaderData. If the reader fails, or returns
 * something other than a ConnectivityFile, the result is null. Each connectivity list returned is
 * a fresh copy of the file's list.
 */
using System.Collections.Generic;
using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Connection points by model id, read from binary .conn files.
    /// </summary>
    public class ConnectivityDatabase : PhysicsBaseDatabase<IConnectivity, ConnectivityFile>
    {
        private readonly ConnectivityFileReader _reader = new ConnectivityFileReader();

        public ConnectivityDatabase(PhysicsFileReaderQueue fileReaderQueue)
            : base(fileReaderQueue)
        {
        }

        protected override ConnectivityFile ReadFile(string path)
        {
            using BinaryReader reader = new BinaryReader(File.OpenRead(path));
            // The using declaration disposes the BinaryReader, and with it the file stream, when
            // the method returns, including after a failed read.
            return _reader.TryReadFile(new BinaryReaderData(1, reader), out PhysicsFile file) ? file as ConnectivityFile : null;
        }

        protected override List<IConnectivity> GetPhysicsList(ConnectivityFile file)
        {
            return new List<IConnectivity>(file.ConnectivityList);
        }
    }
}
