using System;
using System.Globalization;
using Microsoft.Phone.Scheduler;
using PhoneReminder = Microsoft.Phone.Scheduler.Reminder;
using BillReminderSharedCode;

namespace BillReminder.Classes
{
    /// <summary>
    /// Brings the phone's scheduled pop-up reminders in line with the stored bills.
    /// </summary>
    public class PopUpReminderUpdater
    {
        AppSettings _appSettings = new AppSettings();

        public void UpdatePopUpReminder()
        {
            // remove the pop-up reminders scheduled before
            foreach (PhoneReminder scheduledReminder in ScheduledActionService.GetActions<PhoneReminder>())
            {
                ScheduledActionService.Remove(scheduledReminder.Name);
            }

            if (_appSettings.PopUpReminderCheckBoxSetting)
            {
                // the time of day is stored as text in the en-US culture
                TimeSpan popUpTime = DateTime.Parse(_appSettings.PopUpReminderTimePickerSetting, new CultureInfo("en-US")).TimeOfDay;

                // one pop-up reminder per bill, on its next occurrence at the chosen time
                foreach (BillReminderSharedCode.Reminder reminder in BillReminderSharedCode.Reminder.GetReminders())
                {
                    DateTime beginTime = reminder.NextOccurrence.Value.Date + popUpTime;

                    // the phone refuses a reminder whose time is already past
                    if (beginTime > DateTime.Now)
                    {
                        PhoneReminder popUpReminder = new PhoneReminder(reminder.Id.ToString());
                        popUpReminder.Title = reminder.Name;
                        popUpReminder.Content = string.Format("{0:C} due {1}", reminder.Amount, reminder.NextOccurrence.Value.ToShortDateString());
                        popUpReminder.BeginTime = beginTime;
                        popUpReminder.NavigationUri = new Uri("/MainPage.xaml?PivotItem=TodayPivotItem", UriKind.Relative);
                        ScheduledActionService.Add(popUpReminder);
                    }
                }
            }
        }
    }
}
