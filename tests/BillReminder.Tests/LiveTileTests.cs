/*
 * Tests the live tile end to end. Turning the settings switch on adds the
 * BillReminderPeriodicAgent task, and running that task writes a tile whose count, background
 * image and text come from the stored bills. Switching it off and leaving the page removes the
 * task and blanks the tile. The tests also check that an unreadable reminder file still yields the
 * green tile, and they run LiveTileUpdater directly over several mixes of due dates.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using BillReminderSharedCode;
using Microsoft.Phone.Scheduler;
using WindowsPhone;
using Xunit;

namespace BillReminder.Tests
{
    public class LiveTileTests : PhoneTest
    {
        const string TaskName = "BillReminderPeriodicAgent";

        [Fact]
        public void TheLiveTileSwitchSchedulesTheAgentThatCountsThePastDueBills()
        {
            // Two bills are past due (-1, -2) and one is due today (0), so the expected tile count
            // is 2. The count covers only the past-due bills, not the one due today.
            Store(Bill("Rent", -1), Bill("Phone", -2), Bill("Water", 0));
            Launch("cancel", "cancel");
            Device.Click(Page<MainPage>().ApplicationBar.Buttons[2]);
            Settings settings = Page<Settings>();

            Device.Do(() => settings.LiveTileToggleSwitch.IsChecked = true);
            Assert.NotNull(ScheduledActionService.Find(TaskName));
            ScheduledActionService.LaunchForTest(TaskName, TimeSpan.Zero);
            Device.Run();
            Assert.Contains("tile: 2 | As of ", Device.Render());
            Assert.Contains("| /Images/RedTileBackground.png | 2 bills past due", Device.Tile());

            Device.Do(() => settings.LiveTileToggleSwitch.IsChecked = false);
            Device.Do(() => settings.NavigationService.GoBack());
            Assert.Null(ScheduledActionService.Find(TaskName));
            Assert.Equal("tile: 0 |  |  | ", Device.Tile());
        }

        [Fact]
        public void AnUnreadableListInTheAppDoesNotKeepTheAgentWaiting()
        {
            // Only an opening tag is written, so Reminders.xml is not well-formed XML. The agent
            // must still finish and show the green tile.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile("Reminders.xml", FileMode.Create)))
            {
                writer.Write("<ArrayOfReminder>");
            }
            Launch("cancel", "cancel");
            // With no settings page involved, the task and the setting are put in place by hand,
            // as the switch would do.
            ScheduledActionService.Add(new PeriodicTask(TaskName));
            IsolatedStorageSettings.ApplicationSettings["LiveTileCheckBoxSetting"] = true;

            ScheduledActionService.LaunchForTest(TaskName, TimeSpan.Zero);
            Device.Run();

            Assert.EndsWith("/Images/GreenTileBackground.png | No bills due today", Device.Tile());
        }

        /// <summary>
        /// Past-due bills decide the tile even when others are due today ({-1, 0} gives 1, red).
        /// Due-today bills count only when none are past due. Future-only bills give 0, green. With
        /// the setting off, the tile is expected to start "tile: blank".
        /// </summary>
        [Theory]
        [InlineData(new[] { -1, 0 }, true, "1 | /Images/RedTileBackground.png | 1 bill past due")]
        [InlineData(new[] { -1, -3, 0 }, true, "2 | /Images/RedTileBackground.png | 2 bills past due")]
        [InlineData(new[] { 0, 1 }, true, "1 | /Images/YellowTileBackground.png | 1 bill due today")]
        [InlineData(new[] { 0, 0 }, true, "2 | /Images/YellowTileBackground.png | 2 bills due today")]
        [InlineData(new[] { 1, 7 }, true, "0 | /Images/GreenTileBackground.png | No bills due today")]
        [InlineData(new[] { -1 }, false, "blank")]
        public void TheTileShowsPastDueBeforeDueTodayBeforeNoneWhileTheSettingIsOn(int[] daysFromToday, bool setting, string tile)
        {
            Store(daysFromToday.Select(days => Bill("Bill", days)).ToArray());
            ScheduledActionService.Add(new PeriodicTask(TaskName));
            IsolatedStorageSettings.ApplicationSettings["LiveTileCheckBoxSetting"] = setting;

            new LiveTileUpdater().UpdateLiveTile();

            // "1 | /Images/Red..." splits into the count "1" and the rest, which must end the
            // tile. "blank" has no space, so it is checked only as the prefix, against an empty
            // ending.
            string[] parts = tile.Split(' ', 2);
            Assert.StartsWith("tile: " + parts[0], Device.Tile());
            Assert.EndsWith(parts.Length > 1 ? parts[1] : "", Device.Tile());
        }
    }
}
