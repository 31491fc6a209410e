/*
 * Shows the reminders currently registered with ScheduledActionService in a list box, and shows a
 * "none" text block when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;

namespace BillReminder
{
    public partial class PopUpReminders : PhoneApplicationPage
    {
        IEnumerable<Reminder> _scheduledReminders;

        public PopUpReminders()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            ResetItemsList();
        }

        private void ResetItemsList()
        {
            // Queried again on every navigation, so reminders added or removed elsewhere appear
            // whenever the page is shown.
            _scheduledReminders = ScheduledActionService.GetActions<Reminder>();

            if (_scheduledReminders.Count() > 0)
            {
                NoPopUpRemindersTextBlock.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                NoPopUpRemindersTextBlock.Visibility = System.Windows.Visibility.Visible;
            }

            PopUpReminderListBox.ItemsSource = _scheduledReminders;
        }
    }
}
