using System;
using System.Collections.Generic;
using System.Linq;
using SmartConnection;

namespace A
{
    /// <summary>
    /// The connect service of one VPN service: its protocols and stored default protocol, and the
    /// connection attempt, whose connector's events it raises again as its own.
    /// </summary>
    class ConnectService
    {
        /// <summary>Connected.</summary>
        public event EventHandler OnConnected;
        /// <summary>An error ended the attempt.</summary>
        public event EventHandler<ErrorEventArgs> OnError;
        /// <summary>The attempt's status changed.</summary>
        public event EventHandler<LoadingStatusEventArgs> OnStatusChanged;
        /// <summary>Disconnected on request.</summary>
        public event EventHandler OnDisconnected;
        /// <summary>The attempt was cancelled.</summary>
        public event EventHandler OnCanceled;
        /// <summary>The connection dropped without a request.</summary>
        public event EventHandler OnUnexpectedlyDisconnected;

        VPNXP vpn;

        public ConnectService(Services service, bool flag)
        {
            EName = service;
        }

        public Services EName { get; }

        public bool HasProtocols => EName == Services.VPN || EName == Services.OpenVPN;

        /// <summary>The service's protocols that a server of this service in the country offers.</summary>
        public List<object> GetProtocols(string country)
        {
            List<Server> servers = App.Storage.Servers.Where(s => s.Service == EName && s.Country == country).ToList();
            Array protocols = EName == Services.VPN ? Enum.GetValues(typeof(VPN.Protocols)) : Enum.GetValues(typeof(OpenVPN.Protocols));
            return protocols.Cast<object>().Where(p => servers.Any(s => s.Protocol.Contains(p.ToString()))).ToList();
        }

        /// <summary>The stored default protocol.</summary>
        public object GetDefaultProtocol() => EName == Services.VPN ? (object)VPNXP.DefaultProtocol : App.Storage.OpenVPN_Protocol;

        /// <summary>Stores protocol as the default.</summary>
        public void SetDefaultProtocol(string protocol)
        {
            if (EName == Services.VPN)
                VPNXP.DefaultProtocol = protocol.ToEnum<VPN.Protocols>();
            else
                App.Storage.OpenVPN_Protocol = protocol.ToEnum<OpenVPN.Protocols>();
        }

        /// <summary>Starts a connection attempt to App.ConnectServer.</summary>
        public void Connect()
        {
            if (EName != Services.VPN)
            {
                OnError?.Invoke(this, new ErrorEventArgs(ErrorStatus.Custom, $"No connector for {EName} is available."));
                return;
            }
            vpn = new VPNXP();
            vpn.OnConnected += (s, e) => OnConnected?.Invoke(this, e);
            vpn.OnError += (s, e) => OnError?.Invoke(this, e);
            vpn.OnStatusChanged += (s, e) => OnStatusChanged?.Invoke(this, e);
            vpn.OnDisconnected += (s, e) => OnDisconnected?.Invoke(this, e);
            vpn.OnCanceled += (s, e) => OnCanceled?.Invoke(this, e);
            vpn.OnUnexpectedlyDisconnected += (s, e) => OnUnexpectedlyDisconnected?.Invoke(this, e);
            vpn.Connect();
        }

        public void Cancel() => vpn?.CancelConnection();

        public void Disconnect() => vpn?.Disconnect();
    }
}
