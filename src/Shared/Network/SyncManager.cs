/*
 * Keeps the app's cloud sync running on Android: it restores stored credentials, runs sync passes
 * through a SyncService on a background task, and keeps a WebSocket open so that server "update"
 * events start new passes. The SyncUpdate mode (Manual, Automatic or Wifi) and the current
 * NetworkStatus decide whether automatic passes, the five-minute timer and the socket are allowed;
 * in Wifi mode a registered connectivity receiver reports changes back through
 * NetworkStatusChanged. A sync pass stops the periodic timer, and SyncFinished either runs one
 * queued pass or restarts the timer. Socket failures reconnect with a backoff that grows with the
 * square of the attempt count, and a close the user asked for does not reconnect.
 */
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paprika.Android.Billing;
using Paprika.Shared.Database.Repositories;
using Paprika.Shared.Messages;
using Paprika.Shared.Models;
using Paprika.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Net;
using WebSocketSharp;
using Timer = System.Timers.Timer;

namespace Paprika.Shared.Network
{
    public class SyncManager: NetworkReceiverCallback
    {
        private static readonly Lazy<SyncManager> _Shared = new Lazy<SyncManager>(() => new SyncManager());

        /// <summary>
        /// Reconnect delays are in seconds: the first retry waits 5 seconds and no retry waits more
        /// than 600; the periodic sync interval is 300 seconds, turned into milliseconds for the
        /// timer.
        /// </summary>
        private static int ReconnectTimerIntervalStart = 5;
        private static int ReconnectTimerIntervalMax = 600;
        private static int SyncTimerInterval = 300;

        /// <summary>
        /// Set when a sync is requested while another is running, so SyncFinished runs exactly one
        /// more partial pass however many requests came in meanwhile.
        /// </summary>
        private bool IsSyncQueued;
        private bool IsImporting;
        private int ConnectionAttempts;
        private bool IsSocketOpen;
        private bool UserRequestedDisconnect;
        /// <summary>
        /// True while the connectivity receiver is registered, so it is not registered twice or
        /// unregistered when it was never registered.
        /// </summary>
        private bool IsRegistered;
        private NetworkReceiver Receiver;
        private Timer ReconnectTimer;
        private Timer SyncTimer;
        private WebSocket Socket;
        private SyncService SyncService;

        public static SyncManager Shared
        {
            get { return _Shared.Value; }
        }

        public string SyncEmail { get; private set; }
        public bool IsLoggedIn { get; private set; }
        public bool IsSyncing { get; internal set; }
        public SyncUpdate SyncUpdate { get; private set; }
        public NetworkStatus NetworkStatus { get; private set; }

        // Life Cycle

        public SyncManager()
        {
            SyncService = new SyncService();

            // The reconnect timer gets its interval each time in ConnectAfterWaiting.
            ReconnectTimer = new Timer();
            ReconnectTimer.Elapsed += ReconnectTimerElapsed;

            SyncTimer = new Timer(SyncTimerInterval * 1000);
            SyncTimer.Elapsed += SyncTimerElapsed;

            Socket = NewSocket();

            Receiver = new NetworkReceiver(this);
            NetworkStatus = Receiver.GetNetworkStatus(global::Android.App.Application.Context);

            var email = Settings.SyncEmail;
            if (!String.IsNullOrEmpty(email))
            {
                var password = Crypto.Decrypt(Settings.SyncPassword, "Paprika Cloud Sync");
                if (!String.IsNullOrEmpty(password))
                {
                    IsLoggedIn = true;
                    SyncEmail = email;
                    ApiClient.Shared.SetCredentials(email, password, ApiVersion.v1);
                    // Not awaited: the constructor returns with v1 credentials, and the exchange
                    // for a token switches the client to v2 later if it succeeds.
                    UpgradeAuthAsync(email, password);
                }

                var token = Crypto.Decrypt(Settings.SyncToken, "Paprika Cloud Sync");
                if (!String.IsNullOrEmpty(token))
                {
                    IsLoggedIn = true;
                    SyncEmail = email;
                    ApiClient.Shared.SetCredentials(email, token, ApiVersion.v2);
                }
            }

            SyncUpdate = SyncUpdates.Parse(Settings.SyncUpdate);
        }

