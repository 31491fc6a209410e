/*
 * Main pivot page of the bill reminder app: it loads the saved reminders, sorts them into today,
 * tomorrow, this-week, all and past-due lists, and routes each list action to the reminder store
 * or to other pages. On a cold launch the constructor shows a splash popup while a background
 * worker waits, then closes it and may offer the trial upgrade. OnNavigatedTo reloads the lists
 * when the static refreshData flag is set and chooses the pivot item from tombstoned state, the
 * query string or the saved default. Every context-menu action ends by calling DisplayData, so the
 * lists, pop-up reminders and live tile are rebuilt after each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;
using System.ComponentModel;
using System.Threading;
using BillReminder.Classes;
using BillReminderSharedCode;

namespace BillReminder
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Shared application object; its IsLaunching, IsActivated and IsTrial flags gate the
        /// splash screen, the launch-time prompts and the trial limit.
        /// </summary>
        App _app = (App)Application.Current;
        AppSettings _appSettings = new AppSettings();
        PopUpReminderUpdater _popUpReminderUpdater = new PopUpReminderUpdater();
        LiveTileUpdater _liveTileUpdater = new LiveTileUpdater();
        PeriodicAgentHelper _periodicAgentHelper = new PeriodicAgentHelper();
        /// <summary>
        /// Full reminder list from the last DisplayData call, not cut down by the trial limit; the
        /// email report reads it.
        /// </summary>
        List<Reminder> _reminders = new List<Reminder>();
        /// <summary>
        /// Static so it lives beyond this page instance and can be set from anywhere; when true,
        /// the next OnNavigatedTo reloads all lists, and DisplayData sets it back to false.
        /// </summary>
        public static bool refreshData = false;
        public static string selectedPivotItemName = "TodayPivotItem";
        /// <summary>
        /// True from construction until the first OnNavigatedTo or OnNavigatedFrom. It tells a
        /// freshly built page, which must pick its pivot item, from one kept in memory, whose pivot
        /// is left alone.
        /// </summary>
        bool _newPageInstance;
        /// <summary>
        /// Splash popup; stays null unless the page was built during a launch.
        /// </summary>
        Popup _popup;
        BackgroundWorker _backgroundWorker;

        public MainPage()
        {
            InitializeComponent();
            _newPageInstance = true;

            // The splash screen and the periodic agent start are only done on a cold launch, not
            // when the page is rebuilt after tombstoning.
            if (_app.IsLaunching)
            {
                ShowPopup();

                if (_appSettings.LiveTileCheckBoxSetting == true)
                {
                    _periodicAgentHelper.StartPeriodicAgent();
                }
            }

            // Forces the first OnNavigatedTo on this instance to fill the lists.
            refreshData = true;
        }

        private void ShowPopup()
        {
            // The application bar is hidden while the splash popup covers the page, so it cannot
            // be tapped underneath; RunWorkerCompleted shows it again.
            ApplicationBar.IsVisible = false;

            _popup = new Popup();
            _popup.Child = new CustomSplashScreen();
            _popup.IsOpen = true;

            // The progress bar turned on here stays visible until DisplayData collapses it.
            StartLoadingData();
        }

        private void StartLoadingData()
        {
            CustomIndeterminateProgressBar.IsIndeterminate = true;
            CustomIndeterminateProgressBar.Visibility = Visibility.Visible;

            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs off the UI thread, so it touches no controls; it only fills time so the splash
        /// screen stays up.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_app.IsLaunching) // only show splash screen when launching
            {
                Thread.Sleep(4000); // show splash screen for 4 seconds
            }
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // All UI changes are queued on the page's dispatcher, which keeps them on the UI
            // thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                // _popup is null when the page was not built during a launch, and then there is no
                // splash to close.
                if(_popup != null)
                {
                    _popup.IsOpen = false;
                    ApplicationBar.IsVisible = true;
                }

                // The trial notice appears once per launch, after the splash has closed.
                if(_app.IsLaunching && _app.IsTrial)
                {
                    if(MessageBox.Show("All bill reminders are saved, but the trial version only allows you to view 3 reminders at a time. " +
                        "Go to the marketplace to purchase the full version now?", "Trial mode", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        var marketplaceTask = new MarketplaceDetailTask();
                        marketplaceTask.Show();
                    }
                }

                // Clearing these flags ends the launch phase: the past-due and no-reminders
                // prompts in OnNavigatedTo and DisplayData check IsLaunching, so they cannot
                // appear after this point.
                _app.IsLaunching = false;
                _app.IsActivated = false;
            });
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Without the flag a back navigation keeps the existing lists, so changes made
            // elsewhere only show if refreshData was set.
            if (refreshData)
            {
                DisplayData();
            }

            // Clearing the selection lets the user tap the same reminder again and still raise
            // SelectionChanged.
            ClearListBoxSelectedIndex();

            // tombstoning
            if (_newPageInstance && State.ContainsKey("PreservingPageState"))
            {
                // A rebuilt page whose state was saved by OnNavigatedFrom gets back its pivot
                // selection, with TodayPivotItem passed to StateUtils as well.
                StateUtils.RestoreState(State, MainPivot, "TodayPivotItem");
            }
            else if (_newPageInstance && !State.ContainsKey("PreservingPageState"))
            {
                PivotItem pivotItem;
                string pivotItemParam = "";

                // A PivotItem query parameter, for example PivotItem=WeekPivotItem, picks the
                // pivot by control name. Single throws if no pivot item has that name, and an
                // empty value changes nothing.
                if (NavigationContext.QueryString.TryGetValue("PivotItem", out pivotItemParam))
                {
                    if (pivotItemParam != string.Empty)
                    {
                        pivotItem = MainPivot.Items.Cast<PivotItem>().Single(i => i.Name == pivotItemParam);
                        SelectPivotItemFromQueryString(pivotItem);
                    }
                }
                else
                {
                    // With no query parameter, the pivot index stored in settings is used.
                    MainPivot.SelectedIndex = _appSettings.DefaultPivotListPickerSetting;
                }
            }

            // The past-due list is filled by the DisplayData call above, so this check sees the
            // current count.
            if (PastDueListBox.Items.Count > 0 && _app.IsLaunching)
            {
                if (MessageBox.Show("You have past due bill reminders. View them now?", "Past due bill reminders", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    PivotItem pivotItem = MainPivot.Items.Cast<PivotItem>().Single(i => i.Name == "PastDuePivotItem");
                    SelectPivotItemFromPastDueMessageBox(pivotItem);
                }
            }

            // Later navigations back to this same instance skip the pivot selection above.
            _newPageInstance = false;
        }

        private void SelectPivotItemFromPastDueMessageBox(PivotItem pivotItem)
        {
            MainPivot.SelectedItem = pivotItem;
        }

        private void SelectPivotItemFromQueryString(PivotItem pivotItem)
        {
            MainPivot.SelectedItem = pivotItem;
        }

        /// <summary>
        /// Saves the pivot selection and focus into the page State dictionary before leaving, so a
        /// page rebuilt after tombstoning can restore them.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // tombstoning
            StateUtils.PreserveState(State, MainPivot);
            StateUtils.PreserveFocusState(State, MainPivot);
            // The marker key tells OnNavigatedTo on a rebuilt page that saved state exists.
            State["PreservingPageState"] = true;

            _newPageInstance = false;

            base.OnNavigatedFrom(e);
        }

        public void DisplayData()
        {
            List<Reminder> _todayReminders = new List<Reminder>();
            List<Reminder> _tomorrowReminders = new List<Reminder>();
            List<Reminder> _thisWeekReminders = new List<Reminder>();
            List<Reminder> _allReminders = new List<Reminder>();
            List<Reminder> _pastDueReminders = new List<Reminder>();

            // All five lists are rebuilt from a fresh load, so nothing is left over from earlier
            // calls.
            _reminders = Reminder.GetReminders();

            // In trial mode with more than three reminders, only the three with the earliest
            // NextOccurrence are shown. Otherwise every reminder is shown, also in date order, so
            // each list is sorted by due date.
            foreach (Reminder reminder in _app.IsTrial && _reminders.Count > 3
                                          ? _reminders.OrderBy(reminder => reminder.NextOccurrence).Take(3)
                                          : _reminders.OrderBy(reminder => reminder.NextOccurrence))

            {
                // NextOccurrence is read through .Value here and below, so each reminder needs a
                // next occurrence set or this throws.
                reminder.NextOccurrenceString = reminder.NextOccurrence.Value.ToShortDateString();

                // The colour compares dates only, ignoring the time of day: past days are Red,
                // today is Yellow and later days are Green.
                if (reminder.NextOccurrence.Value.Date < DateTime.Now.Date)
                {
                    reminder.DueColor = "Red";
                }
                else if (reminder.NextOccurrence.Value.Date == DateTime.Now.Date)
                {
                    reminder.DueColor = "Yellow";
                }
                else
                {
                    reminder.DueColor = "Green";
                }

                _allReminders.Add(reminder);

                // Today, tomorrow and past due do not overlap. A reminder two or more days ahead
                // goes into none of them and shows only in All and, when close enough, This week.
                if (reminder.NextOccurrence.Value.Date == DateTime.Now.Date)
                {
                    _todayReminders.Add(reminder);
                }
                else if (reminder.NextOccurrence.Value.Date == DateTime.Now.AddDays(1).Date)
                {
                    _tomorrowReminders.Add(reminder);
                }
                else if (reminder.NextOccurrence.Value.Date < DateTime.Now.Date)
                {
                    _pastDueReminders.Add(reminder);
                }

                // This week covers today through six days ahead. With today as day 0, a reminder
                // due on day 6 is included and one due on day 7 is not; today and tomorrow items
                // also appear here, past-due ones never.
                if (reminder.NextOccurrence.Value.Date >= DateTime.Now.Date
                    && reminder.NextOccurrence.Value.Date < DateTime.Now.AddDays(7).Date)
                {
                    _thisWeekReminders.Add(reminder);
                }
            }

            TodayListBox.ItemsSource = _todayReminders;
            TomorrowListBox.ItemsSource = _tomorrowReminders;
            WeekListBox.ItemsSource = _thisWeekReminders;
            AllListBox.ItemsSource = _allReminders;
            PastDueListBox.ItemsSource = _pastDueReminders;

            // AllListBox.Items reflects the ItemsSource set just above, so a count of zero means
            // no reminder is visible, and the prompt only appears during a launch.
            if (AllListBox.Items.Count == 0 && _app.IsLaunching)
            {
                if (MessageBox.Show("Add a bill reminder now? You can also add bill reminders later by pressing the + button on the Application Bar.",
                                    "No bill reminders found", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    NavigationService.Navigate(new Uri("/AddEditReminder.xaml", UriKind.Relative));
                }
            }

            // The pop-up reminders and the live tile are brought up to date after every reload.
            _popUpReminderUpdater.UpdatePopUpReminder();
            _liveTileUpdater.UpdateLiveTile();

            CustomIndeterminateProgressBar.IsIndeterminate = false;
            CustomIndeterminateProgressBar.Visibility = Visibility.Collapsed;

            // Cleared last, so a later OnNavigatedTo skips the reload until something sets the
            // flag again.
            refreshData = false;
        }

        private void ClearListBoxSelectedIndex()
        {
            // Setting the index to -1 raises SelectionChanged with no selected item, which
            // ListBox_SelectionChanged skips through its null check.
            TodayListBox.SelectedIndex = -1;
            TomorrowListBox.SelectedIndex = -1;
            WeekListBox.SelectedIndex = -1;
            AllListBox.SelectedIndex = -1;
            PastDueListBox.SelectedIndex = -1;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // One handler serves all five list boxes; the sender gives the list that was tapped.
            Reminder reminder = (Reminder)(sender as ListBox).SelectedItem;

            if (reminder != null)
            {
                // Opens the edit page with every field in the query string. Name and PaymentUrl
                // are escaped because they can hold characters such as & or spaces. Amount uses
                // the invariant culture, so 12.5 is always sent as "12.5" whatever the phone's
                // culture. NextOccurrence is formatted with the current culture.
                NavigationService.Navigate(new Uri(string.Format("/AddEditReminder.xaml?Id={0}&Name={1}&Amount={2}&PaymentUrl={3}&Frequency={4}&NextOccurrence={5}",
                                          reminder.Id,
                                          Uri.EscapeDataString(reminder.Name),
                                          reminder.Amount.ToString(CultureInfo.InvariantCulture),
                                          Uri.EscapeDataString(reminder.PaymentUrl),
                                          reminder.Frequency,
                                          reminder.NextOccurrence),
                                          UriKind.Relative));
            }
        }

        private void AppBarIconNew_Click(object sender, EventArgs e)
        {
            try
            {
                NavigationService.Navigate(new Uri("/AddEditReminder.xaml", UriKind.Relative));
            }
            catch(Exception exception)
            {
                // The exception is handed to ErrorPage through a static field before navigating
                // there; every handler below follows the same pattern.
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }
        
        private void AppBarIconEmailList_Click(object sender, EventArgs e)
        {
            try
            {
                EmailComposeTask emailComposeTask = new EmailComposeTask();

                string emailBody = "Name | Frequency | Next occurrence | Amount | Payment URL\n";

                // Builds the report from _reminders, which the trial limit does not cut, and
                // orders it by next occurrence like the lists.
                var orderedEmailReminders = _reminders.OrderBy(reminder => reminder.NextOccurrence);

                foreach (Reminder reminder in orderedEmailReminders)
                {
                    // One pipe-separated row per reminder; {3:C} formats the amount as currency in
                    // the phone's culture.
                    emailBody += String.Format("{0} | {1} | {2} | {3:C} | {4}\n", reminder.Name, reminder.Frequency, 
                                reminder.NextOccurrenceString, reminder.Amount, reminder.PaymentUrl);
                }

                emailComposeTask.Body = emailBody;

                emailComposeTask.Subject = "Bill Reminder - Reminder Report";
                emailComposeTask.Show();
            }
            catch(Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }

        private void AppBarIconSettings_Click(object sender, EventArgs e)
        {
            try
            {
                NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
            }
            catch(Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }

        private void AppBarIconHelp_Click(object sender, EventArgs e)
        {
            try
            {
                NavigationService.Navigate(new Uri("/Help.xaml", UriKind.Relative));
            }
            catch(Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }

        private void AppBarMenuViewPopUpReminders_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/PopUpReminders.xaml", UriKind.Relative));
        }

        private void AppBarMenuRateAndReview_Click(object sender, EventArgs e)
        {
            try
            {
                MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                marketplaceReviewTask.Show();
            }
            catch(Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }

        private void AppBarMenuSupportAndFeedback_Click(object sender, EventArgs e)
        {
            try
            {
                EmailComposeTask emailComposeTask = new EmailComposeTask();
                emailComposeTask.To = "support@appmaker.example";
                emailComposeTask.Body = string.Empty;
                emailComposeTask.Subject = "Bill Reminder (ver 1.5) - Support and Feeback";
                emailComposeTask.Show();
            }
            catch(Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }

        private void AppBarMenuFindMoreApps_Click(object sender, EventArgs e)
        {
            try
            {
                MarketplaceSearchTask marketplaceSearchTask = new MarketplaceSearchTask();
                marketplaceSearchTask.SearchTerms = "Sample Developer";
                marketplaceSearchTask.Show();
            }
            catch (Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }
        }

        private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The context menu's DataContext is the Reminder of the list item it was opened
                // on.
                MenuItem menuItem = (MenuItem)sender;
                Reminder reminder = (Reminder)menuItem.DataContext;

                if (MessageBoxResult.OK == MessageBox.Show(string.Format("Permanently delete the bill reminder for {0}?", reminder.Name), "Delete", MessageBoxButton.OKCancel))
                {
                    Reminder.RemoveReminderFromList(reminder);                    
                }
            }
            catch(Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }

            // Runs whether the user confirmed, cancelled or hit an exception, so the lists always
            // match the store afterwards.
            DisplayData();
            ClearListBoxSelectedIndex();
        }

        private void MarkAsPaidMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                Reminder reminder = (Reminder)menuItem.DataContext;

                if (MessageBox.Show(string.Format("Mark the bill reminder for {0} as paid?", reminder.Name), "Mark as paid", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // A one-time bill is finished once paid, so it is removed. A varying bill has
                    // no rule for its next date, so the edit page opens for the user to enter it.
                    // Any other frequency is moved to its next date by SetNextOccurrence.
                    if (reminder.Frequency == "only once")
                    {
                        Reminder.RemoveReminderFromList(reminder);
                    }
                    else if (reminder.Frequency == "varies")
                    {
                        NavigationService.Navigate(new Uri(string.Format("/AddEditReminder.xaml?Id={0}&Name={1}&Amount={2}&PaymentUrl={3}&Frequency={4}&NextOccurrence={5}",
                                                reminder.Id,
                                                Uri.EscapeDataString(reminder.Name),
                                                reminder.Amount.ToString(CultureInfo.InvariantCulture),
                                                Uri.EscapeDataString(reminder.PaymentUrl),
                                                reminder.Frequency,
                                                reminder.NextOccurrence),
                                                UriKind.Relative));
                    }
                    else
                    {
                        Reminder.SetNextOccurrence(reminder);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }

            // Also runs on cancel, after an exception, and just before the edit-page navigation
            // for a varying bill.
            DisplayData();
            ClearListBoxSelectedIndex();
        }

        private void OpenPaymentUrlMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                Reminder reminder = (Reminder)menuItem.DataContext;

                if (MessageBox.Show(string.Format("Open {0} in your phone's web browser?", reminder.PaymentUrl), "Open payment url", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // An empty URL only shows a message; the Loaded handler below already disables
                    // this menu item for such reminders.
                    if (reminder.PaymentUrl != string.Empty)
                    {
                        string parsedPaymentUrl = reminder.PaymentUrl;

                        if (!parsedPaymentUrl.StartsWith("http://") && !parsedPaymentUrl.StartsWith("https://"))
                        {
                            parsedPaymentUrl = string.Format("http://{0}", parsedPaymentUrl);
                        }

                        var webBrowserTask = new WebBrowserTask();
                        webBrowserTask.Uri = new Uri(parsedPaymentUrl, UriKind.Absolute);

                        webBrowserTask.Show();
                    }
                    else
                    {
                        MessageBox.Show("Invalid payment URL");
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }

            // The lists are reloaded even though this action changes no reminder data.
            DisplayData();
            ClearListBoxSelectedIndex();
        }

        private void SkipThisOccurrenceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = (MenuItem)sender;
                Reminder reminder = (Reminder)menuItem.DataContext;

                if (MessageBox.Show(string.Format("Skip this occurrence of the bill reminder for {0}?", reminder.Name), "Skip this occurrence", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Skipping follows the same rules as marking as paid: a one-time bill is
                    // removed, a varying bill opens the edit page, and any other frequency moves
                    // to its next date.
                    if (reminder.Frequency == "only once")
                    {
                        Reminder.RemoveReminderFromList(reminder);
                    }
                    else if (reminder.Frequency == "varies")
                    {
                        NavigationService.Navigate(new Uri(string.Format("/AddEditReminder.xaml?Id={0}&Name={1}&Amount={2}&PaymentUrl={3}&Frequency={4}&NextOccurrence={5}",
                                                reminder.Id,
                                                Uri.EscapeDataString(reminder.Name),
                                                reminder.Amount.ToString(CultureInfo.InvariantCulture),
                                                Uri.EscapeDataString(reminder.PaymentUrl),
                                                reminder.Frequency,
                                                reminder.NextOccurrence),
                                                UriKind.Relative));
                    }
                    else
                    {
                        Reminder.SetNextOccurrence(reminder);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorPage.exception = exception;
                NavigationService.Navigate(new Uri("/ErrorPage.xaml", UriKind.Relative));
            }

            // Also runs on cancel and after an exception, matching the other menu handlers.
            DisplayData();
            ClearListBoxSelectedIndex();
        }

        /// <summary>
        /// Runs when the context menu item loads and greys it out for a reminder that has no
        /// payment URL.
        /// </summary>
        private void OpenPaymentUrlMenuItem_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            Reminder reminder = (Reminder)menuItem.DataContext;

            if (reminder.PaymentUrl == string.Empty)
            {
                menuItem.IsEnabled = false;
            }
        }
    }
}
