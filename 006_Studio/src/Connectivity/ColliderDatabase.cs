/*
 * Loads the collider file at a path for the shared base database. All lines are read as text, then
 * wrapped for the collider reader. If the reader fails, or returns something other than a
 * ColliderFile, the result is null. Each returned collider list is a fresh copy of the file's
 * list.
 */
using System.Collections.Generic;
using System.IO;

namespace Studio.Connectivity
{
    /// <summary>
    /// Colliders by model id, read from text .col files.
    /// </summary>
    public class ColliderDatabase : PhysicsBaseDatabase<ICollider, ColliderFile>
    {
        private readonly ColliderFileReader _reader = new ColliderFileReader();

        public ColliderDatabase(PhysicsFileReaderQueue fileReaderQueue)
            : base(fileReaderQueue)
        {
        }

        protected override ColliderFile ReadFile(string path)
        {
            // File.ReadAllLines throws if the file is missing; that exception is not caught here.
            return _reader.TryReadFile(new StringReaderData(0, File.ReadAllLines(path), 0), out PhysicsFile file) ? file as ColliderFile : null;
        }

        protected override List<ICollider> GetPhysicsList(ColliderFile file)
        {
            return new List<ICollider>(file.ColliderList);
        }
    }
}