        /// <summary>
        /// Only a logged-in user gets a sync pass, still gated by the mode inside RunSync; the
        /// activated message is sent either way and carries the login state.
        /// </summary>
        public void Activate(bool connect)
        {
            if (IsLoggedIn)
            {
                if (SyncUpdate == SyncUpdate.Wifi && !IsRegistered)
                    StartMonitoringNetworkStatus();
                RunSync(false, false);
                if (connect)
                    Connect();
            }

            Messenger.Shared.Send(new SyncManagerActivated { IsLoggedIn = IsLoggedIn });
        }

        /// <summary>
        /// Start and Stop are paired: a running sync holds the timer stopped and the subscription
        /// removed, and SyncFinished calls Start again when the mode allows.
        /// </summary>
        private void Start()
        {
            Log.Debug("SyncManager: Starting");
            SyncTimer.Start();
            Messenger.Shared.Subscribe<EntityUpdated>(EntityUpdated);
        }

        public void Stop()
        {
            Log.Debug("SyncManager: Stopping");
            SyncTimer.Stop();
            Messenger.Shared.Unsubscribe<EntityUpdated>(EntityUpdated);
        }

        private void Connect()
        {
            ConnectionAttempts = 0;
            UserRequestedDisconnect = false;
            IsSocketOpen = false;
            // The server address is a setting; a changed one takes a new socket.
            if (Socket.Url.ToString() != Server.Default.Socket)
                Socket = NewSocket();
            PerformConnect();
        }

        private WebSocket NewSocket()
        {
            var socket = new WebSocket(Server.Default.Socket);
            socket.OnMessage += OnSocketMessage;
            socket.OnError += OnSocketError;
            socket.OnClose += OnSocketClose;
            socket.OnOpen += OnSocketOpen;
            return socket;
        }

        private void Disconnect()
        {
            // Set before closing so OnSocketClose only logs this close instead of scheduling a
            // reconnect.
            UserRequestedDisconnect = true;
            if (Socket.ReadyState == WebSocketState.Open)
                Task.Run(() => Socket.Close(CloseStatusCode.Normal));
        }

        public async void RunSync(bool full, bool userInitiated)
        {
            // Make sure we can initiate a sync
            if (!userInitiated)
            {
                if (SyncUpdate == SyncUpdate.Manual)
                    return;

                if (SyncUpdate == SyncUpdate.Wifi && NetworkStatus != NetworkStatus.Wifi)
                    return;
            }

            if (!IsLoggedIn || IsSyncing || IsImporting)
                return;

            // The timer is stopped so it cannot fire during the pass; SyncFinished decides whether
            // to restart it.
            Stop();

            IsSyncing = true;
            await Task.Run(() =>
            {
                // A user request always runs FullUserInitiated whatever full says; otherwise full
                // picks FullAutomatic, which the periodic timer asks for, or Partial, which change
                // events ask for.
                var type = userInitiated ? SyncType.FullUserInitiated : (full ? SyncType.FullAutomatic : SyncType.Partial);
                SyncService.Run(type);
            });

            SyncFinished();
        }

        // Network Changed Monitoring

        private void StartMonitoringNetworkStatus()
        {
            var filter = new IntentFilter(ConnectivityManager.ConnectivityAction);
            global::Android.App.Application.Context.RegisterReceiver(Receiver, filter);
            IsRegistered = true;
        }

        private void StopMonitoringNetworkStatus()
        {
            global::Android.App.Application.Context.UnregisterReceiver(Receiver);
            IsRegistered = false;
        }

        /// <summary>
        /// Called by the receiver, which is registered only in Wifi mode; the status is recorded in
        /// every mode but only Wifi mode acts on it, starting the timer and socket on Wifi and
        /// stopping both on mobile data or no connection.
        /// </summary>
        public void NetworkStatusChanged(NetworkStatus status)
        {
            Log.Debug("SyncManager: Network status changed: " + status.ToString());
            NetworkStatus = status;

            if (SyncUpdate == SyncUpdate.Wifi)
            {
                if (NetworkStatus == NetworkStatus.Wifi)
                {
                    Start();
                    Connect();
                }
                else if (NetworkStatus == NetworkStatus.Disconnected || NetworkStatus == NetworkStatus.Mobile)
                {
                    Stop();
                    Disconnect();
                }
            }
        }

