// Stands in for the user pressing keys (host option --keys): once the build-mode scene's (or the instruction maker's) menu commands are there
// and a model is open, about once a second it presses the next of the given keys, e.g. "ctrl+c", "shift+ctrl+l", "b".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Studio.Host
{
    public class HostKeys : MonoBehaviour
    {
        public List<string> Keys = new List<string>();

        private readonly List<KeyCode> _held = new List<KeyCode>();
        private int _frames;

        private void Update()
        {
            foreach (var modifier in _held)
            {
                Input.SetKey(modifier, false);
            }
            _held.Clear();

            if (Keys.Count == 0 || (MenuHandler.Current == null && Ins_MenuHandler.Current == null) || BLStudio.Instance?.LoadedFile == null || ++_frames % 60 != 0)
            {
                return;
            }

            var key = Keys[0];
            Keys.RemoveAt(0);
            var parts = key.Split('+');
            foreach (var modifier in parts[..^1])
            {
                _held.Add(modifier.ToLowerInvariant() switch
                {
                    "ctrl" => KeyCode.LeftControl,
                    "shift" => KeyCode.LeftShift,
                    "alt" => KeyCode.LeftAlt,
                    "cmd" => KeyCode.LeftCommand,
                    _ => throw new ArgumentException("unknown modifier in " + key)
                });
            }
            foreach (var modifier in _held)
            {
                Input.SetKey(modifier, true);
            }

            Debug.Log("The user presses " + key + (Ins_MenuHandler.Current != null ? " in the instruction maker" : ""));
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = Enum.Parse<KeyCode>(parts[^1], true) });
        }
    }
}
