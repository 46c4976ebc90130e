/*
 * Links the Sierra Chart listener, the order book and the ProjectX connection, and exposes their
 * state to the main view. Trade updates from Sierra go into the order book. When the book requests
 * routing, the order is sent to ProjectX for the selected trading account with the current token.
 * ProjectX credentials are restored from a previous connection at construction or created when the
 * user authorizes. Accounts the connection finds are added to ProjectXAccounts. Log entries from
 * every source are timestamped and inserted at the top of LogMessages on the UI thread.
 */
using SierraStep.Services.SierraChartTCP;
using SierraStep.Services.ProjectX;
using SierraStep.Lib.OrderBook;
using System;
using System.Buffers;
using System.Linq;
using System.Windows;
using SierraStep.Helpers;
using System.Threading.Tasks;
using System.Windows.Controls;
using SierraStep.Models;

namespace SierraStep.ViewModels
{
    public class MainWindowVM : BaseViewModel
    {
        private readonly AppVM applicationVM;
        /// <summary>
        /// Newest entries sit at index 0 because OnLogMessageReceived inserts at the front.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LogEntry> LogMessages { get; } = new();
        /// <summary>
        /// Cleared on each authorization and filled from PropAccountFound events on the UI thread.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PropAccount> ProjectXAccounts { get; } = new();
        private SierraChartConnection _sierraCxnService;
        private ProjectXConnection _projectXCxnService;
        /// <summary>
        /// Receives every Sierra trade update and raises route requests and order-update log
        /// entries.
        /// </summary>
        OrderBook _orderBook;
        public string TopstepUsername
        {
            get => _topstepUsername;
            set
            {
                if (_topstepUsername != value)
                {
                    _topstepUsername = value;
                    OnPropertyChanged(nameof(TopstepUsername));
                }
            }
        }
        public string TopstepAPIKey
        {
            get => _topstepAPIKey;
            set
            {
                if (_topstepAPIKey != value)
                {
                    _topstepAPIKey = value;
                    OnPropertyChanged(nameof(TopstepAPIKey));
                }
            }
        }

        private string _topstepAPIKey = string.Empty;
        private string _topstepUsername = string.Empty;

        private bool _sierraConnected = false;

        public bool SierraConnected
        {
            get => _sierraConnected;
            set
            {
                if (_sierraConnected != value)
                {
                    _sierraConnected = value;
                    OnPropertyChanged(nameof(SierraConnected));
                    OnPropertyChanged(nameof(SierraConnectionButtonText));
                }
            }
        }


        /// <summary>
        /// Derived from _sierraConnected, which is why the SierraConnected setter also raises a
        /// change for this property.
        /// </summary>
        public string SierraConnectionButtonText
        {
            get
            {
                if (!_sierraConnected)
                    return "Connect Sierra";
                return "Disconnect Sierra";
            }
        }
        public System.Windows.Input.ICommand ConnectDisconnectSierra { get; }
        public System.Windows.Input.ICommand AuthroizePropFirmAPIKey { get; }
        public System.Windows.Input.ICommand SelectPxAccount { get; }

        /// <summary>
        /// Null until the user picks an account; order routing is refused while it is null.
        /// </summary>
        private PropAccount? _selectedPXAccount;


