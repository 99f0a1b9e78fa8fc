using System;

namespace Script.Services
{
    //this is a temporary class to address singleton usage with LDrawFile 
    //until we can implement a proper session context object to be shared across systems.
    public class LoadedFileService : ILoadedFileService, ILoadedFileServiceSetter, IDisposable
    {
        public static LoadedFileService Instance;
        public event Action PrepareActiveModelChanged; // triggered when an active model is about to be edited
        public event Action PrepareActiveModelChangedComplete; // triggered when all subscribers to PrepareActiveModelChanged event complete their tasks
        public event Action FileChanged;

        public Action ActiveModelChanged { get; set; }

        public LDrawFile LoadedFile { get; private set; }

        public LoadedFileService()
        {
            Instance = this;
        }

        /// <summary>
        /// Unhooks the previous file before hooking the new one, so events from a replaced file no
        /// longer reach subscribers. Passing null throws at the subscription.
        /// </summary>
        public void SetLoadedFile(LDrawFile loadedFile)
        {
            if (LoadedFile != null)
            {
                LoadedFile.OnActiveModelChanged -= NotifyActiveModelChanged;
                LoadedFile.OnPrepareActiveModelChanged -= NotifyPrepareForActiveModelChanged;
            }
            LoadedFile = loadedFile;

            LoadedFile.OnPrepareActiveModelChanged += NotifyPrepareForActiveModelChanged;
            LoadedFile.OnActiveModelChanged += NotifyActiveModelChanged;

            FileChanged?.Invoke();
        }

        public void ClearLoadedFile()
        {
            if(LoadedFile == null) 
                return;

            // Subscribers get a full prepare/changed cycle while LoadedFile is still set, so they
            // can release state tied to the closing file. FileChanged is not raised here.
            NotifyPrepareForActiveModelChanged();
            NotifyActiveModelChanged();

            LoadedFile.OnPrepareActiveModelChanged -= NotifyPrepareForActiveModelChanged;
            LoadedFile.OnActiveModelChanged -= NotifyActiveModelChanged;
            LoadedFile = null;
        }

        /// <summary>
        /// The Complete event always fires right after PrepareActiveModelChanged, once all of its
        /// handlers have returned.
        /// </summary>
        public void NotifyPrepareForActiveModelChanged()
        {
            PrepareActiveModelChanged?.Invoke();
            PrepareActiveModelChangedComplete?.Invoke();
        }

        public void NotifyActiveModelChanged()
        {
            ActiveModelChanged?.Invoke();
        }

        /// <summary>
        /// Throws when no file is loaded, rather than doing nothing.
        /// </summary>
        public void SetLoadedFileDirty(bool isDirty)
        {
            if (LoadedFile == null) 
                throw new Exception("LDraw File has not been loaded");

            LoadedFile.IsModified = isDirty;
        }

        public void Dispose()
        {
            Instance = null;
        }
    }
}
