/*
 * Keeps the app's user preferences in the application's isolated storage settings dictionary, each
 * under a fixed string key with a fallback default. Each typed property reads through
 * GetValueOrDefault, so a key never written yields its constant default. Each property writes
 * through AddOrUpdateValue and calls Save to persist the dictionary only when that call reports a
 * change. All members share the one settings reference obtained in the constructor.
 */
using System;
using System.IO.IsolatedStorage;

namespace BillReminder.Classes {
    public class AppSettings {
        /// <summary>
        /// Each setting pairs a storage key with the value returned while that key is absent; the
        /// key strings are what persist, so renaming one makes previously saved values unreachable.
        /// </summary>
        const string LiveTileCheckBoxSettingKeyName = "LiveTileCheckBoxSetting";
        const bool LiveTileCheckBoxSettingDefault = false;

        const string PopUpReminderCheckBoxSettingKeyName = "PopUpReminderCheckBoxSetting";
        const bool PopUpReminderCheckBoxSettingDefault = false;

        const string PopUpReminderTimePickerSettingKeyName = "PopUpReminderTimePickerSetting";
        /// <summary>
        /// The reminder time is kept as text, so whatever string a caller stores is returned
        /// unchanged.
        /// </summary>
        const string PopUpReminderTimePickerSettingDefault = "12:00 PM";

        const string UsageDataCheckBoxSettingKeyName = "UsageDataCheckBoxSetting";
        const bool UsageDataCheckBoxSettingDefault = true;

        const string DefaultPivotListPickerSettingKeyName = "DefaultPivotListPickerSetting";
        const int DefaultPivotListPickerSettingDefault = 1;

        /// <summary>
        /// Shared by every member below; it stays null if the lookup in the constructor throws.
        /// </summary>
        IsolatedStorageSettings settings;

        public AppSettings() {
            // An exception here is swallowed, leaving settings null for the members that read it.
            try {
                settings = IsolatedStorageSettings.ApplicationSettings;
            } catch (Exception) {
                // Error retrieving settings.
            }
        }
        /// <summary>
        /// Returns true when it adds a new key or replaces a stored value; the property setters use
        /// this result to decide whether to save.
        /// </summary>
        public bool AddOrUpdateValue(string Key, Object value) {
            bool valueChanged = false;

            if (settings.Contains(Key)) {
                // If the value has changed
                if (settings[Key] != value) {
                    // Store the new value
                    settings[Key] = value;
                    valueChanged = true;
                }
            } else {
                // Otherwise create the setting.
                settings.Add(Key, value);
                valueChanged = true;
            }

            return valueChanged;
        }
        /// <summary>
        /// Casts the stored object straight to T, so a key holding a different type, such as an int
        /// read as bool, throws InvalidCastException instead of returning the default.
        /// </summary>
        public T GetValueOrDefault<T>(string Key, T defaultValue) {
            T value;

            if (settings.Contains(Key)) {
                value = (T) settings[Key];
            } else {
                value = defaultValue;
            }

            return value;
        }
        /// <summary>
        /// Writes the whole dictionary to isolated storage; each setter below calls it after a
        /// reported change, so callers need no separate save step.
        /// </summary>
        public void Save() {
            settings.Save();
        }

        public bool LiveTileCheckBoxSetting {
            get {
                return GetValueOrDefault(LiveTileCheckBoxSettingKeyName, LiveTileCheckBoxSettingDefault);
            } set {
                if (AddOrUpdateValue(LiveTileCheckBoxSettingKeyName, value)) {
                    Save();
                }
            }
        }

        public bool PopUpReminderCheckBoxSetting {
            get {
                return GetValueOrDefault(PopUpReminderCheckBoxSettingKeyName, PopUpReminderCheckBoxSettingDefault);
            } set {
                if (AddOrUpdateValue(PopUpReminderCheckBoxSettingKeyName, value)) {
                    Save();
                }
            }
        }

        public string PopUpReminderTimePickerSetting {
            get {
                return GetValueOrDefault(PopUpReminderTimePickerSettingKeyName, PopUpReminderTimePickerSettingDefault);
            } set {
                if (AddOrUpdateValue(PopUpReminderTimePickerSettingKeyName, value)) {
                    Save();
                }
            }
        }

        public bool UsageDataCheckBoxSetting {
            get {
                return GetValueOrDefault(UsageDataCheckBoxSettingKeyName, UsageDataCheckBoxSettingDefault);
            } set {
                if (AddOrUpdateValue(UsageDataCheckBoxSettingKeyName, value)) {
                    Save();
                }
            }
        }

        /// <summary>
        /// Returns 1 until first set.
        /// </summary>
        public int DefaultPivotListPickerSetting {
            get {
                return GetValueOrDefault(DefaultPivotListPickerSettingKeyName, DefaultPivotListPickerSettingDefault);
            } set {
                if (AddOrUpdateValue(DefaultPivotListPickerSettingKeyName, value)) {
                    Save();
                }
            }
        }
    }
}
