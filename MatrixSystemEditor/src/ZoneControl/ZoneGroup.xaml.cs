/*
 * Shows each zone name in a TextBox created by zoneItem, tagged with its index and filled from
 * m_ZoneName. Typing into a focused box encodes the text straight into m_ZoneName and into the RPM
 * model. Clicking a box moves the orange highlight to it and reports its index.
 * copyAllZoneName_fromDataAndUpdate loads names from data into the boxes, and
 * calcAllZoneNameBytes_fromAllItems_toGroups encodes every box back into m_ZoneName.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommLibrary;
using MatrixSystemEditor.common;
using MatrixSystemEditor.commom;

namespace MatrixSystemEditor.ZoneControl
{
    /// <summary>
    /// RPM-200 分区列表: one editable name per zone; clicking a zone selects it (selZoneIndex)
    /// and raises m_ZoneGroupClickEvent.
    /// </summary>
    public partial class ZoneGroup : UserControl
    {
        public delegate void OnZoneGrupSelectEvent(int index, MouseButtonEventArgs e);
        public event OnZoneGrupSelectEvent m_ZoneGroupClickEvent;

        /// <summary> the zone names as bytes, one row per zone, shaped like IORPM200.m_zoneName </summary>
        public byte[][] m_ZoneName = Enumerable.Range(0, IORPM200.MAX_ZONE).Select(i => new byte[IORPM200.LEN_ZONENAME]).ToArray();
        /// <summary>
        /// Starts at 0, so zone 0 is highlighted when its box is created.
        /// </summary>
        private int _selZoneIndex;
        public int selZoneIndex { get { return _selZoneIndex; } }

        public ZoneGroup()
        {
            InitializeComponent();
        }

        /// <summary> shows the first zoneCount zones </summary>
        public void setRowZoneShare(int zoneCount)
        {
            // Calling zoneItem for the highest index creates every missing box below it as well.
            for (int i = 0; i < zoneCount; i++)
            {
                zoneItem(i);
            }
            for (int i = 0; i < zonePanel.Children.Count; i++)
            {
                zonePanel.Children[i].Visibility = i < zoneCount ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void copyAllZoneName_fromDataAndUpdate(byte[][] zoneName)
        {
            // Replaces the array, and each row is cloned so later edits here leave the caller's
            // rows untouched.
            m_ZoneName = new byte[zoneName.Length][];
            for (int i = 0; i < zoneName.Length; i++)
            {
                m_ZoneName[i] = (byte[])zoneName[i].Clone();
                // Only boxes that exist are refreshed; boxes created later take the new names from
                // m_ZoneName inside zoneItem.
                if (i < zonePanel.Children.Count)
                {
                    zoneItem(i).Text = UtilCover.BytesToString(m_ZoneName[i], m_ZoneName[i].Length, true);
                }
            }
        }

        public void calcAllZoneNameBytes_fromAllItems_toGroups()
        {
            for (int i = 0; i < zonePanel.Children.Count && i < m_ZoneName.Length; i++)
            {
                // Each row keeps its current length, so rows loaded from data keep their size.
                m_ZoneName[i] = UtilCover.StringToBytes(zoneItem(i).Text, m_ZoneName[i].Length);
            }
        }

        /// <summary> the name box of zone index, created (with its stored name) when first needed </summary>
        private TextBox zoneItem(int index)
        {
            // Creates boxes in index order up to index, each tagged with the position at which it
            // was added.
            while (zonePanel.Children.Count <= index)
            {
                int i = zonePanel.Children.Count;
                TextBox item = new TextBox { Tag = i, Margin = new Thickness(2), Background = i == _selZoneIndex ? Brushes.Orange : Brushes.White };
                if (i < m_ZoneName.Length)
                {
                    item.Text = UtilCover.BytesToString(m_ZoneName[i], m_ZoneName[i].Length, true);
                }
                item.PreviewMouseLeftButtonDown += zoneItem_PreviewMouseLeftButtonDown;
                item.TextChanged += zoneItem_TextChanged;
                zonePanel.Children.Add(item);
            }
            return (TextBox)zonePanel.Children[index];
        }

        // 输入的分区名即时写入 RPM 数据，同 RPMPage.DeiveName_TextChanged
        private void zoneItem_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox item = (TextBox)sender;
            // Programmatic Text changes, such as loading names, happen without focus and so are
            // not written back to the model.
            if (!item.IsFocused)
            {
                return;
            }
            int i = (int)item.Tag;
            // i must be below MAX_ZONE because the model holds MAX_ZONE name rows.
            m_ZoneName[i] = UtilCover.StringToBytes(item.Text, IORPM200.LEN_ZONENAME);
            m_ZoneName[i].CopyTo(CMatrixData.matrixData.m_RPMCover.m_zoneName[i], 0);
        }

        private void zoneItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The old box is reset before the index moves, so only one box is ever orange.
            zoneItem(_selZoneIndex).Background = Brushes.White;
            _selZoneIndex = (int)((TextBox)sender).Tag;
            zoneItem(_selZoneIndex).Background = Brushes.Orange;
            if (m_ZoneGroupClickEvent != null)
            {
                m_ZoneGroupClickEvent(_selZoneIndex, e);
            }
        }
    }
}
