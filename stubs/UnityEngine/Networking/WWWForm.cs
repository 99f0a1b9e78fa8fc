// Stand-in for the engine's WWWForm: the form's bytes (the project adds no fields, so they are empty).
using System;

namespace UnityEngine
{
    public class WWWForm
    {
        public byte[] data => Array.Empty<byte>();
    }
}
