using Microsoft.Phone.Scheduler;
using BillReminderSharedCode;

namespace BillReminderAgent
{
    /// <summary>
    /// The periodic background agent: the phone runs it for the BillReminderPeriodicAgent task to refresh the
    /// live tile.
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        LiveTileUpdater _liveTileUpdater = new LiveTileUpdater();

        protected override void OnInvoke(ScheduledTask task)
        {
            _liveTileUpdater.UpdateLiveTile();

            NotifyComplete();
        }
    }
}
