/*
 * Undo step that moves selectables between two stored sets of transforms, applying each matrix by
 * breaking it into position, rotation and scale. The dictionaries are kept by reference, not
 * copied, so later changes the caller makes to them show up here. UpdateNewTransformsToCurrent
 * refreshes the redo set from the items' live state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.UndoRedo.Selectables
{
    public class TransformSelectablesAction : UndoAction
    {
        private readonly Dictionary<ISelectable, Matrix4x4> _originalTransforms;
        private readonly Dictionary<ISelectable, Matrix4x4> _newTransforms;

        public TransformSelectablesAction(Dictionary<ISelectable, Matrix4x4> originalTransforms,
            Dictionary<ISelectable, Matrix4x4> newTransforms)
        {
            _originalTransforms = originalTransforms;
            _newTransforms = newTransforms;
        }

        public override void undo()
        {
            UpdateTransforms(_originalTransforms);
        }

        public override void redo()
        {
            UpdateTransforms(_newTransforms);
        }

        private void UpdateTransforms(Dictionary<ISelectable, Matrix4x4> transforms)
        {
            foreach (var pair in transforms)
            {
                pair.Key.Position = pair.Value.GetPosition();
                pair.Key.Rotation = pair.Value.rotation;
                pair.Key.Scale = pair.Value.lossyScale;
            }
        }

        public void UpdateNewTransformsToCurrent()
        {
            // Keys are copied to a list first, so the loop does not enumerate the dictionary it
            // writes to.
            foreach (var key in _newTransforms.Keys.ToList())
            {
                _newTransforms[key] = Matrix4x4.TRS(key.Position, key.Rotation, key.Scale);
            }
        }
    }
}
