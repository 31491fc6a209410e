/*
 * Reminder records are kept as one XML-serialized list in a single isolated-storage file, and
 * every change reads the whole list, alters one entry and writes the whole list back. GetReminders
 * and SaveReminders do the file work under a named mutex. AddReminderToList and
 * RemoveReminderFromList match entries by Id, and SetNextOccurrence moves a reminder's date
 * forward by its frequency and then saves it through AddReminderToList. Storage errors are
 * swallowed: a failed read gives an empty list and a failed save returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Xml.Serialization;

namespace BillReminderSharedCode
{
    [XmlRootAttribute("Reminder", IsNullable = false)]
    public class Reminder
    {
        private const string FILE_NAME = "Reminders.xml";

        /// <summary>
        /// Every read and save of that file holds this named mutex, shared with the background agent.
        /// </summary>
        private const string MUTEX_NAME = "BillReminderMutex";

        #region Properties

        /// <summary>
        /// Zero marks an unsaved record; AddReminderToList replaces it with the 17 digits of the
        /// current local time, formatted as yyyyMMddHHmmssfff, which fit in a ulong.
        /// </summary>
        public ulong Id { get; set; }

        public String Name { get; set; }

        public String Frequency { get; set; }

        /// <summary>
        /// SetNextOccurrence reads Value for every repeating frequency, so a null here throws
        /// InvalidOperationException on that path.
        /// </summary>
        public DateTime? NextOccurrence { get; set; }

        public String NextOccurrenceString { get; set; }

        public String DueColor { get; set; }

        public double Amount { get; set; }

        public String PaymentUrl { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild entries while reading the
        /// file.
        /// </summary>
        public Reminder() { }

        /// <summary>
        /// DueColor is not set here and stays null.
        /// </summary>
        public Reminder(ulong id, String name, String frequency, DateTime? nextOccurrence, String nextOccurrenceString, double amount, String paymentUrl)
        {
            this.Id = id;
            this.Name = name;
            this.Frequency = frequency;
            this.NextOccurrence = nextOccurrence;
            this.NextOccurrenceString = nextOccurrenceString;
            this.Amount = amount;
            this.PaymentUrl = paymentUrl;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Returns an empty list, never null, when the file is empty or any step throws.
        /// </summary>
        public static List<Reminder> GetReminders()
        {
            var fileAccess = new Mutex(false, MUTEX_NAME);
            List<Reminder> list = new List<Reminder>();
            try
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The store is opened before the lock is taken, and the file itself is opened
                    // only while the lock is held.
                    fileAccess.WaitOne();
                    try
                    {
                        // OpenOrCreate makes an empty file on first use, so EndOfStream is true
                        // and nothing is deserialized.
                        using (var reader = new StreamReader(isoStore.OpenFile(FILE_NAME, FileMode.OpenOrCreate)))
                        {
                            if (!reader.EndOfStream)
                            {
                                var deserializer = new XmlSerializer(typeof(List<Reminder>));
                                // If Deserialize throws, nothing has been added yet, so the caller
                                // gets an empty list.
                                list.AddRange((List<Reminder>)deserializer.Deserialize(reader));
                            }
                        }
                    }
                    finally
                    {
                        // Runs before the outer catch swallows the error, so a failed read never
                        // leaves the mutex held.
                        fileAccess.ReleaseMutex();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached on both the success and the error path.
            fileAccess.Dispose();

            return list;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file, so the list passed in replaces everything
        /// stored.
        /// </summary>
        public static bool SaveReminders(List<Reminder> reminders)
        {
            // held while writing, so a reader never sees a half written file
            var fileAccess = new Mutex(false, MUTEX_NAME);
            bool success = false;
            try
            {
                using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    fileAccess.WaitOne();
                    try
                    {
                        using (var writer = new StreamWriter(isoStore.OpenFile(FILE_NAME, FileMode.Create)))
                        {
                            var serializer = new XmlSerializer(typeof(List<Reminder>));
                            serializer.Serialize(writer, reminders);
                            success = true;
                        }
                    }
                    finally
                    {
                        fileAccess.ReleaseMutex();
                    }
                }
            }
            catch (Exception)
            {
            }
            fileAccess.Dispose();

            return success;
        }

        #endregion

        /// <summary>
        /// Returns the modified list even when SaveReminders reports failure, because its result is
        /// ignored.
        /// </summary>
        public static List<Reminder> AddReminderToList(Reminder reminder)
        {
            List<Reminder> reminders = GetReminders();

            //new record
            if (reminder.Id == 0)
            {
                reminder.Id = Convert.ToUInt64(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
                reminders.Add(reminder);
            }
            else //edited record
            {
                // When no stored entry has this Id, the list is saved unchanged.
                int i = 0;
                foreach (Reminder r in reminders)
                {
                    if (reminder.Id == r.Id)
                    {
                        // Replacing at the same index keeps the reminder's position in the list,
                        // and the break ends the loop before the changed list's enumerator is
                        // advanced again, which would throw.
                        reminders.RemoveAt(i);
                        reminders.Insert(i, reminder);
                        break;
                    }
                    i++;
                }
            }

            Reminder.SaveReminders(reminders);
            return reminders;
        }

        public static List<Reminder> RemoveReminderFromList(Reminder reminder)
        {
            List<Reminder> reminders = GetReminders();
            int i = 0;
            foreach (Reminder r in reminders)
            {
                if (reminder.Id == r.Id)
                {
                    // The break matters for the same reason: the enumerator throws if advanced
                    // after RemoveAt.
                    reminders.RemoveAt(i);
                    break;
                }
                i++;
            }

            Reminder.SaveReminders(reminders);
            return reminders;
        }

        public static List<Reminder> SetNextOccurrence(Reminder reminder)
        {
            // A null frequency, "only once", "varies" or any unlisted value leaves the date as it
            // is, but the reminder is still saved.
            if (reminder.Frequency != null)
            {
                switch (reminder.Frequency)
                {
                    case "only once":
                        break;
                    case "varies":
                        break;
                    case "daily":
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddDays(1);
                        break;
                    case "weekly":
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddDays(7);
                        break;
                    case "bi-weekly":
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddDays(14);
                        break;
                    case "monthly":
                        // AddMonths clamps to the month's length, so January 31 becomes February
                        // 28 (29 in a leap year), and later steps start from that earlier day,
                        // giving March 28.
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddMonths(1);
                        break;
                    case "monthly (last day)":
                        // This jumps to the last day of the month after the current one, whatever
                        // the current day is: the first of the current month, plus two months, less
                        // one day. Any date in March gives April 30.
                        DateTime lastday = new DateTime(reminder.NextOccurrence.Value.Year, reminder.NextOccurrence.Value.Month, 1).AddMonths(2).AddDays(-1);
                        reminder.NextOccurrence = lastday;
                        break;
                    case "bi-monthly":
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddMonths(2);
                        break;
                    case "quarterly":
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddMonths(3);
                        break;
                    case "6 months":
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddMonths(6);
                        break;
                    case "yearly":
                        // February 29 plus one year clamps to February 28.
                        reminder.NextOccurrence = reminder.NextOccurrence.Value.AddYears(1);
                        break;
                }
            }

            // An Id of zero here would be given a new Id and appended instead of replacing a
            // stored entry.
            return Reminder.AddReminderToList(reminder);
        }
    }
}
