/*
 * Gathers small static helpers for a WPF connection client: one-line casts from object to concrete
 * types, readers that widen array lengths to nuint, factories for object and jagged byte arrays,
 * type-handle getters and inequality wrappers. Beside them sit static holder fields for a route
 * table, a spinner timer, a proxy, two RAS handles and a byte buffer. These fields have no locking
 * or initializer, so they start null and every caller on any thread shares one value. Three
 * P/Invoke declarations expose the IP Helper routing-table functions, and the later namespaces
 * declare a single-instance interface and the app's status, language, protocol and service enums.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using SmartConnection.Helpers;
using Microsoft.Shell;
namespace SmartConnection.Helpers {
    /// <summary>
    /// Reads Length and widens it to nuint, so the result is never negative; a null array throws
    /// NullReferenceException.
    /// </summary>
    internal sealed class RouteArrayLength {
        internal static nuint Get(SmartConnection.RouteWrapper.Route[] routes) {
return (nuint)routes.Length;
        }
    }
    internal sealed class PointerEquality {
        /// <summary>
        /// With nint being the native integer that IntPtr maps to, this compares the two pointer
        /// values directly, not references.
        /// </summary>
        internal static bool AreEqual(IntPtr left, nint right) {
return left == right;
        }
    }
    internal sealed class RouteTableHolder {
        /// <summary>
        /// Holds no initializer, so it reads null until some caller assigns it, and any caller can
        /// replace it.
        /// </summary>
        internal static object[] Entries;
    }
    internal sealed class IntActionCast {
        internal static Action<int> Cast(object value) {
// A direct cast throws InvalidCastException when the value is a different delegate type, while
// null passes through as null.
return (Action<int>) value;
        }
    }
    internal sealed class JaggedByteArrayFactory {
        internal static byte[][] Create(int length) {
// Only the outer array is allocated, so each inner byte[] slot starts null until filled; a
// negative length throws OverflowException.
return new byte[length][];
        }
    }
    internal sealed class ObjectArrayLength {
        internal static nuint Get(object[] items) {
return (nuint)items.Length;
        }
    }
    internal sealed class StringTypeHandle {
        /// <summary>
        /// Returns the runtime handle for string, which is the same each time it is called.
        /// </summary>
        internal static RuntimeTypeHandle Get() {
return typeof (string).TypeHandle;
        }
    }
    internal sealed class ObjectArrayFactory {
        internal static object[] Create(int length) {
return new object[length];
        }
    }
    internal sealed class LoadingStatusHandlerCast {
        internal static EventHandler<SmartConnection.LoadingStatusEventArgs> Cast(object value) {
return (EventHandler<SmartConnection.LoadingStatusEventArgs>) value;
        }
    }
    internal sealed class SpinnerTimerHolder {
        /// <summary>
        /// Shared timer slot that starts null, so a reader must assign it before starting or
        /// stopping it.
        /// </summary>
        internal static DispatcherTimer Timer;
    }
    internal sealed class ConfigurationErrorCast {
        internal static ConfigurationErrorsException Cast(object value) {
// Uses as, so a value of any other type yields null instead of throwing, unlike the direct casts
// nearby.
return value as ConfigurationErrorsException;
        }
    }
    internal sealed class MainWindowCast {
        internal static SmartConnection.MainWindow Cast(object value) {
return (SmartConnection.MainWindow) value;
        }
    }
    internal sealed class Win7RasHandleHolder {
        internal static DotRasWin7.RasHandle Handle;
    }
    internal sealed class VersionInequality {
        internal static bool AreDifferent(Version left, Version right) {
// Version's != operator compares the version components and accepts null on either side, so two
// nulls count as equal.
return left != right;
        }
    }
    internal sealed class ByteBufferHolder {
        internal static byte[] Data;
    }
    internal sealed class ByteArrayLength {
        internal static nuint Get(byte[] bytes) {
return (nuint)bytes.Length;
        }
    }
    internal sealed class ConnectedPageCast {
        internal static SmartConnection.ConnectedPage Cast(object value) {
// Returns null rather than throwing when the value is not a ConnectedPage.
return value as SmartConnection.ConnectedPage;
        }
    }
    internal sealed class HyperlinkCast {
        internal static Hyperlink Cast(object value) {
return (Hyperlink) value;
        }
    }
    internal sealed class StringInequality {
        internal static bool AreDifferent(string left, string right) {
// String inequality compares characters ordinally and treats two nulls as equal; for example "a"
// against "A" returns true.
return left != right;
        }
    }
    internal sealed class NetworkInterfaceArrayLength {
        internal static nuint Get(NetworkInterface[] interfaces) {
return (nuint)interfaces.Length;
        }
    }
    internal sealed class TransitionControlCast {
        internal static Telerik.Windows.Controls.RadTransitionControl Cast(object value) {
return (Telerik.Windows.Controls.RadTransitionControl) value;
        }
    }
    internal sealed class GridCast {
        internal static Grid Cast(object value) {
return (Grid) value;
        }
    }
    internal sealed class MatchCast {
        internal static Match Cast(object value) {
return (Match) value;
        }
    }
    internal sealed class EventInfoInequality {
        /// <summary>
        /// EventInfo's != operator handles null on either side without throwing.
        /// </summary>
        internal static bool AreDifferent(EventInfo left, EventInfo right) {
return left != right;
        }
    }
    internal sealed class SettingsPageCast {
        internal static SmartConnection.SettingsPage Cast(object value) {
return (SmartConnection.SettingsPage) value;
        }
    }
    internal sealed class CountryItemCast {
        internal static SmartConnection.CountryItem Cast(object value) {
return value as SmartConnection.CountryItem;
        }
    }
    internal sealed class ObjectConcat {
        internal static string Concat(object first, object second, object third) {
// string.Concat with objects turns null into an empty string and calls ToString on the rest, so
// (1, null, "x") gives "1x".
return string.Concat(first, second, third);
        }
    }
    internal sealed class SpinnerCast {
        internal static SmartConnection.DarkSwirlSpinner Cast(object value) {
return (SmartConnection.DarkSwirlSpinner) value;
        }
    }
    internal sealed class StringConcat {
        internal static string Concat(string first, string second, string third) {
// The + operator treats a null operand as empty, so ("a", null, "b") gives "ab".
return first + second + third;
        }
    }
    internal sealed class ProxyHolder {
        /// <summary>
        /// Shared proxy slot that stays null until assigned; readers must check for null.
        /// </summary>
        internal static IWebProxy Proxy;
    }
    internal sealed class MessageDialogCast {
        internal static SmartConnection.MessageDialog Cast(object value) {
return (SmartConnection.MessageDialog) value;
        }
    }
    internal sealed class ServerCast {
        internal static SmartConnection.Server Cast(object value) {
return value as SmartConnection.Server;
        }
    }
    internal sealed class StreamCast {
        internal static Stream Cast(object value) {
// Yields null for anything that is not a Stream, so callers must check before reading.
return value as Stream;
        }
    }
    internal sealed class PasswordBoxCast {
        internal static PasswordBox Cast(object value) {
return (PasswordBox) value;
        }
    }
    internal sealed class NativeIntTypeHandle {
        internal static RuntimeTypeHandle Get() {
return typeof (nint).TypeHandle;
        }
    }
    internal sealed class ServerTypeHandle {
        internal static RuntimeTypeHandle Get() {
return typeof (SmartConnection.Server).TypeHandle;
        }
    }
    internal sealed class IPEndPointCast {
        internal static IPEndPoint Cast(object value) {
return (IPEndPoint) value;
        }
    }
    internal sealed class MenuItemCast {
        internal static MenuItem Cast(object value) {
return (MenuItem) value;
        }
    }
    internal sealed class DrawingBrushCast {
        internal static System.Windows.Media.DrawingBrush Cast(object value) {
return (System.Windows.Media.DrawingBrush) value;
        }
    }
    internal sealed class DisposableCast {
        /// <summary>
        /// Yields null when the value does not implement IDisposable, so a caller can dispose only
        /// after checking.
        /// </summary>
        internal static IDisposable Cast(object value) {
return value as IDisposable;
        }
    }
    internal sealed class Win8RasHandleHolder {
        internal static DotRasWin8.RasHandle Handle;
    }
    internal sealed class RadioButtonCast {
        internal static RadioButton Cast(object value) {
return (RadioButton) value;
        }
    }
    /// <summary>
    /// Members carry only their numeric values; casting an integer that is not listed, such as 4,
    /// gives an unnamed value whose ToString prints the bare number.
    /// </summary>
    internal enum NativeErrorCode {
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code5 = 5,
        Code6 = 6,
        Code7 = 7,
        Code8 = 8,
        Code10 = 10,
        Code11 = 11,
        Code12 = 12,
        Code13 = 13,
        Code14 = 14,
        Code15 = 15,
        Code16 = 16,
        Code17 = 17,
        Code18 = 18,
        Code19 = 19,
        Code20 = 20,
        Code21 = 21,
        Code24 = 24,
        Code28 = 28,
        Code32 = 32,
        Code33 = 33,
        Code34 = 34,
        Code35 = 35,
        Code36 = 36,
        Code70 = 70,
        Code71 = 71,
        Code123 = 123,
        Code124 = 124,
        Code125 = 125,
        Code126 = 126,
        Code127 = 127,
        Code128 = 128,
        Code129 = 129,
        Code130 = 130,
        Code131 = 131,
        Code132 = 132,
        Code133 = 133,
        Code134 = 134,
        Code135 = 135,
        Code136 = 136,
        Code160 = 160,
        Code161 = 161,
        Code162 = 162,
        Code163 = 163,
        Code164 = 164,
        Code165 = 165,
        Code166 = 166,
        Code167 = 167,
        Code168 = 168,
        Code169 = 169,
        Code260 = 260,
        Code261 = 261,
        Code262 = 262,
        Code263 = 263,
        Code273 = 273,
        Code274 = 274,
        Code512 = 512,
        Code513 = 513,
        Code514 = 514,
        Code515 = 515,
        Code516 = 516,
        Code517 = 517,
        Code518 = 518,
        Code519 = 519,
        Code520 = 520,
        Code521 = 521,
        Code522 = 522,
        Code523 = 523,
        Code524 = 524,
        Code525 = 525,
        Code526 = 526,
        Code533 = 533,
        Code561 = 561,
        Code562 = 562,
        Code641 = 641,
        Code642 = 642,
        Code643 = 643,
        Code644 = 644,
        Code645 = 645,
        Code646 = 646,
        Code648 = 648,
        Code656 = 656,
        Code657 = 657,
        Code674 = 674,
        Code798 = 798,
        Code799 = 799,
        Code800 = 800,
        Code801 = 801,
        Code803 = 803,
        Code806 = 806,
        Code1024 = 1024,
        Code2048 = 2048,
        Code32768 = 32768,
    }
    internal static class RouteNativeMethods {
        /// <summary>
        /// Returns a Win32 error code with 0 on success; when the buffer is too small, it writes
        /// the size it needs into size, so callers usually call once to size a buffer and then call
        /// again. Passing true for order asks for a sorted table.
        /// </summary>
        [DllImport("iphlpapi", ExactSpelling = false, EntryPoint = "GetIpForwardTable", CharSet = CharSet.Auto)]
public static extern int GetIpForwardTable(IntPtr forwardTable, ref int size, [MarshalAs(UnmanagedType.Bool)] bool order);
        [DllImport("iphlpapi", ExactSpelling = false, EntryPoint = "CreateIpForwardEntry", CharSet = CharSet.Auto)]
public static extern int CreateIpForwardEntry(IntPtr route);
        [DllImport("iphlpapi", ExactSpelling = false, EntryPoint = "DeleteIpForwardEntry", CharSet = CharSet.Auto)]
public static extern int DeleteIpForwardEntry(IntPtr route);
    }
}
namespace Microsoft.Shell {
    public interface ISingleInstanceApp {
        /// <summary>
        /// Implementers receive an argument list and report through the bool whether they handled
        /// it.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
namespace SmartConnection {
    /// <summary>
    /// None is 0, so a new or default AuthStatus value reads as None until a check assigns a
    /// result.
    /// </summary>
    public enum AuthStatus {
        None = 0,
        OK = 1,
        FirstUse = 2,
        Expired = 3,
        Wrong = 4,
        AuthServerError = 5,
    }
    /// <summary>
    /// Running is 0, so a default or unset DriverStatus reads as Running rather than as an unknown
    /// state.
    /// </summary>
    public enum DriverStatus {
        Running = 0,
        Disabled = 1,
        Stopped = 2,
        NotFound = 3,
    }
    public enum ErrorStatus {
        /// <summary>
        /// Has only the one member, so any other integer cast to it prints as a number.
        /// </summary>
        Custom = 0,
    }
    /// <summary>
    /// None is 0, so a language that was never set reads as None rather than English.
    /// </summary>
    public enum Languages {
        None = 0,
        English = 1,
        Persian = 2,
    }
    /// <summary>
    /// InstallingCisco is 0, so a default LoadingStatus value reads as that status.
    /// </summary>
    public enum LoadingStatus {
        InstallingCisco = 0,
        PreparingToConnect = 1,
        CheckingInternet = 2,
        Disconnecting = 3,
        CheckingProxyServer = 4,
        Connecting = 5,
        CancelingConnection = 6,
    }
    /// <summary>
    /// None is 0 and the explicit values run 1 to 8, so casting a stored integer back gives the
    /// same member only for those numbers.
    /// </summary>
    public enum Protocols {
        None = 0,
        Obfs2 = 1,
        Obfs3 = 2,
        Fte = 3,
        B64 = 4,
        PPTP = 5,
        L2TP = 6,
        TCP = 7,
        UDP = 8,
    }
    /// <summary>
    /// None is 0, so a default Services value means no service has been chosen.
    /// </summary>
    public enum Services {
        None = 0,
        Kerio = 1,
        OpenVPN = 2,
        STunnel = 3,
        VPN = 4,
        OpenConnect = 5,
    }
}
