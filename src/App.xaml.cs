/*
 * Creates the root window and shows it when the application starts; that window builds the
 * view-model that runs the app.
 */
using SierraStep.Views;
using System.Windows;

namespace SierraStep
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RootWindow root = new RootWindow();
            root.Show();
        }
    }
}
