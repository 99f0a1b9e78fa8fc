/*
 * Swaps every renderer of a DrawableElement to one temporary material and back. Start saves the
 * collider state, forces the collider on and remembers the current materials. Push applies the
 * temporary material to the face, low-detail and child renderers, and Pop puts the saved ones
 * back. End restores the collider and forgets the saved materials, while UpdateMaterials re-reads
 * them when the face color changed, so a later Pop restores the new ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace  PriviNex.PartUtils
{
    public class DrawableElementManipulator 
    {
        public DrawableElement DrawableElement { get; }
        private readonly List<Material> _childRendMatList = new ();
        private Material _mat;
        private readonly Material _tempMat;
        private bool _colliderEnabled;
        /// <summary>
        /// Counts consecutive UpdateMaterials calls that found no change; Reset sets it back to
        /// zero.
        /// </summary>
        private int _attempts = 0;

        public DrawableElementManipulator(DrawableElement de, Material mat)
        {
            DrawableElement = de;
            _tempMat = mat;
        }

        /// <summary>
        /// Restores the collider state saved by Start and drops the saved materials, so the next
        /// Start captures fresh ones.
        /// </summary>
        public void End()
        {
            if (DrawableElement.meshCollider != null)
            {
                DrawableElement.meshCollider.enabled = _colliderEnabled;
            }

            _mat = null;
            _childRendMatList.Clear();
        }

        /// <summary>
        /// Reading Renderer.material gives that renderer's own material instance, which is what Pop
        /// later puts back.
        /// </summary>
        private void SaveMat()
        {
            _mat = DrawableElement.FaceMeshRenderer.material;
            _childRendMatList.Clear();
            foreach(Renderer rend in DrawableElement.ChildRenderers) 
            {
                _childRendMatList.Add(rend.material);
            }
        }
        
        public void Reset()
        {
            _attempts = 0;
        }

        /// <summary>
        /// Returns true when the saved materials were refreshed; the low-detail renderer is
        /// compared against the same single _mat. After more than four unchanged calls in a row,
        /// first on the fifth, it returns true anyway and keeps doing so until Reset.
        /// </summary>
        public bool UpdateMaterials()
        {
            bool changed = false;
            if (DrawableElement.FaceMeshRenderer != null)
            {
                if (_mat == null)
                {
                    SaveMat();
                    changed = true;
                }
                else if(_mat.color != DrawableElement.FaceMeshRenderer.material.color)
                {
                    SaveMat();
                    changed = true;
                }
            }

            if (DrawableElement.FaceLowMeshRenderer != null)
            {
                if (_mat == null)
                {
                    _mat = DrawableElement.FaceLowMeshRenderer.material;
                    changed = true;
                }
                else if(_mat.color != DrawableElement.FaceLowMeshRenderer.material.color)
                {
                    _mat = DrawableElement.FaceLowMeshRenderer.material;
                    changed = true;
                }
            }

            if (!changed)
            {
                _attempts++;
                if (_attempts > 4)
                {
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// The collider state is saved only when a face renderer exists, and materials are captured
        /// only if none are saved yet, so repeated Start calls keep the first snapshot.
        /// </summary>
        public void Start()
        {
            if (DrawableElement.FaceMeshRenderer != null)
            {
                _colliderEnabled = DrawableElement.meshCollider.enabled;
                DrawableElement.meshCollider.enabled = true;
            }

            if (_mat == null && DrawableElement.FaceMeshRenderer != null)
            {
                _mat = DrawableElement.FaceMeshRenderer.material;
            }
            else if (_mat == null && DrawableElement.FaceLowMeshRenderer != null)
            {
                _mat = DrawableElement.FaceLowMeshRenderer.material;
            }

            // Stores one entry per child renderer, null for missing renderers, so Pop can match
            // them by position.
            if (_childRendMatList.Count == 0)
            {
                foreach (Renderer trans in DrawableElement.ChildRenderers)
                {
                    _childRendMatList.Add(trans != null ? trans.material : null);
                }
            }
        }

        /// <summary>
        /// Saves nothing itself; Pop restores only what Start or UpdateMaterials captured.
        /// </summary>
        public void Push()
        {
            if (DrawableElement.FaceMeshRenderer != null)
            {
                DrawableElement.FaceMeshRenderer.material = _tempMat;
            }

            if (DrawableElement.FaceLowMeshRenderer != null)
            {
                DrawableElement.FaceLowMeshRenderer.material = _tempMat;
            }

            foreach (Renderer trans in DrawableElement.ChildRenderers)
            {
                if (trans != null)
                {
                    trans.material = _tempMat;
                }
            }
        }

        /// <summary>
        /// Saved materials are kept after Pop, so Push and Pop can alternate until End.
        /// </summary>
        public void Pop()
        {
            if (DrawableElement.FaceMeshRenderer != null && _mat != null)
            {
                DrawableElement.FaceMeshRenderer.material = _mat;
            }

            if (DrawableElement.FaceLowMeshRenderer != null && _mat != null)
            {
                DrawableElement.FaceLowMeshRenderer.material = _mat;
            }

            // index advances for every renderer, including null ones, matching the entries Start
            // stored for every renderer.
            if (_childRendMatList.Count > 0)
            {
                int index = 0;
                foreach (Renderer trans in DrawableElement.ChildRenderers)
                {
                    if (trans != null)
                    {
                        if (_childRendMatList[index] != null)
                        {
                            trans.material = _childRendMatList[index];
                        }
                    }

                    index++;
                }
            }
        }
    }
}
