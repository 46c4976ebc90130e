using System.Windows;
using System.Windows.Controls;

namespace SierraStep.Views
{
    /// <summary>
    /// Interaction logic for Register.xaml
    /// </summary>
    public partial class Register : UserControl
    {
        public Register()
        {
            // Layout and bindings come from the XAML; this class only loads it.
            InitializeComponent();
        }
    }
}
