/*
 * Lets the user create or edit one bill reminder, filling the form from navigation query values
 * (Id, Name, Amount, PaymentUrl, Frequency, NextOccurrence) and, on save, building a Reminder that
 * is passed to Reminder.AddReminderToList before MainPage.refreshData is set and the page goes
 * back. Empty text boxes show gray placeholder words, and every emptiness check compares the box
 * text with those words. When leaving, the page writes its control values into this.State. A
 * freshly built instance that finds the "PreservingPageState" key restores them: text boxes and
 * date picker in OnNavigatedTo, the frequency picker later in PhoneApplicationPage_Loaded. The
 * static refreshData flag lets DisplayData apply query values once, and the Save button stays
 * enabled only while the name box holds real text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BillReminderSharedCode;
using BillReminder.Classes;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections;
using System.Text.RegularExpressions;

namespace BillReminder
{
    public partial class AddEditReminder : PhoneApplicationPage
    {
        /// <summary>
        /// Because the placeholder text doubles as the empty marker, a name typed as exactly this
        /// word counts as no name and keeps Save disabled.
        /// </summary>
        const string REQUIRED_WATERMARK = "required";
        const string OPTIONAL_WATERMARK = "optional";
        /// <summary>
        /// SelectedItem can only pick this value because it equals the fourth string yielded by
        /// Frequencies.
        /// </summary>
        const string DEFAULT_FREQUENCY = "monthly";

        /// <summary>
        /// True from the constructor until Loaded runs. It tells a page rebuilt with saved State
        /// apart from one still in memory, whose controls keep their own values and whose
        /// OnNavigatedFrom already set this false.
        /// </summary>
        bool _newPageInstance;
        /// <summary>
        /// The constructor sets this and DisplayData clears it, so query values are copied into the
        /// form only on the first arrival at an instance.
        /// </summary>
        public static bool refreshData;

        // list picker items
        IEnumerable<string> Frequencies()
        {
            // The chosen item's text is stored as Reminder.Frequency on save, and a Frequency
            // query value must match one of these strings exactly to be selected.
            yield return "daily";

            yield return "weekly";

            yield return "bi-weekly";

            yield return DEFAULT_FREQUENCY;

            yield return "monthly (last day)";

            yield return "bi-monthly";

            yield return "quarterly";

            yield return "6 months";

            yield return "yearly";

            yield return "only once";

            yield return "varies";
        }

        public AddEditReminder()
        {
            InitializeComponent();

            // Starting on the placeholders makes the first DisplayData call treat the form as
            // empty and fill it from the query string.
            NameTextBox.Text = REQUIRED_WATERMARK;
            AmountTextBox.Text = OPTIONAL_WATERMARK;
            PaymentUrlTextBox.Text = OPTIONAL_WATERMARK;
            _newPageInstance = true;
            refreshData = true;
        }

        #region page navigation event handlers

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // preserve state
            StateUtils.PreserveState(this.State, IdTextBlock);
            // The Id text block is kept too, so an edit resumed after restore still saves under
            // the same id.
            StateUtils.PreserveState(this.State, NameTextBox);
            StateUtils.PreserveState(this.State, FrequencyListPicker);
            StateUtils.PreserveState(this.State, NextOccurrenceDatePicker);
            StateUtils.PreserveState(this.State, AmountTextBox);
            StateUtils.PreserveState(this.State, PaymentUrlTextBox);
            // This marker key is what OnNavigatedTo and Loaded test before restoring anything.
            this.State["PreservingPageState"] = true;

            _newPageInstance = false;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The Id fallback "0" converts on save to id 0, the same value an empty id gives.
            if (_newPageInstance && this.State.ContainsKey("PreservingPageState"))
            {
                // preserved state exists, restore
                StateUtils.RestoreState(this.State, IdTextBlock, "0");
                StateUtils.RestoreState(this.State, NameTextBox, REQUIRED_WATERMARK);
                StateUtils.RestoreState(this.State, NextOccurrenceDatePicker, DateTime.Now);
                StateUtils.RestoreState(this.State, AmountTextBox, OPTIONAL_WATERMARK);
                StateUtils.RestoreState(this.State, PaymentUrlTextBox, OPTIONAL_WATERMARK);
            }

            // After a restore the name box no longer shows its placeholder, so DisplayData only
            // rebinds the frequency list and skips the query values; if the restored name is still
            // the placeholder, the query values are applied again.
            if (refreshData == true)
            {
                DisplayData();
            }

            // Sets the Save button from whatever name the restore or query left in the box.
            ToggleSaveAppBarIcon();

            SolidColorBrush nonPlaceholderTextBrush = new SolidColorBrush();
            nonPlaceholderTextBrush.Color = Colors.Black;

            // Boxes holding real text are drawn in black; boxes still showing their placeholder
            // keep their current foreground.
            if (NameTextBox.Text != REQUIRED_WATERMARK)
            {
                NameTextBox.Foreground = nonPlaceholderTextBrush;
            }

            if (AmountTextBox.Text != OPTIONAL_WATERMARK)
            {
                AmountTextBox.Foreground = nonPlaceholderTextBrush;
            }

            if (PaymentUrlTextBox.Text != OPTIONAL_WATERMARK)
            {
                PaymentUrlTextBox.Foreground = nonPlaceholderTextBrush;
            }

            // _newPageInstance is cleared by PhoneApplicationPage_Loaded, which runs after this and
            // still needs it to restore the frequency list picker
        }

        /// <summary>
        /// Rebinds the frequency list each time it runs, then copies query values into the form
        /// only while the name box shows its placeholder. Empty query values are skipped, so those
        /// fields keep their defaults.
        /// </summary>
        public void DisplayData()
        {
            // bind list picker
            FrequencyListPicker.ItemsSource = Frequencies();
            
            SolidColorBrush nonPlaceholderTextBrush = new SolidColorBrush();
            nonPlaceholderTextBrush.Color = Colors.Black;

            if (NameTextBox.Text == REQUIRED_WATERMARK)
            {
                // The default comes first so that a Frequency query value, when present, overrides
                // it.
                FrequencyListPicker.SelectedItem = DEFAULT_FREQUENCY;

                string queryString;

                // id
                if (NavigationContext.QueryString.TryGetValue("Id", out queryString))
                {
                    if (queryString != string.Empty)
                    {
                        IdTextBlock.Text = queryString;

                        // A non-empty Id is the only thing that marks the page as editing an
                        // existing reminder.
                        ApplicationTitle.Text = "EDIT REMINDER";
                    }
                }

                // name
                if (NavigationContext.QueryString.TryGetValue("Name", out queryString))
                {
                    if (queryString != string.Empty)
                    {
                        NameTextBox.Text = queryString;
                        NameTextBox.Foreground = nonPlaceholderTextBrush;
                    }
                }

                // amount
                if (NavigationContext.QueryString.TryGetValue("Amount", out queryString))
                {
                    if (queryString != string.Empty)
                    {
                        AmountTextBox.Text = queryString;
                        AmountTextBox.Foreground = nonPlaceholderTextBrush;
                    }
                }

                // PaymentUrl
                if (NavigationContext.QueryString.TryGetValue("PaymentUrl", out queryString))
                {
                    if (queryString != string.Empty)
                    {
                        PaymentUrlTextBox.Text = queryString;
                        PaymentUrlTextBox.Foreground = nonPlaceholderTextBrush;
                    }
                }

                // Frequency
                if (NavigationContext.QueryString.TryGetValue("Frequency", out queryString))
                {
                    if (queryString != string.Empty)
                    {
                        FrequencyListPicker.SelectedItem = queryString;
                    }
                }

                // NextOccurrence
                if (NavigationContext.QueryString.TryGetValue("NextOccurrence", out queryString))
                {
                    if (queryString != string.Empty)
                    {
                        // DateTime.Parse reads the text with the current culture and throws
                        // FormatException on text it cannot read.
                        NextOccurrenceDatePicker.Value = DateTime.Parse(queryString);
                    }
                }
            }

            // Cleared even when the name check skipped the query values, so a later return to this
            // instance does not reapply them.
            refreshData = false;
        }

        #endregion

        #region application bar button event handlers

        /// <summary>
        /// Builds and stores a reminder only when the trimmed name is neither empty nor the
        /// placeholder; otherwise nothing happens and the page stays open.
        /// </summary>
        private void AppBarIconSave_Click(object sender, EventArgs e)
        {
            // new reminder object
            Reminder reminder = new Reminder();

            // trim any empty space from the strings
            NameTextBox.Text = NameTextBox.Text.Trim();
            // Trimming runs before validation, so a name made only of spaces becomes empty and
            // fails the check. The amount box is not trimmed because its KeyUp filter already
            // strips everything except digits and points.
            PaymentUrlTextBox.Text = PaymentUrlTextBox.Text.Trim();

            // validate the required fields
            if (NameTextBox.Text != string.Empty && NameTextBox.Text != REQUIRED_WATERMARK)
            {
                // reminder id
                if (IdTextBlock.Text == string.Empty)
                {
                    reminder.Id = 0;
                }
                else
                {
                    // Convert.ToUInt64 throws on text that is not a whole non-negative number.
                    reminder.Id = Convert.ToUInt64(IdTextBlock.Text);
                }

                // name
                reminder.Name = NameTextBox.Text;

                // amount
                if (AmountTextBox.Text == OPTIONAL_WATERMARK || AmountTextBox.Text == string.Empty)
                {
                    reminder.Amount = 0;
                }
                else
                {
                    // the field takes digits and one point only, so it is read culture-free; a lone
                    // point leaves the amount 0
                    double amount;
                    double.TryParse(AmountTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out amount);
                    // For example, the text "12.50" gives 12.5.
                    reminder.Amount = amount;
                }
                
                // payment url
                if (PaymentUrlTextBox.Text == OPTIONAL_WATERMARK)
                {
                    reminder.PaymentUrl = string.Empty;
                }
                else
                {
                    reminder.PaymentUrl = PaymentUrlTextBox.Text;
                }

                // frequency
                reminder.Frequency = FrequencyListPicker.SelectedItem.ToString();

                // next occurrence
                reminder.NextOccurrence = NextOccurrenceDatePicker.Value;

                // add to reminder list
                Reminder.AddReminderToList(reminder);

                // flag the main page to refresh again on next navigate to
                MainPage.refreshData = true;

                // return to previous page
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Goes back without building a reminder, so nothing typed on the page is stored.
        /// </summary>
        private void AppBarIconCancel_Click(object sender, EventArgs e)
        {
            // return to previous page
            this.NavigationService.GoBack();
        }

        #endregion

        #region text box event handlers

        /// <summary>
        /// The placeholder pattern repeats for each text box: focus clears the placeholder and
        /// paints the text black, and LostFocus restores the placeholder in gray when the box is
        /// left empty.
        /// </summary>
        private void NameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (NameTextBox.Text == REQUIRED_WATERMARK)
            {
                NameTextBox.Text = string.Empty;

                // change text to black
                SolidColorBrush nonPlaceholderTextBrush = new SolidColorBrush();
                nonPlaceholderTextBrush.Color = Colors.Black;
                NameTextBox.Foreground = nonPlaceholderTextBrush;
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every edit, including when GotFocus clears the placeholder, so Save tracks
            // the name as it is typed.
            ToggleSaveAppBarIcon();
        }

        private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (NameTextBox.Text == string.Empty)
            {
                NameTextBox.Text = REQUIRED_WATERMARK;

                // change text to gray placeholder text
                SolidColorBrush placeholderTextBrush = new SolidColorBrush();
                placeholderTextBrush.Color = Colors.Gray;
                NameTextBox.Foreground = placeholderTextBrush;
            }
        }

        private void NameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // change focus to frequency list picker
            if (e.Key == Key.Enter)
            {
                // Enter moves the user on from the name to the frequency picker.
                FrequencyListPicker.Focus();
            }
        }

        private void AmountTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (AmountTextBox.Text == OPTIONAL_WATERMARK)
            {
                AmountTextBox.Text = string.Empty;

                // change text to black
                SolidColorBrush nonPlaceholderTextBrush = new SolidColorBrush();
                nonPlaceholderTextBrush.Color = Colors.Black;
                AmountTextBox.Foreground = nonPlaceholderTextBrush;
            }
        }

        private void AmountTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (AmountTextBox.Text == string.Empty)
            {
                AmountTextBox.Text = OPTIONAL_WATERMARK;

                // change text to gray placeholder text
                SolidColorBrush placeholderTextBrush = new SolidColorBrush();
                placeholderTextBrush.Color = Colors.Gray;
                AmountTextBox.Foreground = placeholderTextBrush;
            }
        }

        private void AmountTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // change focus to payment url text box
            if (e.Key == Key.Enter)
            {
                PaymentUrlTextBox.Focus();
            }
        }

        /// <summary>
        /// For example, if the box holds "1a2.3.4", the regex leaves "12.3.4". Then IndexOf gives 2
        /// and LastIndexOf gives 4; since they differ, Remove(4) cuts from the last point onward
        /// and leaves "12.3".
        /// </summary>
        private void AmountTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // filter input for only allow valid numbers and decimal to be entered in this field
            TextBox tb = (TextBox)sender;

            // first this filter ensures that only digits and decimal points are allowed in this field
            string s = tb.Text;
            s = Regex.Replace(s, "[^0-9.]+", "");
            tb.Text = s;

            // second this part ensures that only one decimal point can be entered in this field
            int index = tb.Text.IndexOf(".");
            int indexLast = tb.Text.LastIndexOf(".");
            if (index != indexLast)
            {
                // More than one decimal point.
                string sValidate = tb.Text;
                sValidate = sValidate.Remove(indexLast);
                tb.Text = sValidate;
            }

            // this part ensures that when input is added to the box, the cursor is moved to the end
            // after the input has been checked
            tb.SelectionStart = tb.Text.Length;
        }

        private void PaymentUrlTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (PaymentUrlTextBox.Text == OPTIONAL_WATERMARK)
            {
                PaymentUrlTextBox.Text = string.Empty;

                // change text to black
                SolidColorBrush nonPlaceholderTextBrush = new SolidColorBrush();
                nonPlaceholderTextBrush.Color = Colors.Black;
                PaymentUrlTextBox.Foreground = nonPlaceholderTextBrush;
            }
        }

        private void PaymentUrlTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (PaymentUrlTextBox.Text == string.Empty)
            {
                PaymentUrlTextBox.Text = OPTIONAL_WATERMARK;

                // change text to gray placeholder text
                SolidColorBrush placeholderTextBrush = new SolidColorBrush();
                placeholderTextBrush.Color = Colors.Gray;
                PaymentUrlTextBox.Foreground = placeholderTextBrush;
            }
        }

        private void PaymentUrlTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // change focus to frequency list picker
            if (e.Key == Key.Enter)
            {
                // Enter in the last text box moves focus back up to the frequency picker.
                FrequencyListPicker.Focus();
            }
        }

        #endregion

        /// <summary>
        /// Buttons[0] is treated as the Save button. The test here is the same one
        /// AppBarIconSave_Click uses before saving.
        /// </summary>
        private void ToggleSaveAppBarIcon()
        {
            // only allow the reminder to be saved if name is not empty and is not required watermark string
            if (NameTextBox.Text != string.Empty && NameTextBox.Text != REQUIRED_WATERMARK)
            {
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = true;
            }
            else
            {
                (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = false;
            }
        }

        /// <summary>
        /// The frequency picker is restored here rather than in OnNavigatedTo, after DisplayData
        /// has already bound its ItemsSource there.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_newPageInstance && this.State.ContainsKey("PreservingPageState"))
            {
                StateUtils.RestoreState(this.State, FrequencyListPicker, "Daily");
            }

            // Clearing the flag means a later return to this same instance keeps the controls'
            // live values instead of restoring State.
            _newPageInstance = false;
        }
    }
}
