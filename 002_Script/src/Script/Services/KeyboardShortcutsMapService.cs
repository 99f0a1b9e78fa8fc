/*
 * Keeps two-way lookups between keyboard shortcut items and normalized key strings such as
 * "shift+cmd+s". Initialize first loads the fixed shortcuts from the scriptable object, then
 * merges in the user's customized shortcuts for the current studio mode. That merge is rebuilt
 * each time a KeyboardShortcutsUpdatedSignal arrives. Lookups by pressed keys go through
 * GetShortcutString, so they use the same lowercase form the maps are keyed by. The constructor
 * publishes the instance through the static Instance, and Dispose clears it.
 */
using System;
using System.Collections.Generic;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Signals;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class KeyboardShortcutsMapService : IKeyboardShortcutsMapService, IInitializable
    {
        public static KeyboardShortcutsMapService Instance { get; private set; }
        public IReadOnlyDictionary<string, KeyboardShortcutItemT> StaticKeyStringToShortcutItemDic => _staticKeyStringToShortcutItemDic;

        public bool TryGetShortcutString(KeyboardShortcutItemT item, out string shortcutString)
        {
            // On a miss, TryGetValue leaves null, so the out value is replaced with an empty
            // string for callers.
            if (_shortcutItemToKeyStringDic.TryGetValue(item, out shortcutString))
                return true;

            shortcutString = string.Empty;
            return false;
        }

        public string GetShortcutString(KeyCode keycode, bool isCommandKeyPressed, bool isShiftKeyPressed, bool isAltKeyPressed, bool isCtrlKeyPressed)
        {
            // Modifiers are always joined in the order Shift, Cmd, Ctrl, Alt, whatever order they
            // were pressed in. For example, S with Cmd and Shift held gives "shift+cmd+s".
            return ((isShiftKeyPressed ? "Shift+" : "") +
                (isCommandKeyPressed ? "Cmd+" : "") +
                (isCtrlKeyPressed ? "Ctrl+" : "") +
                (isAltKeyPressed ? "Alt+" : "") +
                keycode.ToString()).ToLower().Trim();
        }

        public bool TryGetKeyboardShortcutItem(out KeyboardShortcutItemT item, KeyCode keycode, bool isCommandKeyPressed, bool isShiftKeyPressed, bool isAltKeyPressed, bool isCtrlKeyPressed)
        {
            var shortcut = GetShortcutString(keycode, isCommandKeyPressed, isShiftKeyPressed, isAltKeyPressed, isCtrlKeyPressed);
            // A key string that is not in the merged map, including an unbound modifier
            // combination, returns false with item left at its default.
            if (_keyStringToShortcutItemDic.TryGetValue(shortcut, out item))
                return true;
            return false;
        }

        private void UpdateShortcutsMap()
        {
            // Both maps are rebuilt from scratch, so removed or rebound preference entries do not
            // linger.
            _shortcutItemToKeyStringDic.Clear();
            _keyStringToShortcutItemDic.Clear();

            //add to dictionaries from Static Dictionary, i.e. the ones not in the pref as they are not the one customizeable by the user
            foreach (var pair in _staticKeyStringToShortcutItemDic)
            {
                // Fixed entries go in first and TryAdd never overwrites. A preference entry whose
                // key string or item is already taken by a fixed shortcut is therefore skipped in
                // that map.
                _shortcutItemToKeyStringDic.TryAdd(pair.Value, pair.Key);
                _keyStringToShortcutItemDic.TryAdd(pair.Key, pair.Value);
            }

            // IS mode reads its own preference set; every other mode uses the standard one.
            var prefDic = _studioMode == StudioMode.IS ? _preferences.Ins_KeyboardShortcutPref : _preferences.KeyboardShortcutPref;

            foreach (var pair in prefDic.KeyStringToShortcutItemDic)
            {
                _shortcutItemToKeyStringDic.TryAdd(pair.Value, pair.Key);
                _keyStringToShortcutItemDic.TryAdd(pair.Key, pair.Value);
            }
        }

        private void InitializeStaticShortcuts()
        {
            // clear and regenerate the known shortcuts dictionary from the serialized list
            _staticKeyStringToShortcutItemDic.Clear();
            foreach (var pair in _keyboardShortcutsScriptable.KeyboardShortcutsList)
            {
                // Keys are trimmed and lowercased to match the output of GetShortcutString. Add
                // throws if two listed entries normalize to the same string.
                _staticKeyStringToShortcutItemDic.Add(pair.KeyString.Trim().ToLower(), pair.KeyboardShortcutItem);
            }
        }

        Dictionary<KeyboardShortcutItemT, string> _shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
        Dictionary<string, KeyboardShortcutItemT> _keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
        readonly Dictionary<string, KeyboardShortcutItemT> _staticKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
        Preferences _preferences;
        StaticKeyboardShortcutsScriptableObject _keyboardShortcutsScriptable;
        StudioMode _studioMode;
        SignalBus _signalBus;


        public KeyboardShortcutsMapService(Preferences preferences, StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsScriptableObject, StudioMode studioMode, SignalBus signalBus)
        {
            _preferences = preferences;
            _keyboardShortcutsScriptable = staticKeyboardShortcutsScriptableObject;
            _studioMode = studioMode;
            _signalBus = signalBus;
            KeyboardShortcutsMapService.Instance = this;
        }

        public void Initialize()
        {
            InitializeStaticShortcuts();
            UpdateShortcutsMap();
            // Subscribes after the first build, so later preference edits rebuild both maps.
            _signalBus.Subscribe<KeyboardShortcutsUpdatedSignal>(UpdateShortcutsMap);
        }

        public void Dispose()
        {
			_signalBus.Unsubscribe<KeyboardShortcutsUpdatedSignal>(UpdateShortcutsMap);
			KeyboardShortcutsMapService.Instance = null;
        }
    }
}
