/*
 * Drives the bill reminder app end to end through PhoneTest's helpers. Reminders are put in
 * storage and the app is launched. The tests then click, hold, type and navigate on its pages, and
 * check page state, rendered text, console output and the stored list. Together they cover how
 * reminders are sorted into the pivot lists, the trial limit, the email report, adding and editing
 * through the form, the context menu actions, the application bar, and the error page shown when a
 * handler or navigation throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using BillReminderSharedCode;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone;
using Xunit;

namespace BillReminder.Tests
{
    public class MainPageTests : PhoneTest
    {
        [Fact]
        public void LaunchWithNoRemindersOpensOnTheDefaultViewWhenTheAddPromptIsDeclined()
        {
            Launch("cancel", "cancel");

            MainPage page = Page<MainPage>();
            Assert.Contains("[No bill reminders found]", Output.ToString());
            Assert.Same(page.TodayPivotItem, page.MainPivot.SelectedItem);
            // The rendered pivot headers mark the selected one in brackets, here today.
            Assert.Contains("past due | [today] | tomorrow | 7 days | all", Device.Render());
        }

        [Fact]
        public void LaunchBucketsTheRemindersAndThePastDuePromptOpensPastDue()
        {
            // Days -1, 0 and 1 put one bill in each of past due, today and tomorrow. The lists
            // below show that the week list takes today and tomorrow but not past due, and that
            // "all" takes every bill.
            Store(Bill("Rent", -1), Bill("Phone", 0), Bill("Water", 1));
            Launch("ok", "cancel");

            MainPage page = Page<MainPage>();
            Assert.Equal(new[] { "Rent" }, Names(page.PastDueListBox));
            Assert.Equal(new[] { "Phone" }, Names(page.TodayListBox));
            Assert.Equal(new[] { "Water" }, Names(page.TomorrowListBox));
            Assert.Equal(new[] { "Phone", "Water" }, Names(page.WeekListBox));
            Assert.Equal(new[] { "Rent", "Phone", "Water" }, Names(page.AllListBox));
            Assert.Same(page.PastDuePivotItem, page.MainPivot.SelectedItem);
            Assert.Contains("- Rent | " + DateTime.Today.AddDays(-1).ToShortDateString() + " (Red) | 10", Device.Render());
        }

        [Fact]
        public void TrialShowsTheThreeEarliestRemindersAndItsPromptOpensTheMarketplace()
        {
            // The bills are stored out of date order, so the list showing A, B, C proves that it
            // is sorted by date before the first three are kept.
            Store(Bill("D", 4), Bill("A", 1), Bill("C", 3), Bill("B", 2));
            Launch("ok");

            Assert.Equal(new[] { "A", "B", "C" }, Names(Page<MainPage>().AllListBox));
            Assert.Contains("-> MarketplaceDetailTask", Output.ToString());
        }

        [Fact]
        public void TheEmailReportListsEveryStoredReminderInDateOrder()
        {
            Store(Bill("D", 4), Bill("A", 1), Bill("C", 3), Bill("B", 2));
            Launch("cancel");

            Device.Click(Page<MainPage>().ApplicationBar.Buttons[1]);

            string body = Output.ToString();
            Assert.Contains("-> EmailComposeTask", body);
            // Each name must occur at the start of a line (no -1 position), and the positions must
            // already be ascending, so the body follows date order A, B, C, D.
            int[] positions = new[] { "\nA |", "\nB |", "\nC |", "\nD |" }.Select(name => body.IndexOf(name)).ToArray();
            Assert.DoesNotContain(-1, positions);
            Assert.Equal(positions.OrderBy(p => p), positions);
        }

        [Fact]
        public void AddSavesANewReminderThatTheMainPageShows()
        {
            // the amount field takes a point in any culture
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Launch("ok", "cancel");

            AddEditReminder add = Page<AddEditReminder>();
            var save = (ApplicationBarIconButton)add.ApplicationBar.Buttons[0];
            Assert.False(save.IsEnabled);
            // An empty name keeps Save disabled, and any non-empty name enables it.
            Device.Type(add.NameTextBox, "");
            Assert.False(save.IsEnabled);
            Device.Type(add.NameTextBox, "Rent");
            Assert.True(save.IsEnabled);
            // Typed under de-DE, "1a2.5.0" keeps the digits and only the first point, giving
            // "12.5".
            Device.Type(add.AmountTextBox, "1a2.5.0");
            Assert.Equal("12.5", add.AmountTextBox.Text);
            Device.Do(() => add.NextOccurrenceDatePicker.Value = DateTime.Today.AddDays(1));
            Device.Click(save);

            Assert.Equal(new[] { "Rent" }, Names(Page<MainPage>().TomorrowListBox));
            Assert.Equal(12.5, Stored.Single().Amount);
            // No frequency was chosen on the form, so the stored reminder is expected to hold
            // "monthly".
            Assert.Equal("monthly", Stored.Single().Frequency);
        }

        [Fact]
        public void TappingAReminderOpensItsFormAndSavingReplacesItInPlace()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The & in the name and the query string in the URL must reach the edit form intact,
            // as the assertions on its fields check.
            Reminder rent = Bill("Rent & gas", 1, "monthly", "pay.example/?account=7&month=12");
            rent.Amount = 12.5;
            Store(rent, Bill("Water", 2));
            Launch("cancel");

            MainPage main = Page<MainPage>();
            Device.Do(() => main.AllListBox.SelectedIndex = 0);
            AddEditReminder edit = Page<AddEditReminder>();
            Assert.Equal("EDIT REMINDER", edit.ApplicationTitle.Text);
            Assert.Equal("Rent & gas", edit.NameTextBox.Text);
            Assert.Equal("pay.example/?account=7&month=12", edit.PaymentUrlTextBox.Text);
            Assert.Equal("12.5", edit.AmountTextBox.Text);
            Assert.Equal(DateTime.Today.AddDays(1), edit.NextOccurrenceDatePicker.Value);
            Device.Type(edit.NameTextBox, "Rent and parking");
            // A lone point is accepted as the amount and stored as 0.
            Device.Type(edit.AmountTextBox, ".");
            Device.Click(edit.ApplicationBar.Buttons[0]);

            Assert.Equal(new[] { "Rent and parking", "Water" }, Stored.Select(r => r.Name));
            // The edited reminder keeps Id 1 and its first place, rather than being removed and
            // added again.
            Assert.Equal(1ul, Stored[0].Id);
            Assert.Equal(0, Stored[0].Amount);
            Assert.Equal(new[] { "Rent and parking", "Water" }, Names(main.AllListBox));
        }

        [Fact]
        public void MarkAsPaidAndSkipAdvanceOrRemoveABillOrOpenItsForm()
        {
            Store(Bill("Rent", 0), Bill("Concert", 1, "only once"), Bill("Taxes & fees", 2, "varies"));
            Launch("cancel");
            MainPage main = Page<MainPage>();
            // Queues the console answers for the message boxes that the three menu actions below
            // may show.
            Console.SetIn(new StringReader("ok\nok\nok"));

            // Item 0 on Rent, a monthly bill due today, moves its next occurrence one month on, so
            // it now sorts after Concert (+1 day) and Taxes & fees (+2 days).
            Device.Click(Device.Hold(main.AllListBox, 0).Items[0]);
            Assert.Equal(DateTime.Today.AddMonths(1), Stored.Single(r => r.Name == "Rent").NextOccurrence);
            Assert.Equal(new[] { "Concert", "Taxes & fees", "Rent" }, Names(main.AllListBox));

            // The same item on Concert, which is "only once", removes it from storage instead of
            // advancing it.
            Device.Click(Device.Hold(main.AllListBox, 0).Items[1]);
            Assert.Equal(new[] { "Rent", "Taxes & fees" }, Stored.Select(r => r.Name));

            // On a "varies" bill, item 0 opens the form so that the next date can be entered by
            // hand.
            Device.Click(Device.Hold(main.AllListBox, 0).Items[0]);
            Assert.Equal("Taxes & fees", Page<AddEditReminder>().NameTextBox.Text);
        }

        [Fact]
        public void OpenPaymentUrlOpensTheBrowserAndDeleteRemovesTheReminder()
        {
            Store(Bill("Rent", 1, "monthly", "example.com/pay"), Bill("Water", 2));
            Launch("cancel");
            MainPage main = Page<MainPage>();
            Console.SetIn(new StringReader("ok\nok"));

            Device.Click(Device.Hold(main.AllListBox, 0).Items[2]);
            Assert.Contains("Uri: http://example.com/pay", Output.ToString());

            ContextMenu menu = Device.Hold(main.AllListBox, 1);
            // Water has no payment URL, so its "open" item is disabled. Item 3 then deletes the
            // bill after the queued "ok".
            Assert.False(((MenuItem)menu.Items[2]).IsEnabled);
            Device.Click(menu.Items[3]);
            Assert.Equal(new[] { "Rent" }, Stored.Select(r => r.Name));
            Assert.Equal(new[] { "Rent" }, Names(main.AllListBox));
        }

        [Fact]
        public void TheAppBarOpensHelpThePopUpRemindersPageAndTheTasks()
        {
            Launch("cancel", "cancel");
            ApplicationBar bar = Page<MainPage>().ApplicationBar;

            // Buttons[3] opens Help and MenuItems[0] opens the pop-up reminders page. Both are
            // left with GoBack so that the next click acts on the main page. MenuItems 1 to 3
            // start the review, email and search tasks checked below.
            Device.Click(bar.Buttons[3]);
            Assert.Contains("help", Device.Render());
            Page<Help>().NavigationService.GoBack();
            Device.Click(bar.MenuItems[0]);
            Page<PopUpReminders>().NavigationService.GoBack();
            Device.Click(bar.MenuItems[1]);
            Device.Click(bar.MenuItems[2]);
            Device.Click(bar.MenuItems[3]);

            string shown = Output.ToString();
            Assert.Contains("-> MarketplaceReviewTask", shown);
            Assert.Contains("To: support@appmaker.example", shown);
            Assert.Contains("SearchTerms: Sample Developer", shown);
        }

        [Fact]
        public void AnExceptionInAHandlerOrANavigationShowsTheErrorPage()
        {
            // The space in the host makes this URL invalid, so opening it throws an exception
            // whose message starts with "Invalid URI".
            Store(Bill("Rent", 1, "monthly", "http://bad host"));
            Launch("cancel");
            Console.SetIn(new StringReader("ok"));

            Device.Click(Device.Hold(Page<MainPage>().AllListBox, 0).Items[2]);
            Assert.StartsWith("Invalid URI", Page<ErrorPage>().ErrorTextBlock.Text);

            // No pivot item has this name, so a First lookup with a predicate throws the "Sequence
            // contains no matching element" exception, and the error page shows it.
            Device.Do(() => Device.Frame.Navigate(new Uri("/MainPage.xaml?PivotItem=NoSuchPivotItem", UriKind.Relative)));
            Assert.Equal("Sequence contains no matching element", Page<ErrorPage>().ErrorTextBlock.Text);
        }
    }
}
