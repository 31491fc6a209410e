/*
 * A user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace BillReminder
{
    public partial class CustomSplashScreen : UserControl
    {
        public CustomSplashScreen()
        {
            InitializeComponent();
        }
    }
}
