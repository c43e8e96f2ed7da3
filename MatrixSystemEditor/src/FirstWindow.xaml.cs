/*
 * Startup window where the user picks a network interface and a language before entering the
 * editor. Interfaces found by MultiNetwork fill NETCombobox, and a trailing "None" entry leads to
 * demo mode. On entry the chosen address is copied into DeviceScaner and CDefine, product name and
 * version are read from Setting.ini, and a MainWindow is shown modally while this window stays
 * hidden. When that dialog closes, the process exits unless backModeSelect has become true.
 * Further helpers probe scanned routers over TCP and listen for UDP multicast, recording the
 * address each path reports.
 */
using CommLibrary;
using Lib.Controls;
using MatrixSystemEditor.common;
using MatrixSystemEditor.Language;
using MultiNetworkInterfaceLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MatrixSystemEditor
{
    /// <summary>
    /// FirstWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FirstWindow  
    {
        /// <summary>
        /// Bound to NETCombobox; its contents are replaced on each interface search result.
        /// </summary>
        ObservableCollection<InterfaceModel> InterfaceModels = new ObservableCollection<InterfaceModel>();
        MultiNetwork multiNetwork = new MultiNetwork();
        /// <summary>
        /// Reset to false before MainWindow is shown and read after its ShowDialog returns; false
        /// at that point exits the process.
        /// </summary>
        public bool backModeSelect = false;  
        /// <summary>
        /// Static, so it is shared by all instances; any change of the load/unload combobox resets
        /// it to false.
        /// </summary>
        public static bool LoadStatus = false;

        /// <summary>
        /// Its scanedIpList drives the size and order of verifyClient; enter releases its sockets
        /// only when it is non-null.
        /// </summary>
        private DeviceScaner devScan;
        /// <summary>
        /// One TCP client per scanned router, at the same index as the router in
        /// devScan.scanedIpList.
        /// </summary>
        private NetCilent[] verifyClient;
        /// <summary>
        /// Set by the TCP connect callback and the UDP receive callback; checkModule compares the
        /// two.
        /// </summary>
        private string tcpIpAddress;
        private string udpIpAddress;

        public FirstWindow()
        {
            this.InitializeComponent();
            this.KeyDown += FirstWindow_KeyDown; 
            this.initialData();
            radioI.IsChecked = !Properties.Settings.Default.IsDante;
            radioIII.IsChecked = Properties.Settings.Default.IsDante;
            this.Loaded += FirstWindow_Loaded;
            multiNetwork.OnStopNetworkInterface += MultiNetwork_OnStopNetworkInterface;
        }

        /// <summary>
        /// Rebuilds the list from the search result and always appends "None" with an empty
        /// Address. With no interfaces found the list is just ["None"], index 0 is selected, and
        /// entering then runs in demo mode.
        /// </summary>
        private void MultiNetwork_OnStopNetworkInterface(List<InterfaceModel> interfaceModels)
        {
            InterfaceModels.Clear();
            foreach (var item in interfaceModels)
            {
                InterfaceModels.Add(item);
            }
            InterfaceModels.Add(new InterfaceModel { Address = "", Name = "None" });
            NETCombobox.ItemsSource = InterfaceModels;
            NETCombobox.SelectedIndex = 0;
        }

        private void FirstWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The stored tag "zh-US" selects item 1 and any other value selects item 0, so the
            // combobox item order must match these tags.
            this.Language.SelectedIndex = Properties.Settings.Default.Language == "zh-US" ? 1 :0;
            loadpreset.SelectedIndex = 1;
            // The combobox is filled later, when MultiNetwork raises OnStopNetworkInterface.
            multiNetwork.SearchNetwork();
        }


        private void NETCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NETCombobox.SelectedItem is InterfaceModel interfaceModel)
            {
                NetworkName.Text = interfaceModel.Name;
                NetworkAdress.Text = interfaceModel.Address;
            }
           
        }
        /// <summary>
        /// The Return key enters directly, without the local-address check that Enter_click
        /// performs.
        /// </summary>
        private void FirstWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                enter();
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            multiNetwork.SearchNetwork();
        }

        private void Enter_click(object sender, RoutedEventArgs e)
        {
            var LocalIPList = IPProces.getLOcalIPAddressList();
            // Entry is refused when no local address exists or the first one equals
            // IPProces.DefaultLocalIP.
            if (LocalIPList == null || LocalIPList.Length < 1 || LocalIPList[0].ToString().Equals(IPProces.DefaultLocalIP))
            {
                MessageBox.Show(LocalizationXamManager.GetString("on_netcard"));
                return;
            }
            Debug.WriteLine("localIP list: " + LocalIPList);
            enter();
        }

        private void enter()
        {
            try
            {
                if (NETCombobox.SelectedItem is InterfaceModel interfaceModel)
                {
                    // The selected address becomes the local address for both scanning and the
                    // rest of the program.
                    DeviceScaner.LocalAddress = interfaceModel.Address;
                    CDefine.LocalAddress = interfaceModel.Address;
                    // The null-conditional makes a null Address count as non-demo: null?.Length is
                    // null, and null == 0 is false. The "None" entry has "", whose length is 0, so
                    // IsDemo becomes true.
                    CDefine.IsDemo = CDefine.LocalAddress?.Length==0;
                }
                backModeSelect = false;
                // Constructing INI first writes default WindowTitle and Version values when they
                // are missing, so the reads below return those defaults rather than "".
                INI ini = new INI(AppDomain.CurrentDomain.BaseDirectory + "Setting.ini");
                // The same value is stored both in CDefine and in the shared matrix data's
                // corporate info.
                CMatrixData.matrixData.corpInfo.ProductVer = CDefine.MatrixVer = ini.IniReadvalue("Setting", "Version");
                CMatrixData.matrixData.corpInfo.ProductName = CDefine.MatrixName = ini.IniReadvalue("Setting", "WindowTitle");
                radioI.IsChecked = true;
                if (radioI.IsChecked.HasValue)
                {
                    if (radioI.IsChecked.Value)
                    {
                        // The mode must be set before MainWindow is created and its socket is
                        // initialised.
                        CMatrixData.setMode(true);
                        MainWindow mainWin = new MainWindow
                        {
                            parentWindow = this,
                            IsDanteEnable = false
                        };
                        mainWin.initialSocket();
                        if (null != this.devScan)
                        {
                            // Releases the scanner's sockets before the main window takes over
                            // networking.
                            this.devScan.clearSocket();
                        }

                        this.Hide();
                        // Blocks until the main window closes; backModeSelect is read only after
                        // it returns.
                        mainWin.ShowDialog();

                        if (backModeSelect == false)
                        {
                            Environment.Exit(0);
                        }

                        // Returning keeps this window alive, hidden or shown again, so the user
                        // can enter again.
                        return;
                    }
                }
                if (radioII.IsChecked.HasValue)
                {
                    if (radioII.IsChecked.Value)
                    {
                        CMatrixData.setMode(true);
                        MainWindow mainWin = new MainWindow
                        {
                            parentWindow = this,
                            IsDanteEnable = false
                        };
                        mainWin.initialSocket();
                        if (null != this.devScan)
                        {
                            this.devScan.clearSocket();
                        }

                        this.Hide();
                        mainWin.ShowDialog();

                        if (backModeSelect == false)
                        {
                            Environment.Exit(0);
                        }

                        return;
                    }
                }
                // Same sequence as above but with setMode(false) and IsDanteEnable set to true.
                CMatrixData.setMode(false);
                MainWindow dante = new MainWindow
                {
                    parentWindow = this,
                    IsDanteEnable = true
                };
                dante.initialSocket();

                try
                {
                    if (null != this.devScan)
                    {
                        this.devScan.clearSocket();
                    }

                    this.Hide();
                    dante.ShowDialog();

                    if (!backModeSelect)
                    {
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written only to debug output, and the user sees no message.
                Debug.WriteLine(ex.ToString());
            }
        }

        private void initialData()
        {
            CMatrixData.shareData();
        }

        /// <summary>
        /// Allocates a new client array sized to the current scan result, then connects each entry
        /// in turn. The 80 ms pause blocks the calling thread, so 10 routers take at least 800 ms.
        /// </summary>
        private void onScanChanged(object sender, RouterInfo rpinfo, EventArgs e)
        {
            int size = this.devScan.scanedIpList.Count;
            this.verifyClient = new NetCilent[size];
            for (int i = 0; i < size; i++)
            {
                this.setVerifyClientConnect(i);
                System.Threading.Thread.Sleep(80);
            }
        }

        /// <summary>
        /// A client is created and subscribed to onVerifyConnected only once per slot; a reused
        /// client is disconnected first. A connection on port 5000 is attempted only when the
        /// router address is longer than one character and shares a subnet with
        /// CDefine.LocalAddress. Socket failures disconnect the client, and any other exception is
        /// ignored.
        /// </summary>
        public void setVerifyClientConnect(int index)
        {
            if (null == verifyClient[index])
            {
                verifyClient[index] = new NetCilent();
                verifyClient[index].onConnectedEvent += this.onVerifyConnected;
            }
            else
            {
                if (verifyClient[index].isConnected())
                {
                    verifyClient[index].disConnect();
                }
            }
            if (index >= 0 && index < this.devScan.scanedIpList.Count)
            {
                string ipAddress = this.devScan.scanedIpList[index].RouterAddr;
                try
                {
                    string localAddress = CDefine.LocalAddress;
                    if (ipAddress.Length > 1 && IPProces.isInSameSubnet(ipAddress, localAddress))
                    {
                        verifyClient[index].connectPort = 5000;
                        verifyClient[index].connect(ipAddress);
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                    if (verifyClient[index] != null && verifyClient[index].isConnected())
                    {
                        verifyClient[index].disConnect();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private void onVerifyConnected(string conIP, EventArgs e)
        {
            tcpIpAddress = conIP;
            MessageBox.Show("Connect ip " + conIP);
        }

        /// <summary>
        /// Warns when the address reported over TCP equals the one received over UDP multicast.
        /// </summary>
        private void checkModule()
        {
            if (!string.IsNullOrEmpty(tcpIpAddress) && tcpIpAddress.Equals(udpIpAddress))
            {
                MessageBox.Show("System Connection Error , The DANTE and LAN can’t be existed in same system");
            }
        }

        private void scanTcp()
        {
            // The device list is emptied even when the scan is skipped because the scanner failed
            // to load.
            CMatrixData.matrixData.ScanDevList.Clear();
            if (!this.devScan.isLoadedFailure)
            {
                this.devScan.startScan();
            }
        }

        private void scanUdp()
        {
            Scanner.NetUdpClient.netUdpClient.ReceiveMulticast();
        }

        private void UdpByteReceive(string ipaddress, byte[] data)
        {
            udpIpAddress = ipaddress;
            MessageBox.Show("Connect ip " + ipaddress);
        }



        /// <summary>
        /// The selected item's Tag, such as "en-US", is saved to settings and applied to both
        /// localization managers.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string tag = ((ComboBoxItem)this.Language.Items[this.Language.SelectedIndex]).Tag.ToString();
            Properties.Settings.Default["Language"] = tag;
            Properties.Settings.Default.Save();
            WPFLocalization.LocalizationManager.UICulture = new CultureInfo(tag);
            LocalizationXamlManager.Language = tag;
        }
        /// <summary>
        /// Closing this window ends the whole process, including any open MainWindow.
        /// </summary>
        private void MetroWindow_Closed(object sender, System.EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Tag 0 stores IsDante false and any other number stores true; the constructor uses this
        /// setting for the initial radio states. A Tag that fails conversion leaves the setting
        /// unchanged.
        /// </summary>
        private void Radio_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            try
            {
                if (Convert.ToInt16(rb.Tag, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    Properties.Settings.Default["IsDante"] = false;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    Properties.Settings.Default["IsDante"] = true;
                    Properties.Settings.Default.Save();
                }
            }
            catch { }
        }

        private void ComboBox_LoadUnloadSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadStatus = false;
        }

    }
}
