using System.Collections.Generic;
using Script.UndoRedo;
using UnityEngine;

namespace Script.Services
{
	/// <summary>
	/// A service which can store transformation-related state of the selected selectables.
	/// Includes logic for moving UI-selectable selection sets as a single selectable.
	/// </summary>
	public interface ISelectableTransformService
	{
		/// <summary>
		/// Begins an operation where selectables are about to be transformed. This should be
		/// called when the user beings dragging or otherwise modifying the transform of the given selectables.
		/// The transform service stores the initial transform of the given selectables, and treats selectables
		/// sent in a single call as a group (e.g., for appendage support). Call <see cref="EndTransformingSelectables"/>
		/// after the operation is completed.
		/// </summary>
		/// <param name="selectables">The selectables which are about to be transformed.</param>
		void BeginTransformingSelectables(IReadOnlyList<ISelectable> selectables);

		/// <summary>
		/// Begins an operation where a single selectable is about to be transformed,
		/// as an alternative to <see cref="BeginTransformingSelectables"/>.
		/// </summary>
		/// <param name="selectable">The selectable which is about to be transformed.</param>
		void BeginTransformingSelectable(ISelectable selectable);

		/// <summary>
		/// Ends an operation where selectables are about to be transformed.
		/// This should be called after <see cref="BeginTransformingSelectables"/> to end the operation.
		/// </summary>
		/// <param name="undoType">The type of undo to record for this operation.</param>
		/// <returns>true if the operation succeeded (i.e., something is being transformed); otherwise, false.</returns>
		bool EndTransformingSelectables(UndoType undoType);

		/// <summary>
		/// Gets the initial transform of a selectable at the start of a group transformation operation.
		/// </summary>
		/// <param name="selectable">The selectable which is being transformed.</param>
		/// <param name="transform">The initial transform of the selectable.</param>
		/// <returns>true if the selectable is being transformed; otherwise, false.</returns>
		bool TryGetInitialTransform(ISelectable selectable, out Matrix4x4 transform);
	}
}
