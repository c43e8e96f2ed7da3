/*
 * Holds the expand, connect and select state of a grid of CellState objects in three groups: left
 * header groups, top header groups and center blocks, plus per-device cell counts. The
 * center-block methods address each block's cells row-major, reading NRows and NCols from its
 * first cell, and infer its expansion state from SingleBool on three corner cells.
 * expander_cosllapProcess fully expands or collapses one block, turns neighbours that share its
 * row or column in that direction, then updates the header groups, which pass the change back to
 * the center blocks. The connect and select methods set flags on matching cells, and the two
 * binding methods wire header items to those cells so the header display follows them. The public
 * lists must be filled by the caller before any of these methods has work to do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace DanteLib
{
    public class DeviceData
    {
        /// <summary>
        /// Result of gTwoBlockRelease: where another block's first matching cell lies relative to a
        /// reference cell. The "Just" values mean the gap equals the relevant NCols or NRows, so
        /// the blocks touch. Block_NonePos means no cell shares the row or the column.
        /// </summary>
        public enum Block_StatusRelease
        {
            Block_NonePos,
            SameRow_Left,
            SameRow_JustLeft,
            SameRow_JustRight,
            SameRow_Right,
            SameColumn_JustTop,
            SameColumn_Top,
            SameColumn_JustBottom,
            SameColumn_Bottom
        }

        /// <summary>
        /// 有几台device
        /// </summary>
        public int deviceNumber { get; set; }

        /// <summary>
        /// Block的编号对应sub行列编号
        /// </summary>
        public List<int> m_DeviceAbout_MainPort_NumberList;

        /// <summary>
        /// Left header groups; expand_leftTreeDevice treats a group's first cell as its header,
        /// whose SingleBool it sets and whose FRow it uses to reach the center blocks.
        /// </summary>
        public List<List<CellState>> m_LeftPortList;
        /// <summary>
        /// Top header groups, used like the left ones but keyed by the first cell's FCol.
        /// </summary>
        public List<List<CellState>> m_TopPortList;
        /// <summary>
        /// Center blocks, each a row-major list of NRows × NCols cells; whether a block counts as
        /// none, left-only, top-only or full is read from its top-right, bottom-left and
        /// bottom-right cells.
        /// </summary>
        public List<List<CellState>> m_CenterPortList;

        public int leftTopDevNumber;

        /// <summary>
        /// Sums the cell counts of all left groups, so groups of 3 and 5 cells give 8; an empty
        /// list gives 0.
        /// </summary>
        public int getLeft_TreeDevicePorts()
        {
            int total = 0;

            for (int i = 0; i < m_LeftPortList.Count; i++)
            {
                total += m_LeftPortList[i].Count;
            }

            return total;
        }
        /// <summary>
        /// Same sum over the top groups.
        /// </summary>
        public int getTop_TreeDevicePorts()
        {
            int total = 0;

            for (int i = 0; i < m_TopPortList.Count; i++)
            {
                total += m_TopPortList[i].Count;
            }

            return total;
        }


        /// <summary>
        /// Starts with empty lists, so the loops elsewhere run zero times instead of failing on
        /// null before data is loaded.
        /// </summary>
        public DeviceData()
        {
            deviceNumber = 0;
            m_DeviceAbout_MainPort_NumberList = new List<int>();
            m_LeftPortList = new List<List<CellState>>();
            m_TopPortList = new List<List<CellState>>();
            m_CenterPortList = new List<List<CellState>>();

        }

        /// <summary>
        /// Empties all four lists in place and zeroes the count, so code holding these list objects
        /// sees them empty; each public field is null-checked because it can be reassigned from
        /// outside.
        /// </summary>
        public void clearDevicData()
        {
            deviceNumber = 0;
            if (m_DeviceAbout_MainPort_NumberList != null)
            {
                m_DeviceAbout_MainPort_NumberList.Clear();
                Debug.WriteLine("Clear_NumberList");
            }

            if (m_LeftPortList != null)
            {
                Debug.WriteLine("Clear_LeftPortList");
                m_LeftPortList.Clear();
            }

            if (m_TopPortList != null)
            {
                Debug.WriteLine("Clear_TopPortList");
                m_TopPortList.Clear();
            }

            if (m_CenterPortList != null)
            {
                m_CenterPortList.Clear();
                Debug.WriteLine("Clear_CenterPortList");
            }
        }


        /// <summary>
        /// Sets SingleBool on every cell of one block. True gives the "full" state that
        /// isFull_allSideExpaned checks for, and false gives the "none" state; an out-of-range
        /// index does nothing.
        /// </summary>
        public void expanderFully(int index, bool isExpan)
        {
            if (index >= 0 && index < m_CenterPortList.Count)
            {
                List<CellState> mlist = m_CenterPortList[index];
                foreach (CellState state in mlist)
                {
                    state.SingleBool = isExpan;
                }
            }
        }


        //collapse 侧面
        public void collapseExpandTop(int index)
        {
            // Turns off the top side of a block. An empty block or an out-of-range index returns
            // without change.
            if (index >= 0 && index < m_CenterPortList.Count)
            {
                List<CellState> mList = m_CenterPortList[index];
                if (mList.Count < 1) return;
                int ncols = mList[0].NCols;
                int nrows = mList[0].NRows;

                // From "full", clears everything and re-expands the first column below row 0. With
                // 3 rows × 4 columns that sets indices 4 and 8, which is the left-only state.
                if (isFull_allSideExpaned(mList))
                {
                    foreach (CellState state in mList)
                    {
                        state.SingleBool = false;
                    }
                    for (int i = 1; i < nrows; i++)
                    {
                        mList[i * ncols].SingleBool = true;
                    }
                }
                else if (isOnly_TopSideExpanded(mList))
                {
                    // From "top-only", clearing row 0 from column 1 onward turns all three probed
                    // corners false ("none"); the left-only and none states are left as they are.
                    for (int i = 1; i < ncols; i++)
                    {
                        mList[i].SingleBool = false;
                    }
                }
            }
        }

        //collapse 侧面
        public void collapseExpandLeft(int index)
        {
            // Turns off the left side of a block, the mirror of collapseExpandTop.
            if (index >= 0 && index < m_CenterPortList.Count)
            {
                List<CellState> mList = m_CenterPortList[index];
                if (mList.Count < 1) return;
                int ncols = mList[0].NCols;
                int nrows = mList[0].NRows;

                if (isFull_allSideExpaned(mList))
                {
                    foreach (CellState state in mList)
                    {
                        state.SingleBool = false;
                    }
                    // From "full", keeps row 0 from column 1 onward, which is the top-only state
                    // (indices 1..3 in a 3 × 4 block).
                    for (int i = 1; i < ncols; i++)
                    {
                        mList[i].SingleBool = true;
                    }
                }
                else if (isOnly_LeftSideExpanded(mList))
                {
                    // From "left-only", clearing the first column below row 0 turns off the
                    // bottom-left probe and gives "none".
                    for (int i = 1; i < nrows; i++)
                    {
                        mList[i * ncols].SingleBool = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the block, then expands the first cell of each row after row 0; cell 0 stays
        /// false. For 3 × 4 that is indices 4 and 8, so only the bottom-left probe (index 8) is
        /// true.
        /// </summary>
        public void expanderLeftSideOnly(int index)
        {
            if (index >= 0 && index < m_CenterPortList.Count)
            {
                List<CellState> mList = m_CenterPortList[index];

                if (mList.Count < 1) return;
                foreach (CellState state in mList)
                {
                    state.SingleBool = false;
                }

                int ncols = mList[0].NCols;
                int nrows = mList[0].NRows;
                for (int i = 1; i < nrows; i++)
                {
                    mList[i * ncols].SingleBool = true;
                }

            }


        }


        /// <summary>
        /// Probes top-right (columns-1), bottom-left (columns*(rows-1)) and bottom-right (count-1);
        /// for 3 × 4 that is indices 3, 8 and 11. True when only the top-right probe is set, the
        /// pattern expanderTopOnly leaves. An empty list throws on mList[0].
        /// </summary>
        public bool isOnly_TopSideExpanded(List<CellState> mList)
        {
            int count = mList.Count;
            int rows = mList[0].NRows;
            int columns = mList[0].NCols;
            return (mList[columns - 1].SingleBool && !(mList[columns * (rows - 1)].SingleBool)
                && !(mList[count - 1].SingleBool));
        }
        /// <summary>
        /// True when only the bottom-left probe is set, the pattern expanderLeftSideOnly leaves.
        /// </summary>
        public bool isOnly_LeftSideExpanded(List<CellState> mList)
        {
            int count = mList.Count;
            int rows = mList[0].NRows;
            int columns = mList[0].NCols;

            return (!mList[count - 1].SingleBool && !(mList[columns - 1].SingleBool)
                && (mList[columns * (rows - 1)].SingleBool));
        }

        /// <summary>
        /// True when all three corner probes are set, as after expanderFully(index, true).
        /// </summary>
        public bool isFull_allSideExpaned(List<CellState> mList)
        {
            int count = mList.Count;
            int rows = mList[0].NRows;
            int columns = mList[0].NCols;

            return (mList[count - 1].SingleBool && mList[columns - 1].SingleBool
                && mList[columns * (rows - 1)].SingleBool);
        }

        /// <summary>
        /// True when none of the three corner probes is set.
        /// </summary>
        public bool isFull_allSideNoneExpaned(List<CellState> mList)
        {
            int count = mList.Count;
            int rows = mList[0].NRows;
            int columns = mList[0].NCols;
            return (!mList[count - 1].SingleBool && !mList[columns - 1].SingleBool
                && !mList[columns * (rows - 1)].SingleBool);
        }


        /// <summary>
        /// Clears SingleBool on every cell of all three collections. Each cell is written by
        /// exactly one inner iteration, and Parallel.ForEach returns only after all its iterations
        /// finish, so every cell is cleared when the method returns.
        /// </summary>
        public void collapseAll()
        {
            Parallel.ForEach(m_CenterPortList, (mList) =>
            {
                Parallel.ForEach(mList, (mstate) =>
                {
                    mstate.SingleBool = false;
                });
            }
                );

            Parallel.ForEach(m_LeftPortList, (mList) =>
            {
                Parallel.ForEach(mList, (mstate) =>
                {
                    mstate.SingleBool = false;
                });

            }
                );

            Parallel.ForEach(m_TopPortList, (mList) =>
            {
                Parallel.ForEach(mList, (mstate) =>
                {
                    mstate.SingleBool = false;
                });


            }
            );

        }

        /// <summary>
        /// Clears the block, then expands row 0 from column 1 onward; for 3 × 4 that is indices 1,
        /// 2 and 3, so only the top-right probe is true.
        /// </summary>
        public void expanderTopOnly(int index)
        {
            if (index >= 0 && index < m_CenterPortList.Count)
            {
                List<CellState> mlist = m_CenterPortList[index];

                if (mlist.Count < 1) return;
                Parallel.ForEach(mlist, (mstate) =>
                {
                    mstate.SingleBool = false;
                });


                int columns = mlist[0].NCols;
                for (int i = 1; i < columns; i++)
                {
                    mlist[i].SingleBool = true;
                }


            }


        }

        /// <summary>
        /// Expands or collapses one block, turns its row and column neighbours in the matching
        /// direction, then updates the header groups for its row and column.
        /// </summary>
        public void expander_cosllapProcess(int index, bool isExpander)
        {
            if (index >= 0 && index < m_CenterPortList.Count)
            {
                List<CellState> mlist = m_CenterPortList[index];

                if (mlist.Count < 1) return;


                // The block's first cell supplies the row and column used both to classify the
                // other blocks and to find the header groups.
                int pos_flagRow = mlist[0].FRow;

                int pos_flagCol = mlist[0].FCol;


                for (int j = 0; j < m_CenterPortList.Count; j++)
                {
                    // The block itself is skipped here; it is set fully by expanderFully below.
                    if (index == j) continue;

                    // Blocks sharing the row are turned in the row (left-side) direction and
                    // blocks sharing the column in the column (top-side) direction; unrelated
                    // blocks are untouched.
                    Block_StatusRelease RepsStatus = gTwoBlockRelease(mlist[0], m_CenterPortList[j]);
                    switch (RepsStatus)
                    {
                        case Block_StatusRelease.SameRow_Left:
                        case Block_StatusRelease.SameRow_JustLeft:
                        case Block_StatusRelease.SameRow_JustRight:
                        case Block_StatusRelease.SameRow_Right:
                            {
                                expander_collsap_centerList_via_itemindex_left(j, isExpander);
                            }
                            break;
                        case Block_StatusRelease.SameColumn_Top:
                        case Block_StatusRelease.SameColumn_JustTop:
                        case Block_StatusRelease.SameColumn_JustBottom:
                        case Block_StatusRelease.SameColumn_Bottom:
                            {
                                expander_collsap_centerList_via_itemindex_Top(j, isExpander);
                            }
                            break;
                        case Block_StatusRelease.Block_NonePos:
                        default:
                            {
                                //do nothing
                            }
                            break;

                    }

                }

                // The header updates that follow run the row and column turns again over all
                // blocks, this one included. A full block being expanded, or an empty one being
                // collapsed, matches no branch of those turns and stays as set here.
                expanderFully(index, isExpander);
                expand_leftTreeDevice_viaRow(pos_flagRow, isExpander);
                expand_TopTreeDevice_viaColumn(pos_flagCol, isExpander);

            }
        }



        /// <summary>
        /// 只是作用于同种的类型
        /// </summary>
        //0 代表没有面
        //1 代表和flag-状态是同一行  发生释放
        //5 代表和flag-状态是同一列  发生释放
        public Block_StatusRelease gTwoBlockRelease(CellState state, List<CellState> mlist)
        {
            // Stays Block_NonePos unless some cell of mlist shares exactly one coordinate with the
            // reference cell.
            Block_StatusRelease result = Block_StatusRelease.Block_NonePos;
            int FRowState = state.FRow;
            int FColState = state.FCol;

            foreach (CellState tagstate in mlist)
            {
                // The first cell in the same row but another column decides the result, and the
                // loop stops there.
                if (tagstate.FRow == FRowState && tagstate.FCol != FColState)
                {
                    if (tagstate.FCol < FColState)
                    {
                        result = Block_StatusRelease.SameRow_Left;
                        // Left adjacency uses the other cell's NCols: reference FCol 5 and other
                        // FCol 2 with NCols 3 differ by 3, giving SameRow_JustLeft. Right
                        // adjacency below uses the reference cell's NCols instead.
                        if (Math.Abs(tagstate.FCol - FColState) == tagstate.NCols)
                        {
                            result = Block_StatusRelease.SameRow_JustLeft;
                        }
                    }
                    else if (tagstate.FCol > FColState)
                    {
                        result = Block_StatusRelease.SameRow_Right;
                        if (Math.Abs(tagstate.FCol - FColState) == state.NCols)
                        {
                            result = Block_StatusRelease.SameRow_JustRight;
                        }
                    }

                    break;
                }
                else if (tagstate.FCol == FColState && tagstate.FRow != FRowState)
                {
                    // Vertical case, built the same way from FRow and NRows.
                    if (tagstate.FRow < FRowState)
                    {
                        result = Block_StatusRelease.SameColumn_Top;
                        if (Math.Abs(tagstate.FRow - FRowState) == tagstate.NRows)
                        {
                            result = Block_StatusRelease.SameColumn_JustTop;
                        }

                    }
                    else if (tagstate.FRow > FRowState)
                    {
                        result = Block_StatusRelease.SameColumn_Bottom;
                        if (Math.Abs(tagstate.FRow - FRowState) == state.NRows)
                        {
                            result = Block_StatusRelease.SameColumn_JustBottom;
                        }
                    }

                    break;
                }

            }


            return result;
        }



        //根据rowindex,在中心区域做出cosllape的状态
        public void cosllape_Expander_viaRow_forCenterList(int rowindex, bool isPander)
        {
            // Runs the row-direction turn on every block that has a cell in rowindex.
            for (int i = 0; i < m_CenterPortList.Count; i++)
            {

                cosllape_Expander_viaRow_aboutCenterList(rowindex, i, isPander);
            }



        }


        private void cosllape_Expander_viaRow_aboutCenterList(int rowindex, int index, bool isPander)
        {
            // The turn is called once per matching cell, so a block can get several calls. After
            // one change, a repeat in the same direction matches no branch and does nothing.
            Parallel.ForEach(m_CenterPortList[index], (mstate) =>
            {
                if (rowindex == mstate.FRow)
                {//切收缩到左侧的状态

                    expander_collsap_centerList_via_itemindex_left(index, isPander);

                }

            });

        }

        /// <summary>
        /// Runs the column-direction turn on every block that has a cell in colindex.
        /// </summary>
        public void cosllape_Expander_viaCol_forCenterList(int colindex, bool isPander)
        {
            for (int i = 0; i < m_CenterPortList.Count; i++)
            {

                cosllape_Expander_viaColumn_aboutCenterList(colindex, i, isPander);
            }



        }

        private void cosllape_Expander_viaColumn_aboutCenterList(int colmn, int index, bool isPander)
        {

            // As with rows, repeat calls per block fall through once the block has changed.
            Parallel.ForEach(m_CenterPortList[index], (mstate) =>
            {
                if (colmn == mstate.FCol)
                {

                    expander_collsap_centerList_via_itemindex_Top(index, isPander);

                }

            });

        }




        /// <summary>
        /// Row-direction turn. Expanding moves none to left-only and top-only to full; left-only
        /// and full stay. Collapsing goes through collapseExpandLeft: full to top-only, left-only
        /// to none.
        /// </summary>
        public void expander_collsap_centerList_via_itemindex_left(int i, bool isExpander)
        {
            if (isExpander)
            {
                //根据面的状态还有，如果是完全折叠状态
                if (isFull_allSideNoneExpaned(m_CenterPortList[i]))

                    expanderLeftSideOnly(i);
                else if (isOnly_TopSideExpanded(m_CenterPortList[i]))
                //根据面的状态还有，如果是只是收缩到Left-Top侧的状态
                {
                    //let full expaned block is the best state
                    expanderFully(i, isExpander);

                }
            }
            else
            {
                collapseExpandLeft(i);
            }
        }

        /// <summary>
        /// Column-direction turn. Expanding moves none to top-only and left-only to full.
        /// Collapsing goes through collapseExpandTop: full to left-only, top-only to none.
        /// </summary>
        public void expander_collsap_centerList_via_itemindex_Top(int i, bool isExpander)
        {
            if (isExpander)
            {//根据面的状态还有，如果是完全折叠状态
                if (isFull_allSideNoneExpaned(m_CenterPortList[i]))

                    expanderTopOnly(i);
                else if (isOnly_LeftSideExpanded(m_CenterPortList[i]))
                //根据面的状态还有，如果是只是收缩到Left-Top侧的状态
                {
                    //let full expaned block is the best state
                    expanderFully(i, isExpander);

                }
            }
            else
            {
                collapseExpandTop(i);
            }
        }



        /// <summary>
        /// 求出总计有多少个主要的RC Cells
        /// </summary>
        /// <returns></returns>
        public int getTotal_MainRC_CellNumbers()
        {
            // Sum of all per-device main cell counts; 0 for an empty list.
            int total = 0;
            for (int i = 0; i < m_DeviceAbout_MainPort_NumberList.Count; i++)
            {
                total += m_DeviceAbout_MainPort_NumberList[i];
            }

            return total;
        }

        /// <summary>
        /// Sum of the counts before the given device, giving its starting offset: counts [4, 8, 2]
        /// with index 2 give 12. A negative index gives 0, and an index past Count throws.
        /// </summary>
        public int getTotal_LastMainRC_CellNumbers(int index)
        {
            int total = 0;
            if (index == 0) return 0;
            else
            {
                for (int i = 0; i < index; i++)
                {
                    total += m_DeviceAbout_MainPort_NumberList[i];
                }
                return total;
            }
        }


        /// <summary>
        /// Clears the three port collections but, unlike clearDevicData, keeps deviceNumber and
        /// m_DeviceAbout_MainPort_NumberList.
        /// </summary>
        public void resetAllData()
        {
            m_LeftPortList.Clear();
            m_CenterPortList.Clear();
            m_TopPortList.Clear();

        }


        /// <summary>
        /// Sets the top group's header cell, then passes the change to every center block in that
        /// header's column. An empty group at a valid index throws on [0].
        /// </summary>
        public void expand_TopTreeDevice(int index, bool isPander)
        {
            if (index >= 0 && index < m_TopPortList.Count)
            {
                (m_TopPortList[index])[0].SingleBool = isPander;
                //主要是根据这个列数,x ,然后操作真个中心列表
                click_TopTreeView_case_getCenterCol_TopTrew(index, isPander);

            }

        }

        public void click_TopTreeView_case_getCenterCol_TopTrew(int index, bool isPander)
        {
            // The header cell's FCol picks the column applied across the center blocks.
            int mcol = (m_TopPortList[index])[0].FCol;
            cosllape_Expander_viaCol_forCenterList(mcol, isPander);
        }

        public void expand_leftTreeDevice(int index, bool isPander)
        {
            //进入表行判定的逻辑
            if (index >= 0 && index < m_LeftPortList.Count)
            {
                (m_LeftPortList[index])[0].SingleBool = isPander;
                //表明,这个行点击了以后，所做的的左侧面的变化
                click_leftTreeView_case_getCenterRow_LeftTrew(index, isPander);

            }


        }

        /// <summary>
        /// The header cell's FRow picks the row applied across the center blocks.
        /// </summary>
        public void click_leftTreeView_case_getCenterRow_LeftTrew(int index, bool isPander)
        {
            int mrow = (m_LeftPortList[index])[0].FRow;
            cosllape_Expander_viaRow_forCenterList(mrow, isPander);
        }

        /// <summary>
        /// Finds the left group holding a cell with the given FRow. The break leaves only the inner
        /// loop, so the last matching group wins; with no match nothing changes.
        /// </summary>
        public void expand_leftTreeDevice_viaRow(int row, bool isPander)
        {
            int index = -1;
            for (int i = 0; i < m_LeftPortList.Count; i++)
            {


                for (int j = 0; j < m_LeftPortList[i].Count; j++)
                {
                    if (m_LeftPortList[i][j].FRow == row)
                    {
                        index = i;
                        break;
                    }

                }

            }

            if (index >= 0)
            {
                expand_leftTreeDevice(index, isPander); //table, then expander it
            }



        }


        /// <summary>
        /// Column counterpart: the last top group holding a cell with FCol col is expanded or
        /// collapsed.
        /// </summary>
        public void expand_TopTreeDevice_viaColumn(int col, bool isPander)
        {
            int index = -1;
            for (int i = 0; i < m_TopPortList.Count; i++)
            {
                for (int j = 0; j < m_TopPortList[i].Count; j++)
                {
                    if (m_TopPortList[i][j].FCol == col)
                    {
                        index = i;
                        break;
                    }

                }

            }

            if (index >= 0)
            {
                expand_TopTreeDevice(index, isPander); //table, then expander it
            }



        }






        /// <summary>
        /// Applies the explicit connect state at (rowindex, colindex) in every block.
        /// </summary>
        public void cellRowColumnClick_Connected(int rowindex, int colindex, bool isConnected)
        {
            for (int i = 0; i < m_CenterPortList.Count; i++)
            {
                cellRowColumnClick_Connected(rowindex, colindex, i, isConnected);
            }
        }

        /// <summary>
        /// Toggles the connection at (rowindex, colindex) in every block.
        /// </summary>
        public void cellRowColumnClick_Connected(int rowindex, int colindex)
        {
            for (int i = 0; i < m_CenterPortList.Count; i++)
            {
                cellRowColumnClick_Connected(rowindex, colindex, i);
            }
        }



        /// <summary>
        /// Across all blocks, clears connected and waiting on every other cell in the row, leaving
        /// the (rowindex, colindex) cell as it is.
        /// </summary>
        public void setClickedFalse(int rowindex, int colindex)
        {
            for (int i = 0; i < m_CenterPortList.Count; i++)
            {
                if (i >= 0 && i < m_CenterPortList.Count)
                {
                    List<CellState> mList = m_CenterPortList[i];
                    foreach (CellState state in mList)
                    {

                        if (state.FRow == rowindex)
                        {
                            if (state.FCol != colindex)
                            {
                                state.IsConnected = false;
                                state.IsWaiting = false;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Marks the cross of rowindex and colindex as selected in every block.
        /// </summary>
        public void cellRowColumn_MouseSelect(int rowindex, int colindex)
        {
            for (int i = 0; i < m_CenterPortList.Count; i++)
            {
                cellRowColumnMouse_selected(rowindex, colindex, i);
            }
        }





        /// <summary>
        /// Within one block, clears the rest of the row and flips the target cell.
        /// </summary>
        public void cellRowColumnClick_Connected(int rowindex, int colindex, int devx)
        {
            if (devx >= 0 && devx < m_CenterPortList.Count)
            {
                List<CellState> mlist = m_CenterPortList[devx];
                foreach (CellState state in mlist)
                {
                    //做先排斥
                    //如果不在当前的列里面
                    if (state.FRow == rowindex && state.FCol != colindex)
                    {
                        state.IsConnected = false;
                    }
                    else if (state.FRow == rowindex && state.FCol == colindex)
                    {
                        state.IsConnected = !state.IsConnected;
                    }
                }
            }



        }

        /// <summary>
        /// Clears the rest of the row in one block, then sets the target; IsWaiting is the inverse,
        /// so isConnectd false gives IsConnected false and IsWaiting true.
        /// </summary>
        public void cellRowColumnClick_Connected(int rowindex, int colindex, int devx, bool isConnectd)
        {
            if (devx >= 0 && devx < m_CenterPortList.Count)
            {
                List<CellState> mlist = m_CenterPortList[devx];
                foreach (CellState state in mlist)
                {
                    //做先排斥
                    //如果不在当前的列里面
                    if (state.FRow == rowindex && state.FCol != colindex)
                    {
                        state.IsConnected = false;
                        state.IsWaiting = false;
                    }
                    else if (state.FRow == rowindex && state.FCol == colindex)
                    {
                        state.IsConnected = isConnectd;
                        state.IsWaiting = !isConnectd;
                    }
                }
            }



        }
        /// <summary>
        /// A cell is selected when it shares the row or the column: for (2, 5), cells (2, 1) and
        /// (0, 5) are selected and (1, 1) is cleared.
        /// </summary>
        public void cellRowColumnMouse_selected(int rowindex, int colindex, int devx)
        {
            if (devx >= 0 && devx < m_CenterPortList.Count)
            {
                List<CellState> mlist = m_CenterPortList[devx];
                foreach (CellState state in mlist)
                {
                    if (state.FRow == rowindex || state.FCol == colindex)
                    {
                        state.IsSelect = true;
                    }
                    else
                    {
                        state.IsSelect = false;
                    }
                }
            }



        }

        /// <summary>
        /// Binds a top item's IsConnected and MouseSelected to cells in its column, so the item
        /// tracks them without explicit updates.
        /// </summary>
        public void setMutiBinding_forTopTree(DeviceControlItem itemTop)
        {
            MultiBinding multiIsConnectBinding = new MultiBinding();
            MultiBinding multiIsMouseSlectStatusBinding = new MultiBinding();
            multiIsConnectBinding.Mode = BindingMode.OneWay;
            multiIsMouseSlectStatusBinding.Mode = BindingMode.OneWay;

            int col = itemTop.FCol;
            //IsConnected,绑定的是中心的列表的数据
            for (int j = 0; j < m_CenterPortList.Count; j++)
            {
                List<CellState> mlist = m_CenterPortList[j];
                foreach (CellState state in mlist)
                {
                    // Every center cell in the column adds both its IsConnected and its IsSelect
                    // to the two multi-bindings.
                    if (state.FCol == col)
                    {
                        Binding bdConnectd = new Binding("IsConnected");
                        bdConnectd.Source = state;
                        //两个 ，一个是中心的列表，一个是top 列表
                        Binding bdMouseSelecStatus = new Binding("IsSelect");
                        bdMouseSelecStatus.Source = state;


                        multiIsConnectBinding.Bindings.Add(bdConnectd);
                        multiIsMouseSlectStatusBinding.Bindings.Add(bdMouseSelecStatus);
                    }

                }

            }

            for (int j = 0; j < m_TopPortList.Count; j++)
            {
                List<CellState> mlist = m_TopPortList[j];
                foreach (CellState state in mlist)
                {
                    // From each top group only the first cell in the column adds its IsSelect,
                    // because the break leaves that group's loop.
                    if (state.FCol == col)
                    {
                        Binding bdMouseSelecStatus = new Binding("IsSelect");
                        bdMouseSelecStatus.Source = state;

                        multiIsMouseSlectStatusBinding.Bindings.Add(bdMouseSelecStatus);
                        //one part is over
                        break;
                    }

                }

            }


            // The two Converter members merge the bound values; OneWay keeps the item from writing
            // back to the cells.
            multiIsConnectBinding.Converter = Converter.BooleanOrConverter;
            multiIsMouseSlectStatusBinding.Converter =
                Converter.BooleanMouseSlectLogicConverter;

            itemTop.SetBinding(
                  DeviceControlItem.IsConnectedProperty,
                  multiIsConnectBinding);

            itemTop.SetBinding(
                 DeviceControlItem.MouseSelectedProperty,
                 multiIsMouseSlectStatusBinding);


        }



        /// <summary>
        /// Row counterpart of setMutiBinding_forTopTree for a left item.
        /// </summary>
        public void setMutiBinding_forLeftTree(DeviceControlItem itemrow)
        {
            MultiBinding multiIsConnectBinding = new MultiBinding();
            MultiBinding multiIsMouseSlectStatusBinding = new MultiBinding();
            multiIsConnectBinding.Mode = BindingMode.OneWay;
            multiIsMouseSlectStatusBinding.Mode = BindingMode.OneWay;

            int row = itemrow.FRow;
            //IsConnected,绑定的是中心的列表的数据
            for (int j = 0; j < m_CenterPortList.Count; j++)
            {
                List<CellState> mlist = m_CenterPortList[j];
                foreach (CellState state in mlist)
                {
                    // Every center cell in the row adds both its IsConnected and its IsSelect.
                    if (state.FRow == row)
                    {
                        Binding bdConnectd = new Binding("IsConnected");
                        bdConnectd.Source = state;
                        multiIsConnectBinding.Bindings.Add(bdConnectd);
                        //两个 ，一个是中心的列表，一个是top 列表
                        Binding bdMouseSelecStatus = new Binding("IsSelect");
                        bdMouseSelecStatus.Source = state;

                        multiIsMouseSlectStatusBinding.Bindings.Add(bdMouseSelecStatus);
                    }

                }

            }

            //m_LeftPortList bind MouseSelectStatus
            for (int j = 0; j < m_LeftPortList.Count; j++)
            {
                List<CellState> mlist = m_LeftPortList[j];
                foreach (CellState state in mlist)
                {
                    if (state.FRow == row)
                    {
                        Binding bdMouseSelecStatus = new Binding("IsSelect");
                        bdMouseSelecStatus.Source = state;

                        multiIsMouseSlectStatusBinding.Bindings.Add(bdMouseSelecStatus);
                        // Only the first cell in the row from each left group is added.
                        break;
                    }

                }

            }



            multiIsConnectBinding.Converter = Converter.BooleanOrConverter;
            multiIsMouseSlectStatusBinding.Converter = Converter.BooleanMouseSlectLogicConverter;



            itemrow.SetBinding(
                DeviceControlItem.IsConnectedProperty,
                multiIsConnectBinding);

            itemrow.SetBinding(
                DeviceControlItem.MouseSelectedProperty,
                multiIsMouseSlectStatusBinding);


        }
    }
}
