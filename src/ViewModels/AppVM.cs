/*
 * Holds the view-model the root window currently shows and switches it between the login,
 * registration and main views. The constructor runs app setup and creates the three child
 * view-models, each holding a reference back to this one, then starts on login. It blocks on an
 * update check and shuts the application down if that returns true. Otherwise it looks in the
 * local database for a user flagged for auto-login and starts login with the stored credentials.
 * Child view-models call the three navigation methods to move between views.
 */
using MaterialDesignThemes.Wpf;
using SierraStep.Helpers;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SierraStep.Models;
using System.Threading.Tasks;

namespace SierraStep.ViewModels
{
    /// <summary>
    /// VM that decides which view to show:
    ///  - At start → show LoginView (auto-login for a remembered user)
    ///  - During registration → show RegisterView
    ///  - After a successful login → show MainView
    /// </summary>
    public class AppVM : BaseViewModel, INotifyPropertyChanged
    {
        private object? _currentView;

        public object? CurrentView
        {
            get => _currentView;
            set
            {
                if (_currentView != value)
                {
                    _currentView = value;
                    OnPropertyChanged(nameof(CurrentView));
                }
            }
        }
        public LoginVM LoginVM { get; }
        public RegisterVM RegisterVM { get; }
        public MainWindowVM MainVM { get; }

        public ISnackbarMessageQueue MessageQueue { get; }

        public AppVM(ISnackbarMessageQueue messageQueue)
        {
            AppSetup.Initialize();

            MessageQueue = messageQueue;
            RegisterVM = new RegisterVM(this);
            LoginVM = new LoginVM(this);
            MainVM = new MainWindowVM(this);
            CurrentView = LoginVM;
            // Task.Run with .Result blocks the calling UI thread inside this constructor until the
            // update check finishes.
            bool update = Task.Run(AppSetup.CheckForUpdates).Result;
            if (update)
            {
                Application.Current.Shutdown();
                return;
            }
            using (var db = new SierraPropDBContext())
            {
                User? autoLoginUser = db.Users.FirstOrDefault(u => u.AutoLogin == true);
                if (autoLoginUser != null)
                {
                    LoginVM.Email = autoLoginUser.Email;
                    LoginVM.Password = autoLoginUser.Password;
                    LoginVM.RememberUser = true;
                    // Login is async void, so this constructor returns before sign-in finishes;
                    // the switch to the main view comes later through SuccessFullLogin.
                    LoginVM.Login();
                }
            }
        }

        public void RegistrationCompleted()
        {
            CurrentView = LoginVM;
        }
        public void StartRegistration()
        {
            CurrentView = RegisterVM;
        }
        public void SuccessFullLogin()
        {
            CurrentView = MainVM;
        }
    }
}
