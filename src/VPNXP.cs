/*
 * Drives Windows RAS VPN connections (PPTP or L2TP) through DotRas for the server chosen in App.
 * Connect hangs up this app's earlier connections, rewrites a phonebook file from a protocol
 * template and configures the entry. It then dials asynchronously and attaches a connection
 * watcher to the dial handle. Dial failures and cancellation are reported from
 * Dialer_DialCompleted, while successful connection and later drops come from the watcher.
 * IsDisconnectRequested is set by Disconnect and cleared by Connect, and it decides whether a drop
 * is reported as Disconnected or as OnUnexpectedlyDisconnected.
 */
using DotRas;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;

namespace SmartConnection
{
    public class VPNXP
    {
        public event EventHandler<LoadingStatusEventArgs> OnStatusChanged;
        public event EventHandler OnConnected;
        public event EventHandler OnDisconnected;
        public event EventHandler OnCanceled;
        public event EventHandler OnUnexpectedlyDisconnected;
        public event EventHandler<ErrorEventArgs> OnError;
        private RasDialer Dialer { get; set; }
        private RasPhoneBook Phonebook { get; set; }
        private RasHandle Handle { get; set; }
        /// <summary>
        /// Static, so one watcher is shared across all VPNXP instances and each Connect replaces
        /// it.
        /// </summary>
        private static RasConnectionWatcher _watcher { get; set; }
        private Server ConnectServer { get; set; }
        public static VPN.Protocols DefaultProtocol { get => App.Storage.VPN_Protocol; set => App.Storage.VPN_Protocol = value; }
        /// <summary>
        /// Used for the phonebook file name and the entry's section header.
        /// </summary>
        public static string EntryName = App.Name;
        private bool IsDisconnectRequested { get; set; } = false;
        private string EntryPath => Path.Combine(App.Dir, $"{EntryName}.pbk");
        public static bool IsTunnelingService => false;
        public void Connect()
        {
            IsDisconnectRequested = false;
            ConnectServer = App.ConnectServer;
            // The shared protocol value is converted to VPN.Protocols through its name.
            VPN.Protocols VPN_Protocol = App.ConnectProtocol.ToString().ToEnum<VPN.Protocols>();
            // Existing connections of this app are hung up and the old phonebook file deleted
            // before a fresh one is written.
            HangUp();
            RemoveEntry();
            string Path = EntryPath;
            StreamWriter Writer = new StreamWriter(Path);
            string Entry = string.Empty;
            if (VPN_Protocol == VPN.Protocols.PPTP)
            {
                Entry = VPN.EntryPPTP;
            }
            else if (VPN_Protocol == VPN.Protocols.L2TP)
            {
                Entry = VPN.EntryL2TP;
            }
            // The template's "%%" placeholder becomes the section header "[EntryName]", which
            // names the entry inside the phonebook.
            Entry = Entry.Replace("%%", $"[{EntryName}]");
            Writer.WriteLine(Entry);
            Writer.Close();
            Phonebook = new RasPhoneBook();
            Phonebook.EnableFileWatcher = true;
            try
            {
                Phonebook.Open(Path);
            }
            catch (Exception ex)
            {
                Error(ex.Message);
                return;
            }
            if (Phonebook == null)
            {
                Error("Could not open Phonebook");
                return;
            }
            // Picks the first VPN device whose name contains the protocol name, ignoring case;
            // First throws if there is none.
            RasDevice rasDevice = RasDevice.GetDevices().Where<RasDevice>(x => x.DeviceType == RasDeviceType.Vpn).Where<RasDevice>(x => x.Name.ToLower().Contains(VPN_Protocol.ToString().ToLower())).First<RasDevice>();
            RasEntry rasEntry = Phonebook.Entries.FirstOrDefault<RasEntry>(x => x.Name.Contains(App.Name));
            rasEntry.EntryType = RasEntryType.Vpn;
            rasEntry.PhoneNumber = ConnectServer.Address;
            rasEntry.Device = rasDevice;
            switch (VPN_Protocol)
            {
                case VPN.Protocols.PPTP:
                    {
                        rasEntry.VpnStrategy = RasVpnStrategy.PptpOnly;
                        rasEntry.EncryptionType = RasEncryptionType.Optional;
                        break;
                    }
                case VPN.Protocols.L2TP:
                    {
                        rasEntry.VpnStrategy = RasVpnStrategy.L2tpOnly;
                        rasEntry.EncryptionType = RasEncryptionType.Optional;
                        rasEntry.Options.UsePreSharedKey = true;
                        // The L2TP entry is set to authenticate with a pre-shared key stored
                        // through UpdateCredentials.
                        rasEntry.UpdateCredentials(RasPreSharedKey.Client, "SmartConnection");
                        break;
                    }
            }
            rasEntry.Options.ReconnectIfDropped = true;
            try
            {
                // Update saves the changes into the phonebook; a failure is reported through
                // OnError and the dial is not started.
                rasEntry.Update();
            }
            catch (Exception ex2)
            {
                Error(ex2.Message);
                return;
            }
            Dialer = new RasDialer();
            Dialer.DialCompleted += Dialer_DialCompleted;
            Dialer.StateChanged += Dialer_StateChanged;
            Dialer.EntryName = rasEntry.Name;
            Dialer.Credentials = new NetworkCredential(App.Storage.Username, App.Storage.Password);
            Dialer.PhoneBookPath = Phonebook.Path;
            // Timeout is in milliseconds: 40000 gives the dial 40 seconds before DialCompleted
            // reports TimedOut.
            Dialer.Timeout = 40000;
            Handle = Dialer.DialAsync();
            // The watcher is attached right after DialAsync because it needs the returned handle
            // to track this connection.
            NotifyAfterConnected();
            NotifyLoadingStatus(LoadingStatus.Connecting);
        }
        private void RemoveEntry()
        {
            try
            {
                File.Delete(EntryPath);
            }
            catch { }
        }
        public void Error(ErrorStatus Status)
        {
            OnError?.Invoke(this, new ErrorEventArgs(Status, string.Empty));
        }
        public void Error(string Message)
        {
            OnError?.Invoke(this, new ErrorEventArgs(ErrorStatus.Custom, Message));
        }
        public void Connected()
        {
            OnConnected?.Invoke(this, EventArgs.Empty);
        }
        public void Disconnected()
        {
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// With no dialer yet, cancellation is reported at once; with an idle dialer nothing
        /// happens; otherwise DialAsyncCancel ends the dial and DialCompleted reports the result.
        /// </summary>
        public void CancelConnection()
        {
            try
            {
                if (Dialer == null)
                {
                    Canceled();
                    Dispose();
                    return;
                }
                if (Dialer.IsBusy == false)
                {
                    return;
                }
                Dialer.DialAsyncCancel();
            }
            catch { }
        }
        public void Canceled()
        {
            OnCanceled?.Invoke(this, EventArgs.Empty);
        }
        private void NotifyLoadingStatus(LoadingStatus Status)
        {
            OnStatusChanged?.Invoke(this, new LoadingStatusEventArgs(Status));
        }
        /// <summary>
        /// Hangs up only the active connections whose entry name contains App.Name; errors are
        /// swallowed.
        /// </summary>
        public void HangUp()
        {
            try
            {
                //find and disconnect custom connections
                ((from U in RasConnection.GetActiveConnections()
                  where U.EntryName.Contains(App.Name)
                  select U).ToList<RasConnection>()).ForEach(delegate (RasConnection U)
                  {
                      U?.HangUp();
                  });
            }
            catch { }
        }
        public void Disconnect()
        {
            // The flag is set before hanging up so the watcher's Disconnected handler treats the
            // drop as requested.
            IsDisconnectRequested = true;
            HangUp();
        }
        /// <summary>
        /// Unlike HangUp, this hangs up every active RAS connection, including ones not created by
        /// this app.
        /// </summary>
        public void ForceDisconnect()
        {
            //disconnect active connections
            try
            {
                RasConnection.GetActiveConnections().ToList<RasConnection>().ForEach(delegate (RasConnection U)
                {
                    U?.HangUp();
                });
            }
            catch { }
        }
        private void Dialer_StateChanged(object sender, StateChangedEventArgs e)
        {
            Console.WriteLine(e.State.ToString());
        }
        /// <summary>
        /// Checks run in order: timeout, dial error, failure without cancellation, then
        /// cancellation. A successful dial raises nothing here because OnConnected comes from the
        /// watcher.
        /// </summary>
        private void Dialer_DialCompleted(object sender, DialCompletedEventArgs e)
        {
            if (e.TimedOut)
            {
                Dispose();
                Error("Connection timed out");
                return;
            }
            if (e.Error != null)
            {
                Dispose();
                RasDialException RasException = (RasDialException)e.Error;
                // Error code 1231 is reported with a fixed cancel message instead of the exception
                // text.
                if (RasException.ErrorCode == 1231)
                {
                    Error("Connection attempt canceled");
                    return;
                }
                Error(RasException.Message);
                return;
            }
            if (!e.Connected)
            {
                if (!e.Cancelled)
                {
                    Dispose();
                    Error("Connection failed");
                    return;
                }
            }
            if (e.Cancelled)
            {
                Canceled();
            }
        }
        private void NotifyAfterConnected()
        {
            _watcher = new RasConnectionWatcher();
            _watcher.Connected += _watcher_Connected;
            _watcher.Disconnected += _watcher_Disconnected;
            _watcher.Handle = Handle;
            _watcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// Releases the phonebook, dialer and shared watcher; the watcher is detached from the
        /// handle and stops raising events, but the fields keep their references.
        /// </summary>
        public void Dispose()
        {
            Phonebook?.Dispose();
            Dialer?.Dispose();
            if (_watcher == null)
                return;
            _watcher.Handle = null;
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
        }
        private void _watcher_Connected(object sender, RasConnectionEventArgs e)
        {
            Connected();
        }
        /// <summary>
        /// Requested drops raise Disconnected through a call delayed by 5000 ms; any other drop
        /// raises OnUnexpectedlyDisconnected with a null sender.
        /// </summary>
        private void _watcher_Disconnected(object sender, RasConnectionEventArgs e)
        {
            Dispose();
            if (IsDisconnectRequested == true)
            {
                Task.Delay(5000, Disconnected);
                return;
            }
            OnUnexpectedlyDisconnected?.Invoke(null, EventArgs.Empty);
        }
    }
}
