/*
 * Loads the window's XAML, then passes its snackbar queue resource to a new AppVM set as data
 * context.
 */
using MaterialDesignThemes.Wpf;
using SierraStep.ViewModels;
using System.Windows;

namespace SierraStep.Views
{
    public partial class RootWindow : Window
    {
        public RootWindow()
        {
            InitializeComponent();
            var messageQueue = (ISnackbarMessageQueue)Resources["MainMessageQueue"];

            DataContext = new AppVM(messageQueue);

        }
    }
}