        public MainWindowVM(AppVM applicationVM)
        {
            this.applicationVM = applicationVM;
            _orderBook = new OrderBook();
            _sierraCxnService = new SierraChartConnection();
            // Returns null when there is no stored connection; SetupEventCallbacks wires and loads
            // ProjectX only when this is non-null.
            _projectXCxnService = ProjectXConnection.CheckForPreviousCxn();
            if(_projectXCxnService == null)
            {
                OnLogMessageReceived(this, new LogEntry("Please Enter Topstep API Key and username", LogEntryType.Update));
            }
            // The connection starts on a pool thread, and its events are subscribed later in this
            // constructor by SetupEventCallbacks.
            StartSierraListener();
            // The same command connects or disconnects, depending on SierraConnected.
            ConnectDisconnectSierra = new RelayCommand(o => StartSierraListener());
            AuthroizePropFirmAPIKey = new RelayCommand(o => AuthorizePropFirm());
            SelectPxAccount = new RelayCommand(o =>
            {
                if (o is PropAccount acct)
                {
                    _selectedPXAccount = acct;
                    OnLogMessageReceived(this, new LogEntry($"Selected Project X Account: {_selectedPXAccount.TradingAccountName} (ID: {_selectedPXAccount.TradingAccountID})", LogEntryType.Update));
                }
            }); 
            SetupEventCallbacks();

        }
        public void StartSierraListener()
        {
            if (!SierraConnected)
            {
                // Fire-and-forget; SierraConnected becomes true only when the connection raises
                // SierraChartConnected.
                _ = Task.Run(_sierraCxnService.StartConnection);

            }
            else
            {
                _sierraCxnService.Disconnect();
                // Set directly here instead of waiting for a connection event.
                SierraConnected = false;
                OnPropertyChanged(nameof(SierraConnected));
            }
        }
        /// <summary>
        /// Looks up a stored prop firm record by the entered username. A new username gets a fresh
        /// connection that authorizes the API key, while a known one reuses its saved auth token
        /// and validates it. In both cases the new connection's events are wired before its work
        /// starts on a pool thread.
        /// </summary>
        public void AuthorizePropFirm()
        {
            //check if topstepuseraname exists in db, if so load that connection from DB with the key entered
            //otherwise make a new one
            bool inDb = false;
            PropFirm? pf = null;
            // Cleared first so accounts reported by the new connection are not mixed with those
            // from the previous one.
            ProjectXAccounts.Clear();
            using (var db = new SierraPropDBContext())
            {
                pf = db.PropFirms.FirstOrDefault(pf => pf.Username == TopstepUsername);
                if (pf != null)
                    inDb = true;
            }
            if (!inDb)
            {
                _projectXCxnService = new ProjectXConnection(TopstepAPIKey, TopstepUsername);
                _projectXCxnService.LogMessage += OnLogMessageReceived;
                _projectXCxnService.PropAccountFound += OnPropAccountUpdateReceived;
                _ = Task.Run(_projectXCxnService.AuthorizeAPIKey);
            }
            else if (inDb && pf != null)
            {
                // Uses the stored username and token together with the API key currently typed in
                // the field.
                _projectXCxnService = new ProjectXConnection(TopstepAPIKey, pf.Username, pf.AuthToken);
                _projectXCxnService.LogMessage += OnLogMessageReceived;
                _projectXCxnService.PropAccountFound += OnPropAccountUpdateReceived;

                _ = Task.Run(_projectXCxnService.ValidateToken);
            }
        }
        private void SetupEventCallbacks()
        {
            _sierraCxnService.SierraChartConnected += SierraConnectedHandler;
            _sierraCxnService.TradeUpdateReceived += OnTradeUpdateReceived;
            _sierraCxnService.LogMessage += OnLogMessageReceived;
            _orderBook.OrderUpdated += OnLogMessageReceived;
            _orderBook.RouteOrderRequested += OnRoutedOrderReceived;
            if (_projectXCxnService != null)
            {
                _projectXCxnService.LogMessage += OnLogMessageReceived;
                _projectXCxnService.PropAccountFound += OnPropAccountUpdateReceived;     // hookup    
                // Copies the stored credentials into the bound fields so the view shows them.
                this.TopstepUsername = _projectXCxnService.Username;
                this.TopstepAPIKey = _projectXCxnService.APIKey;
                OnLogMessageReceived(this, new LogEntry("Loaded existing Project X connection from database", LogEntryType.Success));
                // Fetches accounts in the background; each account arrives through
                // PropAccountFound.
                _ = Task.Run(_projectXCxnService.GetActiveAccounts);
            }

        }

        /// <summary>
        /// Guards run in order, first no selected account, then no connection or an empty token;
        /// either one logs a rejection and drops the order.
        /// </summary>
        private void OnRoutedOrderReceived(object? sender, BaseOrder e)
        {
            if (_selectedPXAccount == null)
            {
                OnLogMessageReceived(this, new LogEntry("No Project X Account Selected - Cannot Route Order", LogEntryType.Rejected));
                return;
            }
            if(_projectXCxnService == null || string.IsNullOrEmpty(_projectXCxnService.Token))
            {
                OnLogMessageReceived(this, new LogEntry("No Valid Project X Connection - Cannot Route Order", LogEntryType.Rejected));
                return;
            }
            // Routing runs on a pool thread and is given the book's working orders along with the
            // order itself.
            _ = Task.Run(() => ProjectXOrderRouting.RouteOrder(_selectedPXAccount.TradingAccountID, e, _projectXCxnService.Token,_orderBook.WorkingOrders));

        }
        private void OnPropAccountUpdateReceived(object? sender, PropAccount e)
        {
            // This event can arrive on a background thread, and a collection bound to the UI must
            // be changed on the dispatcher thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ProjectXAccounts.Add(e);
            });
        }
        private void OnTradeUpdateReceived(object? sender, OrderUpdate e)
        {
            // Runs on whatever thread the Sierra connection raises the event on.
            _orderBook.ProcessOrderUpdate(e);
        }
        private void OnLogMessageReceived(object? sender, LogEntry e)
        {
            // Changes the entry it is given by prefixing local time with milliseconds, e.g. "Login
            // Successful" becomes "14:03:07.125 - Login Successful".
            e.Message = $"{DateTime.Now:HH:mm:ss.fff} - {e.Message}";
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Invoke blocks the calling thread until the UI thread has inserted the entry.
                LogMessages.Insert(0, e);
            });
        }
        private void SierraConnectedHandler(object? sender, bool connected)
        {
            // Called by the Sierra connection with its new state; the setter notifies only when
            // the value changes.
            SierraConnected = connected;
            OnPropertyChanged(nameof(SierraConnected));
        }
    }
}
