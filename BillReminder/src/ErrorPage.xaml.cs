/*
 * Shows the message of the exception held in the static exception field whenever this page is
 * navigated to; that field must be non-null by then, or the navigation throws.
 */
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace BillReminder
{
    public partial class ErrorPage : PhoneApplicationPage
    {
        // set by App.xaml.cs and MainPage.xaml.cs before they navigate here
        public static Exception exception;

        public ErrorPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            ErrorTextBlock.Text = exception.Message;
        }
    }
}
