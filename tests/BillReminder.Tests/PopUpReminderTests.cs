/*
 * turns on pop-up reminders in settings and checks that leaving the settings page schedules one
 * system reminder per future bill at the chosen time of day, that they are listed on their own
 * page, and that switching the setting off removes them all
 */
using System;
using System.Linq;
using Microsoft.Phone.Scheduler;
using WindowsPhone;
using Xunit;

namespace BillReminder.Tests
{
    public class PopUpReminderTests : PhoneTest
    {
        [Fact]
        public void WithTheSettingOnEachFutureBillGetsAPopUpReminderAtTheChosenTime()
        {
            // the phone bill is a day overdue and so must get no reminder
            Store(Bill("Rent", 1), Bill("Water", 2), Bill("Phone", -1));
            Launch("cancel", "cancel");
            MainPage main = Page<MainPage>();
            Device.Click(main.ApplicationBar.Buttons[2]);
            Settings settings = Page<Settings>();
            Device.Do(() => settings.PopUpReminderToggleSwitch.IsChecked = true);
            Device.Do(() => settings.PopUpReminderTimePicker.Value = DateTime.Today.AddHours(21));
            Device.Do(() => settings.NavigationService.GoBack());

            // Reminder here is the scheduler's reminder, since the shared bill type's namespace is
            // not imported in this file
            var scheduled = ScheduledActionService.GetActions<Reminder>().OrderBy(r => r.BeginTime).ToList();
            Assert.Equal(new[] { "Rent", "Water" }, scheduled.Select(r => r.Title));
            // each reminder falls at 21:00 on the due day: rent due tomorrow gives today plus 24 +
            // 21 hours
            Assert.Equal(new[] { DateTime.Today.AddHours(21 + 24), DateTime.Today.AddHours(21 + 48) }, scheduled.Select(r => r.BeginTime));
            Assert.Equal("/MainPage.xaml?PivotItem=TodayPivotItem", scheduled[0].NavigationUri.OriginalString);
            Device.Click(main.ApplicationBar.MenuItems[0]);
            Assert.Equal(2, Page<PopUpReminders>().PopUpReminderListBox.Items.Count);
            Assert.Contains("- Rent | " + DateTime.Today.AddHours(21 + 24), Device.Render());

            Device.Do(() => Device.Page.NavigationService.GoBack());
            Device.Click(main.ApplicationBar.Buttons[2]);
            Device.Do(() => Page<Settings>().PopUpReminderToggleSwitch.IsChecked = false);
            Device.Do(() => Device.Page.NavigationService.GoBack());
            // the reminders go once the switch is off and the settings page is left
            Assert.Empty(ScheduledActionService.GetActions<Reminder>());
        }
    }
}
