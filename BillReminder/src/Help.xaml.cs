/*
 * A page that only loads its XAML-defined layout, with no other logic.
 */
using Microsoft.Phone.Controls;

namespace BillReminder
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }
    }
}
