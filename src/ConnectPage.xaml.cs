using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using A;
using NR = SmartConnection.App;

namespace SmartConnection {
    public partial class ConnectPage : UserControl {
        public ConnectPage() {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Services with no servers are left out of the list.
            foreach (ServiceInfo s in NR.Storage.Services.OrderBy(item => item.OrderIndex))
                if (NR.Storage.Servers.Any(server => server.Service == s.Name)) {
                    ServiceItem i = new ServiceItem(s);
                    int _ = this.comboService.Items.Add(i);
                    if (NR.Storage.Service != s.Name)
                        continue;
                    this.comboService.SelectedItem = i;
                }
            // If no stored service was added, one is picked at random. Next(0, 3) gives 0, 1 or 2.
            if (this.comboService.SelectedItem == null)
                this.comboService.SelectedIndex = new Random().Next(0, this.comboService.Items.Count);
        }

        private void comboService_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            Services service = ((ServiceItem)this.comboService.SelectedItem).Service.Name;
            NR.SelectedService = ((ServiceItem)this.comboService.SelectedItem).Service;
            NR.ConnectService = new ConnectService(service, true);
            NR.ConnectService.OnConnected += this.Service_OnConnected;
            NR.ConnectService.OnError += this.Service_OnError;
            NR.ConnectService.OnStatusChanged += this.Service_OnStatusChanged;
            NR.ConnectService.OnDisconnected += this.Service_OnDisconnected;
            NR.ConnectService.OnCanceled += this.ConnectService_OnCanceled;
            NR.ConnectService.OnUnexpectedlyDisconnected += this.ConnectService_OnUnexpectedlyDisconnected;
            // Stored so the next load preselects this service.
            NR.Storage.Service = service;
            this.comboCountry.Items.Clear();
            foreach (IGrouping<string, Server> c in NR.Storage.Servers.Where(server => server.Service == service).GroupBy(server => server.Country)) {
                int index = 1;
                // Numbers the servers of one country 1, 2, 3 in ID order.
                foreach (Server s in NR.Storage.Servers.Where(server => server.Country == c.Key && server.Service == NR.ConnectService.EName).ToList().OrderBy(server => server.ID)) {
                    s.Index = index;
                    ++index;
                }
                int _ = this.comboCountry.Items.Add(new CountryItem(c.Key, c.Count()));
            }
            if (NR.ConnectCountry != null)
                this.comboCountry.SelectedItem = this.comboCountry.Items.Cast<CountryItem>().FirstOrDefault(item => item.CountryCode == NR.ConnectCountry);
            if (this.comboCountry.SelectedItem == null)
                this.comboCountry.SelectedIndex = new Random().Next(0, this.comboCountry.Items.Count);
        }

