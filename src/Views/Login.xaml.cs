/*
 * Code-behind for the login view; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SierraStep.Views
{
    public partial class Login : UserControl
    {
        public Login()
        {
            InitializeComponent();
        }
    }
}
