using System;
using System.Collections.Generic;
using Script.UndoRedo;

namespace Script.Services {
	/// <summary>
	/// Handles the loading, storing, and setting of all ReferenceImage-related properties.
	///
	/// Reference images are loaded and managed separately from the rest of the 3D scene like bricks. This makes
	/// sense based on how a reference image would be used in LEGO Studio.
	/// </summary>
	public interface IReferenceImageService {
		/// <summary>Raised after a reference image is added.</summary>
		event Action<ReferenceImage> ReferenceImageAdded;
		/// <summary>Raised after a reference image is removed.</summary>
		event Action<ReferenceImage> ReferenceImageRemoved;

		/// <summary>
		/// Only loads the image; AddReferenceImage must be called to put it in the scene.
		/// </summary>
		ReferenceImage LoadReferenceImage(string imagePath);

		/// <summary>
		/// Every change takes an UndoType, which sets how the change is recorded for undo.
		/// </summary>
		void AddReferenceImage(ReferenceImage referenceImage, UndoType undoType);
		/// <summary>
		/// The bool result presumably reports whether anything changed.
		/// </summary>
		bool RemoveReferenceImages(IEnumerable<ReferenceImage> referenceImages, UndoType undoType);

		/// <summary>
		/// Each setter applies one value to every image passed in.
		/// </summary>
		bool SetReferenceImageOverlay(IEnumerable<ReferenceImage> referenceImages, bool value, UndoType undoType);
		bool SetReferenceImageOpacity(IEnumerable<ReferenceImage> referenceImages, float value, UndoType undoType);

		/// <summary>
		/// Returns only the images that belong to the loaded file.
		/// </summary>
		IReadOnlyList<ReferenceImage> GetLoadedFileReferenceImages();
	}
}
