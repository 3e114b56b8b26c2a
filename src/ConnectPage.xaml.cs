/*
 * A WPF page where the user picks a service, a country, an optional protocol and a server, then
 * starts a connection. Each combo's SelectionChanged handler fills the next one down, so choosing
 * a service cascades into countries, then protocols or servers. Choices are kept in
 * App.Storage.Service, App.ConnectCountry, App.ConnectProtocol and App.ConnectServer, which the
 * handlers read back to restore an earlier pick before falling back to a random one. The Connect
 * button resolves the server address on a background task and calls ConnectService.Connect.
 * Service events arrive off the UI thread and are marshalled through DispatchHelper.UiInvoke to
 * hide the loading overlay, navigate or show errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using A;

namespace SmartConnection {
    public partial class ConnectPage : UserControl {
        public ConnectPage() {
            InitializeComponent();
        }

        /// <summary>
        /// Lists only services that have at least one stored server, in OrderIndex order, and
        /// preselects the stored service. If none matches, a random service is picked. Either way
        /// the selection fires comboService_SelectionChanged, which builds the rest of the page.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            foreach (ServiceInfo s in App.Storage.Services.OrderBy(item => item.OrderIndex))
                if (App.Storage.Servers.Any(server => server.Service == s.Name)) {
                    ServiceItem i = new ServiceItem(s);
                    this.comboService.Items.Add(i);
                    if (App.Storage.Service != s.Name)
                        continue;
                    this.comboService.SelectedItem = i;
                }
            if (this.comboService.SelectedItem == null)
                this.comboService.SelectedIndex = new Random().Next(0, this.comboService.Items.Count);
        }

        /// <summary>
        /// Each service selection creates a fresh ConnectService with this page's handlers attached
        /// and stores the service as the new default.
        /// </summary>
        private void comboService_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Services service = ((ServiceItem)this.comboService.SelectedItem).Service.Name;
            App.SelectedService = ((ServiceItem)this.comboService.SelectedItem).Service;
            App.ConnectService = new ConnectService(service, true);
            App.ConnectService.OnConnected += this.Service_OnConnected;
            App.ConnectService.OnError += this.Service_OnError;
            App.ConnectService.OnStatusChanged += this.Service_OnStatusChanged;
            App.ConnectService.OnDisconnected += this.Service_OnDisconnected;
            App.ConnectService.OnCanceled += this.ConnectService_OnCanceled;
            App.ConnectService.OnUnexpectedlyDisconnected += this.ConnectService_OnUnexpectedlyDisconnected;
            App.Storage.Service = service;
            this.comboCountry.Items.Clear();
            // Servers are grouped by country, and the country item carries the group size. Within
            // each country, servers are numbered 1..n by ascending ID; for example, IDs 7, 3 and 9
            // get Index 2, 1 and 3.
            foreach (IGrouping<string, Server> c in App.Storage.Servers.Where(server => server.Service == service).GroupBy(server => server.Country)) {
                int index = 1;
                foreach (Server s in App.Storage.Servers.Where(server => server.Country == c.Key && server.Service == App.ConnectService.EName).ToList().OrderBy(server => server.ID)) {
                    s.Index = index;
                    ++index;
                }
                this.comboCountry.Items.Add(new CountryItem(c.Key, c.Count()));
            }
            // Restores the earlier country by code. If it is absent for this service,
            // FirstOrDefault yields null and a random country is selected.
            if (App.ConnectCountry != null)
                this.comboCountry.SelectedItem = this.comboCountry.Items.Cast<CountryItem>().FirstOrDefault(item => item.CountryCode == App.ConnectCountry);
            if (this.comboCountry.SelectedItem == null)
                this.comboCountry.SelectedIndex = new Random().Next(0, this.comboCountry.Items.Count);
        }

        /// <summary>
        /// An unexpected drop is handled the same way as a normal disconnect, by returning to the
        /// home page.
        /// </summary>
        private void ConnectService_OnUnexpectedlyDisconnected(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate { App.Navigate(new HomePage(), true); });
        }

        /// <summary>
        /// Cancelling only removes the loading overlay, so the user stays on this page and can
        /// choose again.
        /// </summary>
        private void ConnectService_OnCanceled(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate { App.Window.HideLoading(); });
        }

        /// <summary>
        /// The combo has no items right after the Clear in comboService_SelectionChanged, when
        /// SelectedItem would be null, so the handler stops there.
        /// </summary>
        private void comboCountry_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!this.comboCountry.HasItems)
                return;
            App.ConnectCountry = ((CountryItem)this.comboCountry.SelectedItem).CountryCode;
            // This country-and-service filter is used only in the no-protocol branch; the protocol
            // branch filters again in RadioProtocol_Checked.
            IEnumerable<Server> servers = App.Storage.Servers.Where(server => server.Country == App.ConnectCountry && server.Service == App.ConnectService.EName);
            this.listProtocol.Children.Clear();
            if (App.ConnectService.HasProtocols) {
                // If the service reports no protocols for this country, no radio buttons or
                // servers are added.
                List<object> protocols = App.ConnectService.GetProtocols(App.ConnectCountry);
                if (protocols.Count > 0) {
                    this.lbl_Protocol.Visible();
                    foreach (object o in protocols) {
                        // Font, style and border brush are looked up as resources by keys from
                        // FN.U.
                        RadioButton radioButton = new RadioButton {
                            Content = o.ToString(),
                            FontFamily = (FontFamily)FindResource(FN.U(8154)),
                            FontSize = 13,
                            Height = 24
                        };
                        radioButton.Margin = new Thickness { Left = 10 };
                        radioButton.Style = (Style)FindResource(FN.U(10044));
                        radioButton.BorderBrush = (Brush)FindResource(FN.U(8129));
                        this.listProtocol.Children.Add(radioButton);
                        // Checked is hooked up before IsChecked is set, so checking the button
                        // here runs RadioProtocol_Checked and fills the server list.
                        radioButton.Checked += this.RadioProtocol_Checked;
                        // A single protocol is always checked; otherwise the one whose text equals
                        // GetDefaultProtocol() is checked.
                        if (protocols.Count == 1)
                            radioButton.IsChecked = true;
                        else if (o.ToString() == App.ConnectService.GetDefaultProtocol().ToString())
                            radioButton.IsChecked = true;
                    }
                }
            } else {
                // Without protocols, the server list shows every server for the country, keeping
                // the Index values set when the service was chosen.
                App.ConnectProtocol = Protocols.None;
                this.lbl_Protocol.Collapse();
                this.comboServer.Items.Clear();
                foreach (Server s in servers)
                    this.comboServer.Items.Add(s);
                if (App.ConnectServer != null)
                    this.comboServer.SelectedItem = App.ConnectServer;
                if (this.comboServer.SelectedItem == null)
                    this.comboServer.SelectedIndex = new Random().Next(0, this.comboServer.Items.Count);
            }
        }

        /// <summary>
        /// Saves the chosen protocol, both as the enum value and as the service's default, so
        /// GetDefaultProtocol picks it next time.
        /// </summary>
        private void RadioProtocol_Checked(object sender, RoutedEventArgs e) {
            string protocol = ((RadioButton)sender).Content.ToString();
            App.ConnectProtocol = protocol.ToEnum<Protocols>();
            App.ConnectService.SetDefaultProtocol(protocol);
            // Keeps only servers whose Protocol contains the chosen text, then renumbers them 1..n
            // in list order, overwriting the per-country numbering.
            IEnumerable<Server> servers = App.Storage.Servers.Where(server => server.Country == App.ConnectCountry && server.Service == App.ConnectService.EName && server.Protocol.Contains(protocol));
            this.comboServer.Items.Clear();
            int index = 1;
            foreach (Server s in servers) {
                s.Index = index;
                this.comboServer.Items.Add(s);
                ++index;
            }
            // The earlier server is restored only if it is in the filtered list; otherwise nothing
            // is selected and a random server is chosen.
            if (App.ConnectServer != null)
                this.comboServer.SelectedItem = App.ConnectServer;
            if (this.comboServer.SelectedItem == null)
                this.comboServer.SelectedIndex = new Random().Next(0, this.comboServer.Items.Count);
        }

        private void comboServer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!this.comboServer.HasItems)
                return;
            App.ConnectServer = (Server)this.comboServer.SelectedItem;
        }

        /// <summary>
        /// The loading overlay is shown first and is hidden later by the OnConnected, OnError or
        /// OnCanceled handlers.
        /// </summary>
        private void btnConnect_Click(object sender, RoutedEventArgs e) {
            App.Window.ShowLoading(FN.U(10079));
            // For these four services, a background thread waits 10 seconds and then shows
            // OpenLink on the UI thread. Because it is a background thread, it does not keep the
            // process alive.
            if (App.ConnectService.EName == Services.OpenVPN || App.ConnectService.EName == Services.VPN || App.ConnectService.EName == Services.OpenConnect || App.ConnectService.EName == Services.Kerio)
                try {
                    new Thread(delegate () {
                        Thread.CurrentThread.IsBackground = true;
                        Thread.Sleep(10000);
                        Application.Current.Dispatcher.Invoke(() => App.Window.OpenLink.Visible());
                    }).Start();
                } catch {}
            // The variable is declared outside the delegate, so the lookup result is captured and
            // written from the background task.
            IPAddress result = null;
            Task.Run(delegate {
                // When the address starts with either prefix, it is parsed as a Uri and only its
                // host is resolved. The original, not the lowercased, address is what gets parsed.
                string input = App.ConnectServer.Address.ToLower();
                if (input.StartsWith(FN.U(13168)) || input.StartsWith(FN.U(13183)))
                    input = new Uri(App.ConnectServer.Address).Host;
                try {
                    // Only the first resolved address is used. A failed lookup leaves result null,
                    // and IpAddress then gets the translated text instead.
                    result = Dns.GetHostAddresses(input)[0];
                } catch {}
                App.ConnectServer.IpAddress = result == null ? FN.U(13200).Tr() : result.ToString();
                // Connect() runs even when resolution failed.
                App.ConnectService.Connect();
            }, delegate { });
        }

        /// <summary>
        /// The error text is shown in a dialog only after the loading overlay is hidden.
        /// </summary>
        private void Service_OnError(object sender, ErrorEventArgs e) {
            DispatchHelper.UiInvoke(delegate {
                App.Window.HideLoading();
                App.ShowErrorDialog(e.ErrorMessage);
            });
        }

        /// <summary>
        /// On success, the page is replaced by ConnectedPage.
        /// </summary>
        private void Service_OnConnected(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate {
                App.Window.HideLoading();
                App.Navigate(new ConnectedPage(), false);
            });
        }

        private void Service_OnDisconnected(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate { App.Navigate(new HomePage(), true); });
        }

        /// <summary>
        /// The Connecting status shows a fixed text; every other status shows its enum name.
        /// </summary>
        private void Service_OnStatusChanged(object sender, LoadingStatusEventArgs e) {
            DispatchHelper.UiInvoke(delegate {
                if (e.Status == LoadingStatus.Connecting)
                    App.Window.LoadingText = FN.U(13215);
                else
                    App.Window.LoadingText = e.Status.ToString();
            });
        }
    }
}
