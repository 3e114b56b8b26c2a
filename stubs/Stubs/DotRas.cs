// Stand-in for the DotRas library over Windows' Remote Access Service (RAS), which is neither served
// nor present off Windows. It keeps the phone book in the .pbk file VPNXP writes, offers one VPN
// device each for PPTP and L2TP, and dials in memory: a dial walks through its states on a
// background thread and reports the connection to the watchers of its handle. Nothing goes on the
// network.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace DotRas
{
    public enum RasDeviceType { Vpn }
    public enum RasEntryType { Vpn = 2 }
    public enum RasVpnStrategy { PptpOnly = 1, L2tpOnly = 3 }
    public enum RasEncryptionType { Optional = 1 }
    public enum RasPreSharedKey { Client }
    public enum RasConnectionState { OpenPort, PortOpened, ConnectDevice, DeviceConnected, Authenticate, Authenticated, Connected }

    /// <summary>
    /// Empty in this stub. DotRas' handle wraps the handle Windows gives a dial, while here a
    /// watcher matches a connection only by holding the same object.
    /// </summary>
    public class RasHandle
    {
    }

    public class RasDevice
    {
        public string Name { get; private set; }
        public RasDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Builds the same two devices on every call; DotRas asks Windows which RAS devices the
        /// machine has.
        /// </summary>
        public static ReadOnlyCollection<RasDevice> GetDevices()
        {
            return new ReadOnlyCollection<RasDevice>(new[] {
                new RasDevice { Name = "WAN Miniport (PPTP)", DeviceType = RasDeviceType.Vpn },
                new RasDevice { Name = "WAN Miniport (L2TP)", DeviceType = RasDeviceType.Vpn },
            });
        }
    }

    public class RasEntryOptions
    {
        readonly Dictionary<string, string> values;
        internal RasEntryOptions(Dictionary<string, string> values) { this.values = values; }
        public bool UsePreSharedKey { get => values.TryGetValue("UsePreSharedKey", out var v) && v == "1"; set => values["UsePreSharedKey"] = value ? "1" : "0"; }
        public bool ReconnectIfDropped { get => values.TryGetValue("RedialOnLinkFailure", out var v) && v == "1"; set => values["RedialOnLinkFailure"] = value ? "1" : "0"; }
    }

    /// <summary>One [section] of a .pbk file; its key=value lines are kept in order.</summary>
    public class RasEntry
    {
        static readonly Dictionary<string, string> PreSharedKeys = new Dictionary<string, string>();
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        readonly string path;

        internal RasEntry(string name, string path)
        {
            Name = name;
            this.path = path;
            Options = new RasEntryOptions(values);
        }

        public string Name { get; }
        public RasEntryOptions Options { get; }
        public RasEntryType EntryType { get => (RasEntryType)Number("Type"); set => values["Type"] = ((int)value).ToString(); }
        public RasVpnStrategy VpnStrategy { get => (RasVpnStrategy)Number("VpnStrategy"); set => values["VpnStrategy"] = ((int)value).ToString(); }
        public RasEncryptionType EncryptionType { get => (RasEncryptionType)Number("DataEncryption"); set => values["DataEncryption"] = ((int)value).ToString(); }
        public string PhoneNumber { get => Text("PhoneNumber"); set => values["PhoneNumber"] = value; }
        public RasDevice Device { get => RasDevice.GetDevices().FirstOrDefault(d => d.Name == Text("Device")); set => values["Device"] = value.Name; }
        internal string PreSharedKey => PreSharedKeys.TryGetValue(Name, out var key) ? key : null;

        int Number(string key) => int.TryParse(Text(key), out int n) ? n : 0;
        string Text(string key) => values.TryGetValue(key, out var v) ? v : "";

        /// <summary>Like RAS, keeps the key in the credential store, not in the phone book.</summary>
        public bool UpdateCredentials(RasPreSharedKey kind, string key)
        {
            lock (PreSharedKeys)
                PreSharedKeys[Name] = key;
            return true;
        }

        /// <summary>Writes this entry back into its phone book file, in place of the stored one.</summary>
        public bool Update()
        {
            List<RasEntry> entries = RasPhoneBook.Read(path);
            int i = entries.FindIndex(e => e.Name == Name);
            if (i < 0)
                entries.Add(this);
            else
                entries[i] = this;
            File.WriteAllLines(path, entries.SelectMany(e => new[] { $"[{e.Name}]" }.Concat(e.values.Select(v => $"{v.Key}={v.Value}"))));
            return true;
        }

        internal void Set(string line)
        {
            int i = line.IndexOf('=');
            if (i > 0)
                values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
        }
    }

    public class RasPhoneBook : IDisposable
    {
        /// <summary>
        /// Stored but never read here. In DotRas, turning it on makes the phone book follow outside
        /// changes to its file.
        /// </summary>
        public bool EnableFileWatcher { get; set; }
        public string Path { get; private set; }
        public ReadOnlyCollection<RasEntry> Entries { get; private set; }

        public void Open(string phoneBookPath)
        {
            Entries = new ReadOnlyCollection<RasEntry>(Read(phoneBookPath));
            Path = phoneBookPath;
        }

        internal static List<RasEntry> Read(string path)
        {
            var entries = new List<RasEntry>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    entries.Add(new RasEntry(line.Substring(1, line.Length - 2), path));
                else if (entries.Count > 0)
                    entries[entries.Count - 1].Set(line);
            }
            return entries;
        }

        public void Dispose()
        {
            Entries = null;
        }
    }

    public class RasDialException : Exception
    {
        public RasDialException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public int ErrorCode { get; }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(RasConnectionState state) { State = state; }
        public RasConnectionState State { get; }
    }

    public class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        public DialCompletedEventArgs(Exception error, bool cancelled, bool timedOut, bool connected) : base(error, cancelled, null)
        {
            TimedOut = timedOut;
            Connected = connected;
        }
        public bool TimedOut { get; }
        public bool Connected { get; }
    }

    public class RasDialer : IDisposable
    {
        /// <summary>
        /// How long each dial step takes, in milliseconds: a whole dial takes 16 s, so the cancel
        /// link, which ConnectPage shows after 10 s, can be used.
        /// </summary>
        const int StepTime = 2000;
        volatile bool cancelRequested;

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;
        public string EntryName { get; set; }
        public NetworkCredential Credentials { get; set; }
        public string PhoneBookPath { get; set; }
        public int Timeout { get; set; }
        public bool IsBusy { get; private set; }

        public RasHandle DialAsync()
        {
            var handle = new RasHandle();
            IsBusy = true;
            cancelRequested = false;
            new Thread(() => Dial(handle)) { IsBackground = true }.Start();
            return handle;
        }

        public void DialAsyncCancel()
        {
            cancelRequested = true;
        }

        void Dial(RasHandle handle)
        {
            Stopwatch clock = Stopwatch.StartNew();
            Thread.Sleep(StepTime);
            RasEntry entry = RasPhoneBook.Read(PhoneBookPath).FirstOrDefault(e => e.Name == EntryName);
            Exception error = null;
            // Only these three checks can fail a dial here; DotRas reports whatever error Windows'
            // dial returns, such as a refusal from the server.
            if (entry == null || entry.Device == null || entry.PhoneNumber == "")
                error = new RasDialException(623, "The phone book entry for this connection could not be found or is incomplete.");
            else if (entry.Options.UsePreSharedKey && string.IsNullOrEmpty(entry.PreSharedKey))
                error = new RasDialException(789, "The L2TP connection attempt failed: no pre-shared key is set.");
            else if (string.IsNullOrEmpty(Credentials?.UserName))
                error = new RasDialException(691, "Access was denied because the username and/or password was invalid.");
            bool timedOut = false;
            foreach (RasConnectionState state in Enum.GetValues(typeof(RasConnectionState)))
            {
                timedOut = clock.ElapsedMilliseconds > Timeout;
                if (error != null || cancelRequested || timedOut)
                    break;
                StateChanged?.Invoke(this, new StateChangedEventArgs(state));
                Thread.Sleep(StepTime);
            }
            bool connected = error == null && !cancelRequested && !timedOut;
            RasConnection connection = connected ? RasConnection.Add(EntryName, handle) : null;
            IsBusy = false;
            DialCompleted?.Invoke(this, new DialCompletedEventArgs(error, cancelRequested && error == null, timedOut, connected));
            if (connection != null)
                RasConnectionWatcher.Raise(handle, true);
        }

        public void Dispose()
        {
            cancelRequested = true;
        }
    }

    public class RasConnection
    {
        static readonly List<RasConnection> Active = new List<RasConnection>();

        public string EntryName { get; private set; }
        internal RasHandle Handle { get; private set; }

        internal static RasConnection Add(string entryName, RasHandle handle)
        {
            var connection = new RasConnection { EntryName = entryName, Handle = handle };
            lock (Active)
                Active.Add(connection);
            return connection;
        }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            lock (Active)
                return Active.ToList().AsReadOnly();
        }

        /// <summary>
        /// Only drops the connection from the in-memory list and tells its watchers; DotRas asks
        /// Windows to hang up the line.
        /// </summary>
        public void HangUp()
        {
            bool removed;
            lock (Active)
                removed = Active.Remove(this);
            if (removed)
                RasConnectionWatcher.Raise(Handle, false);
        }
    }

    public class RasConnectionEventArgs : EventArgs
    {
    }

    public class RasConnectionWatcher : IDisposable
    {
        static readonly List<RasConnectionWatcher> Watching = new List<RasConnectionWatcher>();
        bool enabled;

        public event EventHandler<RasConnectionEventArgs> Connected;
        public event EventHandler<RasConnectionEventArgs> Disconnected;
        public RasHandle Handle { get; set; }

        public bool EnableRaisingEvents
        {
            get => enabled;
            set
            {
                enabled = value;
                lock (Watching)
                {
                    Watching.Remove(this);
                    if (value)
                        Watching.Add(this);
                }
            }
        }

        /// <summary>Raises Connected or Disconnected on every enabled watcher of the handle.</summary>
        internal static void Raise(RasHandle handle, bool connected)
        {
            List<RasConnectionWatcher> watchers;
            lock (Watching)
                watchers = Watching.Where(w => w.Handle == handle).ToList();
            foreach (RasConnectionWatcher w in watchers)
                (connected ? w.Connected : w.Disconnected)?.Invoke(w, new RasConnectionEventArgs());
        }

        public void Dispose()
        {
            EnableRaisingEvents = false;
        }
    }
}

namespace DotRasWin7
{
    /// <summary>Stand-in for the handle type of DotRas' Windows 7 build.</summary>
    public class RasHandle
    {
    }
}

namespace DotRasWin8
{
    /// <summary>Stand-in for the handle type of DotRas' Windows 8 build.</summary>
    public class RasHandle
    {
    }
}
