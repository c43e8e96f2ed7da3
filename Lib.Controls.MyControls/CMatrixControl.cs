/*
 * Builds a clickable crosspoint grid in code and keeps its state in m_matrixOnOff, indexed
 * [row][column]. The grid is 21 by 21: row 0 holds the input name boxes, column 0 holds the output
 * name boxes, and cell [r][c] sits at grid row r+1, column c+1. A click toggles the cell's byte,
 * repaints every cell through refreshControl and then raises onMatrixValueControlChangedEvent.
 * Callers that write m_matrixOnOff themselves must call refreshControl to show the change.
 * setChannelName fills a name box and records the name in Tag, so later editing raises
 * ChannelNameChangeEvent only for a real change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lib.Controls
{
    /// <summary>
    /// 20x20 矩阵：行为输出，列为输入，各 12 个本地通道和 8 个网络通道。
    /// 点交叉点切换开关，通道名可改。
    /// </summary>
    public class CMatrixControl : UserControl
    {
        private const int MatrixSize = 20;
        private const int LocalCount = 12;

        public delegate void matrixValueControlChanged(object sender, int row, int column);
        public delegate void ChannelNameChangeEventHandler(bool isInput, int chindex, string name);

        public event matrixValueControlChanged onMatrixValueControlChangedEvent;
        public event ChannelNameChangeEventHandler ChannelNameChangeEvent;

        public byte[][] m_matrix = new byte[MatrixSize][];
        /// <summary>
        /// Non-zero means connected, and refreshControl paints such cells with uniformBrush.
        /// </summary>
        public byte[][] m_matrixOnOff = new byte[MatrixSize][];

        private Border[][] cells = new Border[MatrixSize][];
        private TextBox[] inputNames = new TextBox[MatrixSize];
        private TextBox[] outputNames = new TextBox[MatrixSize];
        private Brush uniformBrush = Brushes.SteelBlue;

        public CMatrixControl()
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            for (int i = 0; i < MatrixSize; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                inputNames[i] = addNameBox(grid, 0, i + 1, true, i);
                outputNames[i] = addNameBox(grid, i + 1, 0, false, i);
            }
            for (int r = 0; r < MatrixSize; r++)
            {
                m_matrix[r] = new byte[MatrixSize];
                m_matrixOnOff[r] = new byte[MatrixSize];
                cells[r] = new Border[MatrixSize];
                for (int c = 0; c < MatrixSize; c++)
                {
                    Border cell = new Border() { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0.5), Background = Brushes.White };
                    // These are copies of the loop variables, because a lambda capturing r and c
                    // directly would see their final value 20 in every cell.
                    int row = r, column = c;
                    cell.MouseLeftButtonUp += (s, e) => cellClicked(row, column);
                    Grid.SetRow(cell, r + 1);
                    Grid.SetColumn(cell, c + 1);
                    grid.Children.Add(cell);
                    cells[r][c] = cell;
                }
            }
            Content = grid;
        }

        private TextBox addNameBox(Grid grid, int row, int column, bool isInput, int chindex)
        {
            // Tag starts empty, so leaving a box that was never named and is still empty raises
            // nothing.
            TextBox box = new TextBox() { FontSize = 10, BorderThickness = new Thickness(0), Tag = "" };
            if (isInput)
                box.LayoutTransform = new RotateTransform(-90);
            // Clearing focus makes Enter go through the same LostKeyboardFocus path as clicking
            // away.
            box.PreviewKeyDown += (s, e) => { if (e.Key == Key.Enter) Keyboard.ClearFocus(); };
            box.LostKeyboardFocus += (s, e) =>
            {
                // 只有用户改过的名字才发事件，Tag 保存代码设置的名字
                if (box.Text != (string)box.Tag && ChannelNameChangeEvent != null)
                    ChannelNameChangeEvent(isInput, chindex, box.Text);
            };
            Grid.SetRow(box, row);
            Grid.SetColumn(box, column);
            grid.Children.Add(box);
            return box;
        }

        private void cellClicked(int row, int column)
        {
            // 0 becomes 1, and any non-zero value becomes 0.
            m_matrixOnOff[row][column] = (byte)(m_matrixOnOff[row][column] == 0 ? 1 : 0);
            refreshControl();
            if (onMatrixValueControlChangedEvent != null)
                onMatrixValueControlChangedEvent(this, row, column);
        }

        public void refreshControl()
        {
            for (int r = 0; r < MatrixSize; r++)
            {
                for (int c = 0; c < MatrixSize; c++)
                {
                    cells[r][c].Background = m_matrixOnOff[r][c] != 0 ? uniformBrush : Brushes.White;
                }
            }
        }

        /// <summary>
        /// 通道号：0..11 本地输入，12..23 本地输出，24..31 网络输入，32..39 网络输出
        /// </summary>
        public void setChannelName(int channelIndex, string name)
        {
            // Worked mapping: 5 gives inputNames[5], and 15 gives outputNames[3]. 26 gives
            // netIndex 2 and inputNames[14], and 35 gives netIndex 11 and outputNames[11-8+12] =
            // outputNames[15]. Indexes below 0 or above 39 fall outside the arrays and throw.
            TextBox box;
            if (channelIndex < 2 * LocalCount)
                box = channelIndex < LocalCount ? inputNames[channelIndex] : outputNames[channelIndex - LocalCount];
            else
            {
                int netIndex = channelIndex - 2 * LocalCount;
                box = netIndex < MatrixSize - LocalCount ? inputNames[LocalCount + netIndex] : outputNames[netIndex - (MatrixSize - LocalCount) + LocalCount];
            }
            box.Tag = name;
            box.Text = name;
        }

        public void setUniformColor(Brush brush)
        {
            uniformBrush = brush;
            refreshControl();
        }
    }
}
