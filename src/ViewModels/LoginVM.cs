/*
 * Backs the login view with email, password and a remember-me flag, and signs in through Firebase.
 * Sign-in runs when the login command fires or when AppVM triggers it for a remembered user. On
 * success it checks the subscription status, stores or clears the auto-login flag in the local
 * database, then asks AppVM to show the main view. Every failure is reported through AppVM's
 * snackbar queue. IsNotLoggingIn is false for the length of an attempt, so the view can bind to
 * it.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.EntityFrameworkCore;
using SierraStep.Helpers;
using SierraStep.Models;
using SierraStep.Services.Firebase;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace SierraStep.ViewModels
{
    public class LoginVM : BaseViewModel
    {
        private readonly AppVM applicationVM;
        private string _email;
        private string _password;
        private bool _isNotLoggingIn = true;
        private bool _rememberUser = false;

        /// <summary>
        /// Read from the executing assembly's version and prefixed with "v"; it is recomputed on
        /// every read.
        /// </summary>
        public string Version
        {
            get
            {
                return "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }

        }
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }
        public bool IsNotLoggingIn
        {
            get => _isNotLoggingIn;
            set
            {
                _isNotLoggingIn = value;
                OnPropertyChanged(nameof(IsNotLoggingIn));
            }
        }
        public bool RememberUser
        {
            get => _rememberUser;
            set
            {
                _rememberUser = value;
                OnPropertyChanged(nameof(RememberUser));
            }
        }
        public ICommand LoginCommand { get; }
        public ICommand RegisterCommand { get; }
        public LoginVM(AppVM applicationVM)
        {
            this.applicationVM = applicationVM;
            // Command parameters are ignored; Login is also called directly by AppVM for
            // auto-login.
            LoginCommand = new RelayCommand(s => Login());
            RegisterCommand = new RelayCommand(s => Register());
        }
        /// <summary>
        /// Because this is async void, callers cannot await it, so any view change happens after
        /// the caller has already returned.
        /// </summary>
        public async void Login()
        {
            IsNotLoggingIn = false; // start processing
            var loginResult = await FirebaseAuth.SignInEmailPassword(Email, Password);
            if (loginResult == FirebaseLoginResult.SUCCESS)
            {
                var sub = await FirebaseAuth.VerifySubscription(Email);
                // Any status other than exactly "active" stops login; the raw status is shown in
                // the warning, and the busy flag is reset here because this path returns early.
                if (sub.status != "active")
                {
                    applicationVM.MessageQueue.Enqueue(SnackbarContent.Warning("No Active Subscription Found - error " + sub.status));
                    IsNotLoggingIn = true;
                    return;
                }
                applicationVM.MessageQueue.Enqueue(SnackbarContent.Success("Login Successful"));
                // This flag decides whether this account is the one AppVM logs in automatically on
                // the next start.
                if (RememberUser)
                {
                    using (var db = new SierraPropDBContext())
                    {
                        // The lookup by email makes repeated remembered logins update the same row
                        // instead of adding another.
                        var existingUser = db.Users.FirstOrDefault(u => u.Email == Email);
                        if (existingUser == null)
                        {
                            db.Users.Add(new User
                            {
                                Email = Email,
                                Password = Password,
                                IsActive = true,
                                AutoLogin = true
                            });
                        }
                        else
                        {
                            // An existing row gets the password just used, so the stored
                            // credentials match the latest successful sign-in.
                            existingUser.Password = Password;
                            existingUser.AutoLogin = true;
                        }
                        // A single SaveChanges persists either the new row or the tracked changes
                        // to the existing one.
                        db.SaveChanges();
                    }
                }
                else
                {
                    using (var db = new SierraPropDBContext())
                    {
                        // ExecuteUpdate runs as a bulk update in the database without loading
                        // entities, so no SaveChanges is needed; if no row has this email, nothing
                        // changes.
                        db.Users.Where(u => u.Email == Email).ExecuteUpdate(s => s.SetProperty(u => u.AutoLogin, false));
                    }
                }
                // Reached only after the subscription check passes and the database step
                // completes.
                applicationVM.SuccessFullLogin();
            }
            else if (loginResult == FirebaseLoginResult.INVALID_LOGIN_CREDENTIALS)
            {
                applicationVM.MessageQueue.Enqueue(SnackbarContent.Error("Invalid Login Credentials"));
            }
            else if (loginResult == FirebaseLoginResult.USER_DISABLED)
            {
                applicationVM.MessageQueue.Enqueue(SnackbarContent.Error("Account Disabled - Check Billing"));
            }
            else
            {
                applicationVM.MessageQueue.Enqueue(SnackbarContent.Error("Unknown Login Error"));
            }
            // Reached on every outcome except an inactive subscription, which resets the flag
            // itself before returning.
            IsNotLoggingIn = true; // re-enable UI after processing
        }
        public void Register()
        {
            // Only switches AppVM to the registration view.
            applicationVM.StartRegistration();
        }
    }
}
