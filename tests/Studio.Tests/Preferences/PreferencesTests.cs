/*
 * Tests how ReferenceImagePreferences stores values under a chosen persistent data folder.
 * CreateAsEditorDoes builds the object and names its two child preferences. It sets them into
 * private fields by reflection. The test sets Data and sees the size-unit change reported. It then
 * checks that a new object in an empty folder has default values, while one in the first folder
 * reads back the stored values.
 */
using System.IO;
using Script.Preference;
using Script.Preference.PreferenceTypes;
using Studio.PreferencesFramework.PreferenceTypes;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Preferences
{
    public class PreferencesTests
    {
        private static ReferenceImagePreferences CreateAsEditorDoes()
        {
            var sizeUnit = ScriptableObject.CreateInstance<ReferenceImageSizeUnitPreference>();
            sizeUnit.name = "ReferenceImageSizeUnit";
            var showLock = ScriptableObject.CreateInstance<BoolPreference>();
            showLock.name = "ReferenceImageShowLockExplanation";
            var preferences = ScriptableObject.CreateInstance<ReferenceImagePreferences>();
            // The fields are private, so reflection is the only way the test can link the child
            // preferences to the object it builds in code.
            typeof(ReferenceImagePreferences).GetField("_sizeUnitPreference", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(preferences, sizeUnit);
            typeof(ReferenceImagePreferences).GetField("_showLockExplanationPreference", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(preferences, showLock);
            return preferences;
        }

        private static void UseFolder(string persistent)
        {
            // Only the persistent data path is set; the other folder arguments are null.
            UnityEngine.Application.SetFolders(null, persistent, null, null);
        }

        [Fact]
        public void ValuesAreStoredReadBackAtTheNextStartAndChangesReported()
        {
            // A random folder under the temp path keeps each run's stored values apart from other
            // runs.
            var root = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            UseFolder(Path.Combine(root, "a"));
            var preferences = CreateAsEditorDoes();
            // Nothing is stored in folder a yet, so Data equals DefaultData.
            Assert.Equal(preferences.DefaultData, preferences.Data);
            ReferenceImageSizeUnit reported = default;
            preferences.SizeUnit.ValueChanged += (_, newValue) => reported = newValue;

            preferences.Data = new ReferenceImagePreferencesData { SizeUnit = ReferenceImageSizeUnit.Millimeters, ShowLockExplanation = true };
            // Setting Data as a whole still raises ValueChanged on the SizeUnit child.
            Assert.Equal(ReferenceImageSizeUnit.Millimeters, reported);

            UseFolder(Path.Combine(root, "b"));
            // Folder b has nothing stored, showing that the values live in folder a and not in
            // memory.
            Assert.Equal(preferences.DefaultData, CreateAsEditorDoes().Data);
            UseFolder(Path.Combine(root, "a"));
            var restarted = CreateAsEditorDoes();
            Assert.Equal(ReferenceImageSizeUnit.Millimeters, restarted.SizeUnit.Value);
            Assert.True(restarted.ShowLockExplanation.Value);
        }
    }
}
