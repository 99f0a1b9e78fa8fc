/*
 * NGUI component that shows the cube image in a UITexture and reports pointer activity as
 * positions relative to the texture's first world corner. NGUI calls OnClick and OnHover on it,
 * and while it is hovered the global mouse-move hook keeps emitting PointerMoved. LateUpdate
 * compares the texture's pixel size with the last size it saw each frame and raises Resized on a
 * change.
 */
using System;
using JetBrains.Annotations;
using Studio.View.SubComponents;
using UnityEngine;

namespace Studio.Presentation.UI.Views
{
    public class CameraOrientationCubeViewComponent : MonoBehaviour, ICameraOrientationCubeViewComponent
	{
		[SerializeField, NotNull]
		private UITexture _textureComponent;
		
		private bool _isHovered;
		/// <summary>
		/// Seeded in Awake, so Resized fires only when the size differs from the one at Awake or
		/// from the last reported one.
		/// </summary>
		private Vector2Int _lastPixelSize;

		public Texture Image
		{
			get => _textureComponent.mainTexture;
			set => _textureComponent.mainTexture = value;
		}

		public event Action<Vector2> Clicked;
		public event Action<Vector2> PointerMoved;
		public event Action PointerExited;
		public event Action<Vector2Int> Resized;

		public Vector2Int PixelSize => new Vector2Int(_textureComponent.width, _textureComponent.height);

		public UITexture TextureComponent => _textureComponent;
		
		private void Awake()
		{
			_lastPixelSize = PixelSize;
		}

		private void OnEnable()
		{
			// Global mouse moves are received only while the component is enabled.
			UICamera.onMouseMove += OnMouseMove;
		}

		private void OnDisable()
		{
			UICamera.onMouseMove -= OnMouseMove;
		}

		private void LateUpdate()
		{
			Vector2Int cubeSize = PixelSize;
			if (cubeSize != _lastPixelSize)
			{
				_lastPixelSize = cubeSize;
				Resized?.Invoke(cubeSize);
			}
		}

		/// <summary>
		/// Called from the Unity NGUI OnClick
		/// </summary>
		[UsedImplicitly]
		private void OnClick()
		{
			if (!TryConvertScreenPositionToRelative(UICamera.currentTouch.pos, out Vector2 relativePos))
			{
				return;
			}
			Clicked?.Invoke(relativePos);
		}

		/// <summary>
		/// Called from the Unity NGUI OnHover
		/// </summary>
		[UsedImplicitly]
		private void OnHover(bool isOver)
		{
			// Stored so OnMouseMove can skip moves made outside this widget.
			_isHovered = isOver;

			if (isOver)
			{
				if (!TryConvertScreenPositionToRelative(UICamera.currentTouch.pos, out Vector2 relativePos))
				{
					return;
				}
				PointerMoved?.Invoke(relativePos);
			}
			else
			{
				PointerExited?.Invoke();
			}
		}

		private void OnMouseMove(Vector2 delta)
		{
			// Ignores global moves unless OnHover last reported true.
			if (!_isHovered) return;
			if (!TryConvertScreenPositionToRelative(UICamera.currentTouch.pos, out Vector2 relativePos)) return;
			PointerMoved?.Invoke(relativePos);
		}

		private bool TryConvertScreenPositionToRelative(Vector2 screenPosition, out Vector2 relativePosition)
		{
			// Casts the screen point onto the component's plane; a ray parallel to the plane or
			// pointing away from it yields no position.
			Ray ray = UICamera.currentCamera.ScreenPointToRay(screenPosition);
			Plane viewComponentPlane = new Plane(transform.forward, transform.position);
			if (!viewComponentPlane.Raycast(ray, out float distance))
			{
				relativePosition = default;
				return false;
			}
			Vector3 cameraHitPosition = ray.GetPoint(distance);
			Vector3 localPosition = transform.InverseTransformPoint(cameraHitPosition);
			// The texture's first world corner acts as the origin, so the result is the hit
			// point's offset from that corner in local space.
			Vector3 localOrigin = transform.InverseTransformPoint(_textureComponent.worldCorners[0]);
			relativePosition = localPosition - localOrigin;
			return true;
		}
	}
}
