/*
 * fills in the add form, deactivates and reactivates the app, and checks that a new page instance
 * comes back with the same entries and still saves them; then checks the same for the main page's
 * selected pivot item
 */
using System;
using System.Linq;
using WindowsPhone;
using Xunit;

namespace BillReminder.Tests
{
    public class TombstoningTests : PhoneTest
    {
        [Fact]
        public void TheAddFormAndThePivotItemComeBackAfterTombstoning()
        {
            // answering ok to the first message box leads to the add form
            Launch("ok", "cancel");
            AddEditReminder add = Page<AddEditReminder>();
            Device.Type(add.NameTextBox, "Rent");
            Device.Do(() => add.FrequencyListPicker.SelectedItem = "weekly");
            Device.Do(() => add.NextOccurrenceDatePicker.Value = DateTime.Today.AddDays(3));
            Device.Type(add.AmountTextBox, "25");
            Device.Type(add.PaymentUrlTextBox, "example.com");

            Device.Deactivate();
            Device.Activate();

            AddEditReminder restored = Page<AddEditReminder>();
            // a different instance shows the values came from saved state, not from the old page
            Assert.NotSame(add, restored);
            Assert.Equal("Rent", restored.NameTextBox.Text);
            Assert.Equal("weekly", restored.FrequencyListPicker.SelectedItem);
            Assert.Equal(DateTime.Today.AddDays(3), restored.NextOccurrenceDatePicker.Value);
            Assert.Equal("25", restored.AmountTextBox.Text);
            Assert.Equal("example.com", restored.PaymentUrlTextBox.Text);
            Device.Click(restored.ApplicationBar.Buttons[0]);
            var saved = Stored.Single();
            // the amount is compared as the double 25.0, since a boxed int 25 would not equal it
            Assert.Equal(new object[] { "Rent", "weekly", DateTime.Today.AddDays(3), 25.0, "example.com" },
                         new object[] { saved.Name, saved.Frequency, saved.NextOccurrence, saved.Amount, saved.PaymentUrl });

            MainPage main = Page<MainPage>();
            Device.Do(() => main.MainPivot.SelectedItem = main.AllPivotItem);
            Device.Deactivate();
            Device.Activate();
            MainPage restoredMain = Page<MainPage>();
            Assert.NotSame(main, restoredMain);
            Assert.Same(restoredMain.AllPivotItem, restoredMain.MainPivot.SelectedItem);
        }
    }
}
