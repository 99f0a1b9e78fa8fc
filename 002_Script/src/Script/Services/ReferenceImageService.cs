/*
 * Adds, removes and edits the reference images of the file the loaded file service currently
 * holds. With no loaded file, changes do nothing and the list reads as empty. Add and remove
 * change the list directly, raise events and record an undo action when asked for a new action.
 * Overlay and opacity edits keep only the images whose value differs, let the undo action's redo
 * make the change, and record that action when asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.UndoRedo;
using Script.UndoRedo.Selectables;

namespace Script.Services
{
    /// <summary>
    /// Keeps the loaded file's reference images. A change made with UndoType.NewAction is recorded
    /// with UndoRedoManager; UndoType.None only makes the change.
    /// </summary>
    public class ReferenceImageService : IReferenceImageService
    {
        private readonly ILoadedFileService _loadedFileService;

        public ReferenceImageService(ILoadedFileService loadedFileService)
        {
            _loadedFileService = loadedFileService;
        }

        public event Action<ReferenceImage> ReferenceImageAdded;

        public event Action<ReferenceImage> ReferenceImageRemoved;

        /// <summary>
        /// Read afresh on each use, so it follows whichever file is loaded now and is null when
        /// none is.
        /// </summary>
        private List<ReferenceImage> Images => _loadedFileService.LoadedFile?.ReferenceImages;

        public ReferenceImage LoadReferenceImage(string imagePath)
        {
            // Reads the whole file into memory; the image is not added to the loaded file here.
            return new ReferenceImage { ImageName = Path.GetFileName(imagePath), TextureData = File.ReadAllBytes(imagePath) };
        }

        public void AddReferenceImage(ReferenceImage referenceImage, UndoType undoType)
        {
            // Adding an image already in the list does nothing, and raises no event and records no
            // undo entry.
            if (Images == null || Images.Contains(referenceImage))
            {
                return;
            }
            Images.Add(referenceImage);
            if (undoType == UndoType.NewAction)
            {
                UndoRedoManager.Instance.addAction(new AddReferenceImageAction(referenceImage, this));
            }
            ReferenceImageAdded?.Invoke(referenceImage);
        }

        public bool RemoveReferenceImages(IEnumerable<ReferenceImage> referenceImages, UndoType undoType)
        {
            // Only images currently in the list are taken. If A and B are asked for but only A is
            // present, only A is removed and recorded.
            var removed = Images == null ? new List<ReferenceImage>() : referenceImages.Where(Images.Contains).ToList();
            if (removed.Count == 0)
            {
                return false;
            }
            foreach (var referenceImage in removed)
            {
                Images.Remove(referenceImage);
                // The event fires for each image, straight after that image is removed.
                ReferenceImageRemoved?.Invoke(referenceImage);
            }
            if (undoType == UndoType.NewAction)
            {
                // The undo action is recorded after the removals and holds only the images
                // actually removed.
                UndoRedoManager.Instance.addAction(new RemoveReferenceImageAction(removed, this));
            }
            return true;
        }

        public bool SetReferenceImageOverlay(IEnumerable<ReferenceImage> referenceImages, bool value, UndoType undoType)
        {
            // Filtered before the action is built, so the action holds only images that will
            // change. If all images already match, nothing is recorded and false is returned.
            var changing = referenceImages.Where(i => i.IsOverlay != value).ToList();
            return Apply(changing, new ChangeReferenceImageOverlayAction(changing, value), undoType);
        }

        public bool SetReferenceImageOpacity(IEnumerable<ReferenceImage> referenceImages, float value, UndoType undoType)
        {
            // The comparison is exact: 0.5 against 0.5 is skipped, while 0.5 against 0.50001
            // counts as a change.
            var changing = referenceImages.Where(i => i.Opacity != value).ToList();
            return Apply(changing, new ChangeReferenceImageOpacityAction(changing, value), undoType);
        }

        public IReadOnlyList<ReferenceImage> GetLoadedFileReferenceImages()
        {
            // An empty array stands in when no file is loaded.
            return (IReadOnlyList<ReferenceImage>)Images ?? Array.Empty<ReferenceImage>();
        }

        /// <summary>
        /// The action holds the images' values from before; its redo sets the new one.
        /// </summary>
        private static bool Apply(List<ReferenceImage> changing, UndoAction action, UndoType undoType)
        {
            if (changing.Count == 0)
            {
                return false;
            }
            // The first application runs through redo, so doing the change and redoing it run the
            // same code.
            action.redo();
            if (undoType == UndoType.NewAction)
            {
                UndoRedoManager.Instance.addAction(action);
            }
            return true;
        }
    }
}
