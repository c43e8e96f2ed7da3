/*
 * Keeps one check box per device, created on demand and indexed by Tag, mirroring
 * m_singleZoneByte. A click writes 0 or 1 into that byte and passes the whole array to
 * m_OnPageZoneClickEvent. refreshAllSingPorts pushes the array back into the boxes after the owner
 * changes its contents.
 */
using System.Windows;
using System.Windows.Controls;

namespace MatrixSystemEditor.ZoneControl
{
    /// <summary>
    /// RPM-200 分区设备: one check box per A8 device for the selected zone; byte i of
    /// m_singleZoneByte is 1 when device i belongs to the zone.
    /// </summary>
    public partial class RowZoneUnit : UserControl
    {
        public delegate void OnPageZoneClickEvent(int devindex, byte[] mdata, RoutedEventArgs e);
        public event OnPageZoneClickEvent m_OnPageZoneClickEvent;

        public byte[] m_singleZoneByte = new byte[commom.IORPM200.LEN_ZONE];

        public RowZoneUnit()
        {
            InitializeComponent();
        }

        public void setDeviceCount(int count)
        {
            // Boxes are only ever added, never removed; extra boxes are collapsed, so a larger
            // count later shows them again.
            while (portPanel.Children.Count < count)
            {
                // The Tag is the child count before the add, which is also the box's index and its
                // byte in m_singleZoneByte.
                CheckBox port = new CheckBox { Tag = portPanel.Children.Count, Margin = new Thickness(2) };
                port.Click += port_Click;
                portPanel.Children.Add(port);
            }
            for (int i = 0; i < portPanel.Children.Count; i++)
            {
                portPanel.Children[i].Visibility = i < count ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void setDeviceNameAndDeviceID(string[] names, string[] ids, int count)
        {
            // names and ids must hold at least count entries, and count must not exceed the number
            // of boxes already created.
            for (int i = 0; i < count; i++)
            {
                ((CheckBox)portPanel.Children[i]).Content = names[i] + " (" + ids[i] + ")";
            }
        }

        public void refreshAllSingPorts()
        {
            // Covers hidden boxes too, so the number of boxes must stay within LEN_ZONE bytes.
            for (int i = 0; i < portPanel.Children.Count; i++)
            {
                ((CheckBox)portPanel.Children[i]).IsChecked = m_singleZoneByte[i] != 0;
            }
        }

        private void port_Click(object sender, RoutedEventArgs e)
        {
            CheckBox port = (CheckBox)sender;
            int devindex = (int)port.Tag;
            m_singleZoneByte[devindex] = (byte)(port.IsChecked == true ? 1 : 0);
            if (m_OnPageZoneClickEvent != null)
            {
                // The shared array itself is passed, so the handler sees later clicks in it unless
                // it copies it.
                m_OnPageZoneClickEvent(devindex, m_singleZoneByte, e);
            }
        }
    }
}
