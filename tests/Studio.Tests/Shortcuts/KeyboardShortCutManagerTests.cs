/*
 * Tests keyboard shortcuts on the house model after every part is aligned to the top, which leaves
 * one undo entry. Ctrl+Z must undo that entry, align-to-near with an unrotated camera must give
 * all parts one z, and a focused text input must keep Ctrl+Z from undoing. AlignedHouse builds the
 * manager by hand with a view stack that takes no event, so every key reaches the manager.
 */
using System.Linq;
using Script.FeatureManagement;
using Script.Services;
using Script.UI_Script.ActionPalette;
using Studio.Application.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Tests.Editor;
using Studio.UI;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.Shortcuts
{
    public class KeyboardShortCutManagerTests
    {
        /// <summary>
        /// No view is open: none takes a key.
        /// </summary>
        private class NoViews : IViewStack
        {
            /// <summary>
            /// Returning false tells the manager that no view consumed the event, so it handles the
            /// key itself.
            /// </summary>
            public bool HandleCustomEvent(EventBase e) => false;
        }

        /// <summary>
        /// The build-mode scene with house.ldr open, its parts aligned to the top (one undo entry), and
        /// the shortcut manager and menu handler started; returns the parts' places before the align.
        /// </summary>
        private static Vector3[] AlignedHouse(out KeyboardShortCutManager manager, out LDrawPart[] parts)
        {
            // A user who does not open the home screen on start.
            var container = EditorScene.Open("house.ldr", out var studio);
            // The part objects are kept, so later asserts re-read their current positions.
            parts = studio.getAllBricks().ToArray();
            var before = parts.Select(p => p.Position).ToArray();
            var selection = container.Resolve<SelectionManager>();
            selection.addToSelection(parts);
            container.Resolve<BLStudioWrapper>().AlignSelectingBricks(BLStudio.AlignDirectionT.Top, true, true);

            var go = new GameObject("Shortcuts");
            go.AddComponent<MenuHandler>();
            manager = go.AddComponent<KeyboardShortCutManager>();
            manager.Init(container.Resolve<SignalBus>(), container.Resolve<IBffAccessTokenService>(), null,
                null, new ActionPaletteService(), null, container.Resolve<global::Preferences>(), selection,
                container.Resolve<IKeyboardShortcutsMapService>(), new NoViews(), container.Resolve<IFeatureFlags>(),
                container.Resolve<ILoadedModelColorService>(), FlexibleBrickManager.Instance);
            // One frame lets the new components run on the player loop before any key is sent.
            PlayerLoopStandIn.RunFrame();
            return before;
        }

        [Fact]
        public void CtrlZUndoesTheLastEdit()
        {
            var before = AlignedHouse(out var manager, out var parts);
            // Guards against a trivial pass: the undo check below means something only if the
            // align moved parts.
            Assert.NotEqual(before, parts.Select(p => p.Position));

            // The try/finally releases Ctrl even on failure, so later tests do not see it held.
            Input.SetKey(KeyCode.LeftControl, true);
            try
            {
                manager.OnKey(null, KeyCode.Z);
            }
            finally
            {
                Input.SetKey(KeyCode.LeftControl, false);
            }

            Assert.Equal(before, parts.Select(p => p.Position));
        }

        [Fact]
        public void AlignToNearWithALevelCameraLinesThePartsUpAcrossTheFloor()
        {
            AlignedHouse(out var manager, out var parts);
            // At least two z values before the align, so a single value afterwards shows the align
            // did the work.
            Assert.True(parts.Select(p => p.Position.z).Distinct().Count() > 1);
            // An identity rotation levels the camera, so "near" is measured along z.
            ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform.rotation = Quaternion.identity;

            manager.HandleAlignSelectingBricks(KeyboardShortcutItemT.AlignToNear);

            Assert.Single(parts.Select(p => p.Position.z).Distinct());
        }

        [Fact]
        public void ATextBoxWithFocusKeepsCtrlZ()
        {
            var before = AlignedHouse(out var manager, out var parts);
            var aligned = parts.Select(p => p.Position).ToArray();
            // Selecting a UIInput makes a text box count as focused.
            UICamera.selectedObject = new GameObject("Name").AddComponent<UIInput>().gameObject;

            Input.SetKey(KeyCode.LeftControl, true);
            try
            {
                manager.OnKey(null, KeyCode.Z);
            }
            finally
            {
                // Both the key and the selection are reset, because they are shared input state.
                Input.SetKey(KeyCode.LeftControl, false);
                UICamera.selectedObject = null;
            }

            // Positions are still the aligned ones, and they differ from the originals, so Ctrl+Z
            // did not undo.
            Assert.Equal(aligned, parts.Select(p => p.Position));
            Assert.NotEqual(before, aligned);
        }
    }
}
