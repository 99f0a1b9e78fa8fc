/*
 * Writes the scene to an OBJ file under a matrix transform, optionally reporting progress.
 */
using Cysharp.Threading.Tasks;
using Studio.DataModel.Info;
using System;
using UnityEngine;

namespace Script.Services
{
    public interface IObjSceneWriter
    {
        UniTask WriteSceneAsObjAsync(string objPath, Matrix4x4 transform, IProgress<BasicProgressData> progress = null);
    }
}
