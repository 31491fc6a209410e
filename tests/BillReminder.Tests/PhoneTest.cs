/*
 * base for the UI tests: each test gets a freshly reset device with console output captured, seeds
 * the stored bill list through the shared Reminder code, launches the app with scripted answers,
 * then inspects whichever page the device shows
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using BillReminderSharedCode;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BillReminder.Tests
{
    // a new phone for each test; the app is started as the start program starts it
    public abstract class PhoneTest
    {
        protected readonly StringWriter Output = new StringWriter();
        /// <summary>
        /// ids count from 1 in each test, so the first Bill made has id 1 and later ones follow in
        /// order
        /// </summary>
        ulong _nextId = 1;

        protected PhoneTest()
        {
            Device.Reset();
            Console.SetOut(Output);
        }

        protected Reminder Bill(string name, int daysFromToday, string frequency = "monthly", string paymentUrl = "")
        {
            return new Reminder(_nextId++, name, frequency, DateTime.Today.AddDays(daysFromToday), null, 10, paymentUrl);
        }

        protected static void Store(params Reminder[] reminders)
        {
            Reminder.SaveReminders(reminders.ToList());
        }

        /// <summary>
        /// read back from storage on each access, so it shows what was last saved
        /// </summary>
        protected static List<Reminder> Stored => Reminder.GetReminders();

        // the lines typed on standard input answer the message boxes in turn
        protected static void Launch(params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers)));
            Device.Start(typeof(App).Assembly);
        }

        protected static string[] Names(ListBox list)
        {
            return list.Items.Cast<Reminder>().Select(r => r.Name).ToArray();
        }

        protected static T Page<T>()
        {
            // fails unless the shown page is exactly T, then hands it back typed
            return Assert.IsType<T>(Device.Page);
        }
    }
}
