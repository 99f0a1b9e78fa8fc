using System;
using Cysharp.Threading.Tasks;
using Studio.DataModel.Info;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Writes the loaded model as a Wavefront .obj with its .mtl beside it.
    /// </summary>
    public interface IObjSceneWriter
    {
        UniTask WriteSceneAsObjAsync(string objPath, Matrix4x4 transform, IProgress<BasicProgressData> progress = null);
    }
}