        private void SyncFinished()
        {
            // IsSyncing was cleared by the sync service before it announced the finish.

            if (IsSyncQueued)
            {
                IsSyncQueued = false;
                RunSync(false, false);
            }
            else if (SyncUpdate == SyncUpdate.Automatic || (SyncUpdate == SyncUpdate.Wifi && NetworkStatus == NetworkStatus.Wifi))
            {
                Start();
            }
        }

        // Account

        public void Login(string email, string token)
        {
            // Set email and token in settings
            Settings.SyncEmail = email;
            Settings.SyncToken = Crypto.Encrypt(token, "Paprika Cloud Sync");
            // Clearing the stored password means the next launch takes only the token path in the
            // constructor.
            Settings.SyncPassword = null;

            // Set credentials
            ApiClient.Shared.SetCredentials(email, token, ApiVersion.v2);

            // Clear sync statuses
            Repository.SyncStatuses.ClearSyncStatuses();

            // Login
            IsLoggedIn = true;
            SyncEmail = email;
            // Activate(true) runs a first sync and opens the socket, so the server can push
            // updates for the new account.
            Activate(true);

            Messenger.Shared.Send(new SyncLogin());
        }

        public void ChangeEmail(string email, string password, string token)
        {
            // Set email in settings
            Settings.SyncEmail = email;

            // Account Email Changed
            if (token != null)
            {
                // When in token mode, set the new token and API v2
                Settings.SyncToken = Crypto.Encrypt(token, "Paprika Cloud Sync");
                Settings.SyncPassword = null;
                ApiClient.Shared.SetCredentials(email, token, ApiVersion.v2);
            }
            else
            {
                // With password (only when no new token is required), go back to API v1.
                ApiClient.Shared.SetCredentials(email, password, ApiVersion.v1);
            }

            SyncEmail = email;

            Messenger.Shared.Send(new SyncEmailChanged());
        }

        /// <summary>
        /// Settings and credentials are cleared before the sync is cancelled; the timer, socket and
        /// receiver are shut down, then the in-memory state is reset so queued syncs do not run.
        /// </summary>
        public void Logout()
        {
            // Clear settings
            Settings.SyncEmail = null;
            Settings.SyncToken = null;
            Settings.SyncPassword = null;

            // Clear credentials
            ApiClient.Shared.ClearCredentials();

            // Stop sync
            Stop();

            // Disconnect from sync server
            Disconnect();

            // Stop any running sync
            if (IsSyncing)
            {
                IsSyncing = false;
                SyncService.Cancel();
            }

            // Stop monitoring network
            if (SyncUpdate == SyncUpdate.Wifi && IsRegistered)
                StopMonitoringNetworkStatus();

            // Set state
            IsLoggedIn = false;
            IsSyncQueued = false;
            SyncEmail = null;

            Messenger.Shared.Send(new SyncLogout());
        }

