/*
 * chooses every setting, restarts the app and checks they were kept: the main page opens on the
 * chosen pivot item, the settings page shows the saved values, and the periodic agent is still
 * scheduled
 */
using System;
using Microsoft.Phone.Scheduler;
using WindowsPhone;
using Xunit;

namespace BillReminder.Tests
{
    public class SettingsTests : PhoneTest
    {
        [Fact]
        public void TheChosenSettingsAreStoredShownAgainAndUsedByTheMainPage()
        {
            Launch("cancel", "cancel");
            Device.Click(Page<MainPage>().ApplicationBar.Buttons[2]);
            Settings settings = Page<Settings>();
            Device.Do(() => settings.DefaultPivotListPicker.SelectedItem = "all");
            Device.Do(() => settings.PopUpReminderToggleSwitch.IsChecked = true);
            Device.Do(() => settings.LiveTileToggleSwitch.IsChecked = true);
            Device.Do(() => settings.PopUpReminderTimePicker.Value = DateTime.Today.AddHours(21));
            Device.Do(() => settings.NavigationService.GoBack());
            // closing and launching again starts a new app instance, so only settings that were
            // stored can come back
            Device.Close();

            Launch("cancel", "cancel");
            MainPage main = Page<MainPage>();
            Assert.Same(main.AllPivotItem, main.MainPivot.SelectedItem);
            Device.Click(main.ApplicationBar.Buttons[2]);
            settings = Page<Settings>();
            Assert.Equal("all", settings.DefaultPivotListPicker.SelectedItem);
            Assert.True(settings.PopUpReminderToggleSwitch.IsChecked);
            Assert.True(settings.LiveTileToggleSwitch.IsChecked);
            Assert.Equal(DateTime.Today.AddHours(21), settings.PopUpReminderTimePicker.Value);
            // the agent is looked up by name in the system scheduler after the restart
            Assert.NotNull(ScheduledActionService.Find("BillReminderPeriodicAgent"));
        }
    }
}