        private void ConnectService_OnUnexpectedlyDisconnected(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate { App.Navigate(new HomePage(), true); });
        }

        private void ConnectService_OnCanceled(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate { App.Window.HideLoading(); });
        }

        private void comboCountry_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Items.Clear() in comboService_SelectionChanged raises this with an empty list and no
            // selection, which the cast below cannot handle.
            if (!this.comboCountry.HasItems)
                return;
            NR.ConnectCountry = ((CountryItem)this.comboCountry.SelectedItem).CountryCode;
            IEnumerable<Server> servers = NR.Storage.Servers.Where(server => server.Country == NR.ConnectCountry && server.Service == NR.ConnectService.EName);
            this.listProtocol.Children.Clear();
            // Services with protocols fill the server list from RadioProtocol_Checked, not here.
            if (NR.ConnectService.HasProtocols) {
                List<object> protocols = NR.ConnectService.GetProtocols(NR.ConnectCountry);
                if (protocols.Count > 0) {
                    this.lbl_Protocol.Visible();
                    foreach (object o in protocols) {
                        RadioButton radioButton = new RadioButton {
                            Content = o.ToString(),
                            FontFamily = (FontFamily)FindResource(FN.U(8154)),
                            FontSize = 13,
                            Height = 24
                        };
                        radioButton.Margin = new Thickness { Left = 10 };
                        radioButton.Style = (Style)FindResource(FN.U(10044));
                        radioButton.BorderBrush = (Brush)FindResource(FN.U(8129));
                        RadioButton r = radioButton;
                        int _ = this.listProtocol.Children.Add(r);
                        // The handler is attached before IsChecked is set, so the automatic check
                        // below fills the server list.
                        r.Checked += this.RadioProtocol_Checked;
                        // A single protocol is always checked; otherwise the one whose text equals
                        // GetDefaultProtocol() is checked.
                        if (protocols.Count == 1)
                            r.IsChecked = true;
                        else if (o.ToString() == NR.ConnectService.GetDefaultProtocol().ToString())
                            r.IsChecked = true;
                    }
                }
            } else {
                // Without protocols, every server of the country is listed directly.
                NR.ConnectProtocol = Protocols.None;
                this.lbl_Protocol.Collapse();
                this.comboServer.Items.Clear();
                foreach (Server s in servers)
                    this.comboServer.Items.Add(s);
                // A previous server that is not in the new list leaves SelectedItem null, so the
                // random fallback applies.
                if (NR.ConnectServer != null)
                    this.comboServer.SelectedItem = NR.ConnectServer;
                if (this.comboServer.SelectedItem == null)
                    this.comboServer.SelectedIndex = new Random().Next(0, this.comboServer.Items.Count);
            }
        }

        private void RadioProtocol_Checked(object sender, RoutedEventArgs e) {
            string protocol = ((RadioButton)sender).Content.ToString();
            NR.ConnectProtocol = Extentions.ToEnum<Protocols>(protocol);
            NR.ConnectService.SetDefaultProtocol(protocol);
            // Protocol is matched as a substring of server.Protocol.
            IEnumerable<Server> servers = NR.Storage.Servers.Where(server => server.Country == NR.ConnectCountry && server.Service == NR.ConnectService.EName && server.Protocol.Contains(protocol));
            this.comboServer.Items.Clear();
            // Renumbers from 1 within this filtered list, overriding the per-country numbering.
            // Servers with IDs 4, 9 and 12 that pass the filter become 1, 2, 3.
            int index = 1;
            foreach (Server s in servers) {
                s.Index = index;
                this.comboServer.Items.Add(s);
                ++index;
            }
            if (NR.ConnectServer != null)
                this.comboServer.SelectedItem = NR.ConnectServer;
            if (this.comboServer.SelectedItem == null)
                this.comboServer.SelectedIndex = new Random().Next(0, this.comboServer.Items.Count);
        }

        private void comboServer_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!this.comboServer.HasItems)
                return;
            NR.ConnectServer = (Server)this.comboServer.SelectedItem;
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e) {
            App.Window.ShowLoading(FN.U(10079));
            // For these four services the OpenLink element is shown 10 seconds after Connect is
            // pressed, whatever state the connection is in by then.
            if (NR.ConnectService.EName == Services.OpenVPN || NR.ConnectService.EName == Services.VPN || NR.ConnectService.EName == Services.OpenConnect || NR.ConnectService.EName == Services.Kerio)
                try {
                    new Thread(delegate () {
                        // A background thread does not keep the process alive while it sleeps.
                        Thread.CurrentThread.IsBackground = true;
                        Thread.Sleep(10000);
                        // Visible() changes a UI element, so it goes through the application
                        // Dispatcher.
                        Application.Current.Dispatcher.Invoke((Action)(() => App.Window.OpenLink.Visible()), new object[0]);
                    }).Start();
                } catch {}
            IPAddress result = null;
            Task.Run(delegate {
                // Lowercased only for the prefix test; the Uri is built from the original address
                // and reduced to its host.
                string input = NR.ConnectServer.Address.ToLower();
                if (input.StartsWith(FN.U(13168)) || input.StartsWith(FN.U(13183)))
                    input = new Uri(NR.ConnectServer.Address).Host;
                try {
                    // Only the first resolved address is used. On a failed lookup result stays
                    // null, so the translated text FN.U(13200) is stored instead.
                    result = Dns.GetHostAddresses(input)[0];
                } catch {}
                NR.ConnectServer.IpAddress = result == null ? FN.U(13200).Tr() : result.ToString();
                // Connect() runs even when resolution failed.
                NR.ConnectService.Connect();
            }, delegate { });
        }

        private void Service_OnError(object sender, ErrorEventArgs e) {
            DispatchHelper.UiInvoke(delegate {
                App.Window.HideLoading();
                App.ShowErrorDialog(e.ErrorMessage);
            });
        }

        private void Service_OnConnected(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate {
                App.Window.HideLoading();
                App.Navigate(new ConnectedPage(), false);
            });
        }

        private void Service_OnDisconnected(object sender, EventArgs e) {
            DispatchHelper.UiInvoke(delegate { App.Navigate(new HomePage(), true); });
        }

        private void Service_OnStatusChanged(object sender, LoadingStatusEventArgs e) {
            DispatchHelper.UiInvoke(delegate {
                // Connecting shows a fixed text; any other status shows its enum name.
                if (e.Status == LoadingStatus.Connecting)
                    App.Window.LoadingText = FN.U(13215);
                else
                    App.Window.LoadingText = e.Status.ToString();
            });
        }
    }
}
