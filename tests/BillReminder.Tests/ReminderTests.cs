/*
 * works on the shared bill list directly: moving a bill's next date on by its frequency, adding or
 * replacing bills, and saving while the named mutex is held
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BillReminderSharedCode;
using Xunit;

namespace BillReminder.Tests
{
    public class ReminderTests : PhoneTest
    {
        /// <summary>
        /// a day missing from the target month falls back to its last day, so 31 January goes to 28
        /// February 2026 and 29 February 2028 a year on to 28 February 2029; once-only and varying
        /// bills keep their date
        /// </summary>
        [Theory]
        [InlineData("daily", "2026-01-31", "2026-02-01")]
        [InlineData("weekly", "2026-01-31", "2026-02-07")]
        [InlineData("bi-weekly", "2026-01-31", "2026-02-14")]
        [InlineData("monthly", "2026-01-31", "2026-02-28")]
        [InlineData("monthly (last day)", "2026-01-15", "2026-02-28")]
        [InlineData("bi-monthly", "2026-12-31", "2027-02-28")]
        [InlineData("quarterly", "2026-11-30", "2027-02-28")]
        [InlineData("6 months", "2026-08-31", "2027-02-28")]
        [InlineData("yearly", "2028-02-29", "2029-02-28")]
        [InlineData("only once", "2026-01-31", "2026-01-31")]
        [InlineData("varies", "2026-01-31", "2026-01-31")]
        public void SetNextOccurrenceAdvancesByTheFrequencyAndSaves(string frequency, string date, string next)
        {
            Reminder reminder = Bill("Rent", 0, frequency);
            reminder.NextOccurrence = DateTime.Parse(date);
            Store(reminder);

            Reminder.SetNextOccurrence(reminder);

            Assert.Equal(DateTime.Parse(next), Stored.Single().NextOccurrence);
        }

        [Fact]
        public void AddReminderToListAppendsANewReminderAndReplacesAnEditedOneInPlace()
        {
            Store(Bill("Rent", 1), Bill("Water", 2));

            Reminder added = Bill("Phone", 3);
            // id 0 marks a new bill, which must get a non-zero id once stored
            added.Id = 0;
            Reminder.AddReminderToList(added);
            Reminder edited = Bill("Rent and parking", 1);
            // id 1 matches the stored rent bill, so it is replaced at the first position
            edited.Id = 1;
            Reminder.AddReminderToList(edited);

            Assert.Equal(new[] { "Rent and parking", "Water", "Phone" }, Stored.Select(r => r.Name));
            Assert.NotEqual(0ul, Stored[2].Id);
        }

        [Fact]
        public void SavingWaitsWhileTheAgentReadsTheList()
        {
            Store(Bill("Rent", 1));
            var agentReading = new Mutex(false, "BillReminderMutex");
            // the test thread holds the mutex as the agent would, and releases it itself, since a
            // mutex belongs to the thread that took it
            agentReading.WaitOne();

            Task save = Task.Run(() => Store(Bill("Water", 2)));
            Assert.False(save.Wait(500));
            agentReading.ReleaseMutex();
            save.Wait();

            // the save writes the whole list, so the earlier rent bill is gone
            Assert.Equal("Water", Stored.Single().Name);
        }
    }
}
