using Microsoft.Phone.Scheduler;

namespace BillReminder.Classes
{
    /// <summary>
    /// Schedules and removes the periodic task that runs the background agent, which updates the live tile.
    /// </summary>
    public class PeriodicAgentHelper
    {
        // the name LiveTileUpdater looks the task up by
        private const string PERIODIC_TASK_NAME = "BillReminderPeriodicAgent";

        public void StartPeriodicAgent()
        {
            // the phone refuses a second task of the same name, so an earlier one is removed first
            RemoveAgent();

            PeriodicTask periodicTask = new PeriodicTask(PERIODIC_TASK_NAME);
            periodicTask.Description = "Updates the Bill Reminder live tile with the number of bills past due or due today.";
            ScheduledActionService.Add(periodicTask);
        }

        public void RemoveAgent()
        {
            if (ScheduledActionService.Find(PERIODIC_TASK_NAME) != null)
            {
                ScheduledActionService.Remove(PERIODIC_TASK_NAME);
            }
        }
    }
}
