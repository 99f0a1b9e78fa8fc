/*
 * Exposes the loaded LDrawFile along with change notifications; ActiveModelChanged is a settable
 * delegate, not an event.
 */
using System;

namespace Script.Services
{
    public interface ILoadedFileService
    {
        Action ActiveModelChanged { get; set; }
        LDrawFile LoadedFile { get; }

        event Action PrepareActiveModelChanged;
        event Action PrepareActiveModelChangedComplete;
        event Action FileChanged;
    }
}
