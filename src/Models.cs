/*
 * Holds the data the program passes around: the login answer with its servers, services and
 * settings, the signed-in profile, list items whose ToString gives their display text, event
 * arguments for errors and loading status, phone book entry templates, and driver records. These
 * types hold values set by their callers, and none of them checks its input.
 */
using System;
using System.Collections.Generic;

namespace SmartConnection
{
    /// <summary>The account server's answer to a login.</summary>
    public class RootObject
    {
        public List<Server> Servers { get; set; }
        public JUserAccount UserAccount { get; set; }
        public AppSettings AppSettings { get; set; }
        public List<ServiceInfo> Services { get; set; }
    }

    public class JUserAccount
    {
        public AuthStatus Status { get; set; }
    }

    /// <summary>The account server's answer to a password change.</summary>
    public class JPasswordResult
    {
        public string Status { get; set; }
    }

    /// <summary>Settings the account server sends with a login; it defines none yet.</summary>
    public class AppSettings
    {
    }

    public class ServiceInfo
    {
        public Services Name { get; set; }
        public int OrderIndex { get; set; }
    }

    public class Server
    {
        public int ID { get; set; }
        public Services Service { get; set; }
        public string Country { get; set; }
        /// <summary>The protocols the server offers, e.g. "PPTP,L2TP".</summary>
        public string Protocol { get; set; }
        public string Address { get; set; }
        public string IpAddress { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// The country comes first, then the server's Index, so Country "DE" with Index 3 reads "DE
        /// - Server 3".
        /// </summary>
        public override string ToString() => $"{Country} - Server {Index}";
    }

    public class ServiceItem
    {
        public ServiceItem(ServiceInfo service) { Service = service; }
        public ServiceInfo Service { get; }
        /// <summary>
        /// Shows the member name of the Services enum value, so the list text follows that enum's
        /// names.
        /// </summary>
        public override string ToString() => Service.Name.ToString();
    }

    public class CountryItem
    {
        public CountryItem(string countryCode, int count)
        {
            CountryCode = countryCode;
            Count = count;
        }
        public string CountryCode { get; }
        public int Count { get; }
        /// <summary>
        /// A CountryCode of "US" with Count 4 gives "US (4)".
        /// </summary>
        public override string ToString() => $"{CountryCode} ({Count})";
    }

    /// <summary>The signed-in user: the credentials and the store they are kept in.</summary>
    public class Profile
    {
        public Profile(string username, string password, Storage storage)
        {
            Username = username;
            Password = password;
            Storage = storage;
        }
        /// <summary>
        /// Unlike Storage, the credentials can be replaced after construction.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
        public Storage Storage { get; }
    }

    public static class VPN
    {
        public enum Protocols { PPTP, L2TP }

        /// <summary>Phone book entry templates; VPNXP puts the section header in place of "%%".</summary>
        public const string EntryPPTP = "%%\r\nType=2\r\nVpnStrategy=1\r\nDataEncryption=1\r\nDevice=WAN Miniport (PPTP)\r\nPhoneNumber=\r\nRedialOnLinkFailure=0";
        /// <summary>
        /// Same layout as EntryPPTP, but with a different VpnStrategy value, the L2TP device and an
        /// added UsePreSharedKey line.
        /// </summary>
        public const string EntryL2TP = "%%\r\nType=2\r\nVpnStrategy=3\r\nDataEncryption=1\r\nDevice=WAN Miniport (L2TP)\r\nPhoneNumber=\r\nRedialOnLinkFailure=0\r\nUsePreSharedKey=0";
    }

    public static class OpenVPN
    {
        public enum Protocols { TCP, UDP }
    }

    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction, so handlers can read them but not change them.
        /// </summary>
        public ErrorEventArgs(ErrorStatus status, string errorMessage)
        {
            Status = status;
            ErrorMessage = errorMessage;
        }
        public ErrorStatus Status { get; }
        public string ErrorMessage { get; }
    }

    public class LoadingStatusEventArgs : EventArgs
    {
        public LoadingStatusEventArgs(LoadingStatus status) { Status = status; }
        public LoadingStatus Status { get; }
    }

    public class RouteWrapper
    {
        public class Route
        {
        }
    }

    public class Driver
    {
        /// <summary>
        /// HardwareId is fixed here, and Nodes starts as an empty list that is get-only, so it is
        /// never null and is only ever filled.
        /// </summary>
        public Driver(string hardwareId) { HardwareId = hardwareId; }
        public string HardwareId { get; }
        public string Name { get; set; }
        public List<DriverNode> Nodes { get; } = new List<DriverNode>();
    }

    public class DriverNode
    {
        public string InfFile { get; set; }
        public string InfSection { get; set; }
        public string DriverDescription { get; set; }
        public string ManufacturerName { get; set; }
        public string ProviderName { get; set; }
        public string DriverDate { get; set; }
        /// <summary>
        /// Held as a System.Version, so versions compare component by component rather than as
        /// text.
        /// </summary>
        public Version DriverVersion { get; set; }
        public string DriverNodeFlags { get; set; }
    }
}