        /// <summary>
        /// Setting the current mode again does nothing; otherwise the new mode is stored in memory
        /// and in settings, and receiver registration follows it.
        /// </summary>
        public void ChangeSyncUpdate(SyncUpdate update)
        {
            if (SyncUpdate != update)
            {
                SyncUpdate = update;

                if (Settings.SyncUpdate != update.ToString())
                    Settings.SyncUpdate = update.ToString();

                if (update == SyncUpdate.Wifi && !IsRegistered)
                    StartMonitoringNetworkStatus();
                else if (IsRegistered)
                    StopMonitoringNetworkStatus();

                // A mode that allows syncing now starts a pass and the socket; Manual, or Wifi
                // while on mobile data or disconnected, stops both; any other status in Wifi mode
                // leaves timer and socket as they are.
                if (update == SyncUpdate.Automatic || (update == SyncUpdate.Wifi && NetworkStatus == NetworkStatus.Wifi))
                {
                    RunSync(false, false);
                    Connect();
                }
                else if (update == SyncUpdate.Manual || (update == SyncUpdate.Wifi && (NetworkStatus == NetworkStatus.Disconnected || NetworkStatus == NetworkStatus.Mobile)))
                {
                    Stop();
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Trades the stored v1 password and an existing purchase receipt for a v2 token, stores
        /// the encrypted token and drops the password; any failure, including no receipt, is only
        /// logged and the v1 credentials stay.
        /// </summary>
        private async Task UpgradeAuthAsync(string email, string password)
        {
            try
            {
                var purchase = PurchaseManager.Shared.FindExistingPurchaseInDatabase();
                if (purchase == null)
                    throw new Exception("A purchase receipt is required.");

                // Login
                var response = await ApiClient.Shared.LoginAsync(email, password, purchase);
                string token = (string)response["token"];

                // Store token and clear password
                Settings.SyncToken = Crypto.Encrypt(token, "Paprika Cloud Sync");
                Settings.SyncPassword = null;

                // Update api client to use v2 and token
                ApiClient.Shared.SetCredentials(email, token, ApiVersion.v2);
            }
            catch (Exception ex)
            {
                Log.Error("Error upgrading auth", ex);
            }
        }

        // Sync

        private void EntityUpdated(EntityUpdated message)
        {
            if (message.QueueSync)
                QueueSync();
        }

        private void ImportStarted()
        {
            IsImporting = true;
        }

        private void ImportFinished()
        {
            IsImporting = false;
            QueueSync();
        }

        // Timers

        private void SyncTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped before syncing so it does not fire again during the pass; the next interval
            // starts from the end of the pass via SyncFinished.
            SyncTimer.Stop();
            RunSync(true, false);
        }

        private void ReconnectTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // One-shot: each retry restarts the timer with its own delay.
            ReconnectTimer.Stop();
            PerformConnect();
        }

        // Socket

        private void OnSocketOpen(object sender, EventArgs e)
        {
            Log.Debug("SyncManager: Socket connected");
            IsSocketOpen = true;
            // A successful open resets the backoff, so a later failure waits 5 seconds again.
            ConnectionAttempts = 0;

            // With no email to subscribe with, the socket stays open but unsubscribed.
            if (String.IsNullOrEmpty(SyncEmail))
                return;

            var json = JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "event", "subscribe" },
                { "email", SyncEmail }
            });

            Task.Run(() => Socket.Send(json));
        }

        private void OnSocketClose(object sender, CloseEventArgs e)
        {
            // A close the user asked for is only logged; a close of a socket that had opened
            // retries after one second. A close before the socket ever opened starts no retry
            // here, since PerformConnect hands a failed connect to the error handler for the backoff.
            if (UserRequestedDisconnect)
                Log.Debug("SocketManager: Socket disconnected");
            else if (IsSocketOpen)
                ConnectAfterWaiting(1);

            IsSocketOpen = false;
        }

        private void OnSocketError(object sender, ErrorEventArgs e)
        {
            Log.Debug("Sync Manager: Socket error: " + e?.Message);
            // Delay is 5 × (attempts + 1)², capped at 600: attempts 0, 1, 2 give 5, 20 and 45
            // seconds, and from attempt 10 on (5 × 121 = 605) it stays at 600.
            var seconds = ReconnectTimerIntervalStart * Math.Pow(ConnectionAttempts + 1, 2);
            if (seconds >= ReconnectTimerIntervalMax)
                seconds = ReconnectTimerIntervalMax;
            Log.Debug(String.Format("SyncManager: Retrying in {0}", seconds));
            ConnectionAttempts++;
            ConnectAfterWaiting(seconds);
        }

        private void OnSocketMessage(object sender, MessageEventArgs e)
        {
            Log.Debug("SyncManager: Socket received message: " + e.Data);

            // Only the "event" field is read; any event other than "update" is ignored.
            var root = JObject.Parse(e.Data);
            var @event = (string)root["event"];

            if (@event == "update")
                QueueSync();
        }

        private void ConnectAfterWaiting(double seconds)
        {
            ReconnectTimer.Interval = seconds * 1000;
            ReconnectTimer.Start();
        }

        private void PerformConnect()
        {
            // Skipped when already open, so reconnect timers firing after a successful connect do
            // nothing. A refused connect raises only OnClose, so a connect that leaves the socket
            // closed goes to the error handler (with no error details) for the backoff.
            if (Socket.ReadyState != WebSocketState.Open)
            {
                Log.Debug("SyncManager: Connecting");
                // The socket is copied to a local so the task checks the socket it connected, even
                // if Connect replaces Socket meanwhile.
                var socket = Socket;
                Task.Run(() => { socket.Connect(); if (socket.ReadyState != WebSocketState.Open) OnSocketError(socket, null); });
            }
        }

        private void QueueSync()
        {
            // A request during a running sync is deferred rather than dropped; SyncFinished picks
            // it up.
            if (IsSyncing)
                IsSyncQueued = true;
            else
                RunSync(false, false);
        }
    }
}
