using System.Windows;
using System.Windows.Controls;

namespace SierraStep.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : UserControl
    {
        public MainWindow()
        {
            // Layout and bindings come from the XAML; this class only loads it.
            InitializeComponent();
        }
    }
}
