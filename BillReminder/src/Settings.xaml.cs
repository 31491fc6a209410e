/*
 * Shows and edits stored preferences through AppSettings: the default pivot, whether pop-up
 * reminders are on and at what time, and whether the live tile is on. The constructor loads the
 * stored values into the controls. Each control event writes its new value straight back, so there
 * is no separate save step. Turning the live tile on or off also starts or removes the periodic
 * agent. On leaving, the pop-up reminders and live tile are updated so they reflect whatever was
 * changed here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using BillReminder.Classes;
using BillReminderSharedCode;
using System.Globalization;

namespace BillReminder
{
    public partial class Settings : PhoneApplicationPage
    {
        AppSettings _appSettings = new AppSettings();
        PeriodicAgentHelper _periodicAgentHelper = new PeriodicAgentHelper();
        PopUpReminderUpdater _popUpReminderUpdater = new PopUpReminderUpdater();
        LiveTileUpdater _liveTileUpdater = new LiveTileUpdater();

        // list picker items
        IEnumerable<string> Pivots()
        {
            // The stored setting is the selected index, not the text, so each entry's position is
            // what gets saved; reordering these strings changes what earlier stored values select.
            yield return "past due";

            yield return "today";

            yield return "tomorrow";

            yield return "7 days";

            yield return "all";
        }

        // constructor
        public Settings()
        {
            InitializeComponent();

            DefaultPivotListPicker.ItemsSource = Pivots();
            // Setting these values may raise the SelectionChanged and Checked/Unchecked handlers,
            // which write the same values back.
            DefaultPivotListPicker.SelectedIndex = _appSettings.DefaultPivotListPickerSetting;
            PopUpReminderToggleSwitch.IsChecked = _appSettings.PopUpReminderCheckBoxSetting;
            LiveTileToggleSwitch.IsChecked = _appSettings.LiveTileCheckBoxSetting;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // if no pop-up reminder time has been stored yet then store the time picker's current value
            string popUpReminderTimePickerSetting;

            // TryGetValue leaves the string null when the key is missing, which is how the first
            // visit is detected.
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>("PopUpReminderTimePickerSetting", out popUpReminderTimePickerSetting);

            if (popUpReminderTimePickerSetting == null)
            {
                // The cast throws if the picker has no value.
                DateTime value = (DateTime)PopUpReminderTimePicker.Value;

                // The en-US culture is used for both writing and parsing the time, so the stored
                // text reads back the same whatever the phone's culture is.
                _appSettings.PopUpReminderTimePickerSetting = value.ToString(new CultureInfo("en-US"));
            }
            else
            {
                PopUpReminderTimePicker.Value = DateTime.Parse(popUpReminderTimePickerSetting, new CultureInfo("en-US"));
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Runs after every change made on this page, so the reminders and tile pick up the
            // latest settings.
            _popUpReminderUpdater.UpdatePopUpReminder();
            _liveTileUpdater.UpdateLiveTile();

            base.OnNavigatedFrom(e);
        }

        #region default pivot event handlers

        private void DefaultPivotListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _appSettings.DefaultPivotListPickerSetting = DefaultPivotListPicker.SelectedIndex;
        }

        #endregion

        #region pop-up reminders event handlers

        private void PopUpReminderToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            // The time picker is usable only while pop-up reminders are switched on.
            PopUpReminderTimePicker.IsEnabled = true;
            _appSettings.PopUpReminderCheckBoxSetting = true;
        }

        private void PopUpReminderToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            PopUpReminderTimePicker.IsEnabled = false;
            _appSettings.PopUpReminderCheckBoxSetting = false;
        }

        private void PopUpReminderTimePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            // Stored with the same en-US format that OnNavigatedTo parses.
            _appSettings.PopUpReminderTimePickerSetting = ((DateTime)PopUpReminderTimePicker.Value).ToString(new CultureInfo("en-US"));
        }

        #endregion

        #region tile event handlers

        private void LiveTileToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            _appSettings.LiveTileCheckBoxSetting = true;
            // Besides saving the flag, switching the tile on starts the periodic agent, and
            // switching it off removes the agent.
            _periodicAgentHelper.StartPeriodicAgent();
        }

        private void LiveTileToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            _appSettings.LiveTileCheckBoxSetting = false;
            _periodicAgentHelper.RemoveAgent();
        }

        #endregion
    }
}
