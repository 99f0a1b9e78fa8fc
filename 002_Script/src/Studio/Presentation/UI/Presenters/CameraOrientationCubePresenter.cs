/*
 * Drives an orientation-cube widget: it owns a RenderTexture sized to its view component, has a
 * shared cube service render the current cube state into it, and turns pointer input into hover
 * highlighting and camera orientation choices. Every render goes through either the State setter
 * or the resize handler, and the setter skips rendering when the new state equals the old one. The
 * view's pixel positions are turned into viewport fractions before the shared service hit-tests
 * them against a cube face. A click raises OrientationSelected with an orientation picked from the
 * hit face, reversed while Ctrl or Command is held.
 */
using System;
using JetBrains.Annotations;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Presentation.Services;
using Studio.View.SubComponents;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using CubeState = Studio.Presentation.Camera.IOrientationCube.CubeState;
using CubeFace = Studio.Presentation.Camera.CubeFace;
using CameraOrientation = Studio.Presentation.Camera.CameraOrientation;

namespace Studio.Presentation.UI.Presenters
{
    public class CameraOrientationCubePresenter : ICameraOrientationCubePresenter
	{
		public ICameraOrientationCubeViewComponent ViewComponent { get; }
		public RenderTexture RenderTexture { get; private set; }

		/// <summary>
		/// The cube stores the inverse of the camera rotation; CameraRotation converts in both
		/// directions.
		/// </summary>
		private CubeState _state = new ()
		{
			Rotation = Quaternion.identity,
		};
		private readonly ISharedCameraOrientationCubeService _sharedCubeService;

		public CubeState State
		{
			get => _state;
			set
			{
				// Value equality means a pointer move that keeps the same hovered face causes no
				// new render.
				if (_state.Equals(value))
				{
					return;
				}

				_state = value;

				// Until a first valid resize makes a texture, a new state is only stored and gets
				// rendered once the texture exists.
				if (RenderTexture)
				{
					_sharedCubeService.RenderCubeToTexture(_state, RenderTexture);
				}
			}
		}

		public Quaternion CameraRotation
		{
			get => Quaternion.Inverse(_state.Rotation);
			// Goes through State so the change triggers a render; reading inverts back, so a value
			// read straight after a set matches it.
			set => State = _state with
			{
				Rotation = Quaternion.Inverse(value)
			};
		}

		public event Action<CameraOrientation> OrientationSelected;

		public CameraOrientationCubePresenter(ICameraOrientationCubeViewComponent viewComponent, ISharedCameraOrientationCubeService sharedCubeService)
		{
			ViewComponent = viewComponent;
			_sharedCubeService = sharedCubeService;
			
			// Run once with the current size so the texture exists at once when the view already
			// has a positive size; otherwise it waits for Resized.
			HandleViewComponentResized(viewComponent.PixelSize);
			
			ViewComponent.Resized += HandleViewComponentResized;
			ViewComponent.Clicked += HandleViewComponentClicked;
			ViewComponent.PointerMoved += HandleViewComponentPointerMoved;
			ViewComponent.PointerExited += HandleViewComponentPointerExited;
		}
		
		private void HandleViewComponentResized(Vector2Int size)
		{
			// A zero or negative size in either axis is ignored and leaves any existing texture
			// untouched.
			if (size.x <= 0 || size.y <= 0)
			{
				return;
			}

			if (!RenderTexture)
			{
				RenderTexture = new RenderTexture(size.x, size.y, 24, DefaultFormat.LDR)
				{
					useMipMap = false,
					autoGenerateMips = false
				};
				RenderTexture.Create();
				ViewComponent.Image = RenderTexture;
			}
			else if (RenderTexture.width != size.x
				     || RenderTexture.height != size.y)
			{
				// Released before the size change and created again afterwards, as Unity does not
				// resize an allocated render texture.
				RenderTexture.Release();
				RenderTexture.width = size.x;
				RenderTexture.height = size.y;
				RenderTexture.Create();
			}

			if (RenderTexture)
			{
				_sharedCubeService.RenderCubeToTexture(_state, RenderTexture);
			}
		}

        private bool Raycast(Vector2 relativePosition, out CubeFace hitFace)
        {
            Vector2 relativePixelSize = ViewComponent.PixelSize;
            // Example: position (50, 25) in a 100 by 100 view gives viewport point (0.5, 0.25).
            Vector2 viewportClickPos = new Vector2(
                relativePosition.x / relativePixelSize.x,
                relativePosition.y / relativePixelSize.y
            );
            return _sharedCubeService.TryGetHitCubeFaceForClickPoint(_state, viewportClickPos, out hitFace);
        }

        private void HandleViewComponentClicked(Vector2 position)
        {
			if (!Raycast(position, out CubeFace hitFace)) return;
			bool flipDirection = KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl;
			
            // Without a modifier, Right and Left give the orientation of the same name, while Up,
            // Down, Forward and Back give the opposite one (Up gives Bottom); Ctrl or Command
            // swaps every pair.
            CameraOrientation orientation = hitFace switch
            {
                CubeFace.Right => flipDirection ? CameraOrientation.Left : CameraOrientation.Right,
                CubeFace.Left => flipDirection ? CameraOrientation.Right : CameraOrientation.Left,
                CubeFace.Up => flipDirection ? CameraOrientation.Top : CameraOrientation.Bottom,
                CubeFace.Down => flipDirection ? CameraOrientation.Bottom : CameraOrientation.Top,
                CubeFace.Forward => flipDirection ? CameraOrientation.Front : CameraOrientation.Back,
                CubeFace.Back => flipDirection ? CameraOrientation.Back : CameraOrientation.Front,
                _ => throw new ArgumentOutOfRangeException()
            };

            OrientationSelected?.Invoke(orientation);
        }

		private void HandleViewComponentPointerMoved(Vector2 position)
		{
			bool hasHoveredFace = Raycast(position, out CubeFace cubeFace);
			// A raycast miss clears HoveredFace, so leaving the cube inside the widget removes the
			// highlight.
			State = State with
			{
				HoveredFace = hasHoveredFace ? cubeFace : null
			};
		}

		private void HandleViewComponentPointerExited()
		{
			State = State with
			{
				HoveredFace = null
			};
		}
		
		public void Dispose()
		{
			ViewComponent.Resized -= HandleViewComponentResized;
			ViewComponent.Clicked -= HandleViewComponentClicked;

			if (RenderTexture)
			{
				// The texture is destroyed and the property cleared, so a later resize call would
				// build a new one.
				UnityEngine.Object.DestroyImmediate(RenderTexture);
				RenderTexture = null;
			}
		}
	}
}
