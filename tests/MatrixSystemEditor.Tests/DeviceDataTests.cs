/*
 * Tests the DeviceData matrix model by building CellState blocks with Block, adding them to
 * m_CenterPortList and then driving expand and collapse, block-position checks, crosspoint clicks
 * and device-tree expansion. The assertions read the SingleBool, IsConnected, IsWaiting and
 * IsSelect flags straight from the cells. Each test makes its own DeviceData, so no state carries
 * between tests.
 */
using System.Collections.Generic;
using System.Linq;
using DanteLib;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class DeviceDataTests
    {
        // A rows by cols block whose flag cell sits at (row, col).
        static List<CellState> Block(int row, int col, int rows, int cols)
        {
            // Cells are added row by row, so list index i is row i / cols and column i % cols. In
            // a 3 by 4 block, index 5 is (1, 1). Every cell also carries the whole block's NRows
            // and NCols.
            var list = new List<CellState>();
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    list.Add(new CellState { FRow = row + r, FCol = col + c, NRows = rows, NCols = cols });
            return list;
        }

        [Fact]
        public void ExpandAndCollapseFollowTheBlockSides()
        {
            var data = new DeviceData();
            data.m_CenterPortList.Add(Block(0, 0, 3, 4));
            var block = data.m_CenterPortList[0];

            data.expanderTopOnly(0);
            // In the 3 by 4 block, indices 1 to 3 are the top row without its corner cell 0.
            Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 12).Where(i => block[i].SingleBool));
            Assert.True(data.isOnly_TopSideExpanded(block));
            data.collapseExpandTop(0);
            Assert.True(data.isFull_allSideNoneExpaned(block));

            data.expanderFully(0, true);
            Assert.True(data.isFull_allSideExpaned(block));
            data.collapseExpandTop(0);
            // After a full expand, collapsing the top leaves indices 4 and 8. These are column 0
            // of rows 1 and 2, and the corner cell 0 is not kept.
            Assert.True(data.isOnly_LeftSideExpanded(block));
            Assert.Equal(new[] { 4, 8 }, Enumerable.Range(0, 12).Where(i => block[i].SingleBool));

            data.expanderFully(5, true); // out of range: nothing happens
            data.collapseAll();
            Assert.DoesNotContain(block, s => s.SingleBool);
        }

        [Fact]
        public void BlockReleaseTellsWhereAnotherBlockLies()
        {
            var data = new DeviceData();
            // The flag cell sits at (2, 4). Block(2, 0) covers rows 2 to 3 in columns 0 to 1, so
            // it lies to the left. Block(5, 5) shares no row or column with it. Block(0, 4) shares
            // columns 4 to 5 above it, but only "not NonePos" is checked.
            var flag = Block(2, 4, 2, 2)[0];
            Assert.Equal(DeviceData.Block_StatusRelease.SameRow_Left, data.gTwoBlockRelease(flag, Block(2, 0, 2, 2)));
            Assert.Equal(DeviceData.Block_StatusRelease.Block_NonePos, data.gTwoBlockRelease(flag, Block(5, 5, 2, 2)));
            Assert.NotEqual(DeviceData.Block_StatusRelease.Block_NonePos, data.gTwoBlockRelease(flag, Block(0, 4, 2, 2)));
        }

        [Fact]
        public void ARowKeepsOneCrosspointAcrossBlocks()
        {
            var data = new DeviceData();
            data.m_CenterPortList.Add(Block(0, 0, 3, 3));
            data.m_CenterPortList.Add(Block(0, 3, 3, 3));
            // Both blocks flattened make a 3 by 6 grid, with block 0 first and each block in row
            // order. At finds a cell by its absolute row and column.
            var all = data.m_CenterPortList.SelectMany(b => b).ToList();
            CellState At(int r, int c) => all.Single(s => s.FRow == r && s.FCol == c);

            data.cellRowColumnClick_Connected(1, 1);
            data.cellRowColumnClick_Connected(2, 1);
            data.cellRowColumnClick_Connected(1, 4); // same row, next block: the route moves
            // Clicking (1, 4) clears (1, 1) even though it is in the other block. The expected
            // order follows the list: block 0's (2, 1) comes before block 1's (1, 4).
            Assert.Equal(new[] { At(2, 1), At(1, 4) }, all.Where(s => s.IsConnected));
            data.cellRowColumnClick_Connected(1, 4); // clicked again: cleared
            Assert.False(At(1, 4).IsConnected);

            // A reported route is set and clears its row; a route set off is left waiting.
            data.cellRowColumnClick_Connected(2, 5, true);
            // Setting (2, 5) also clears (2, 1), because a row is cleared across both blocks.
            Assert.Equal(new[] { At(2, 5) }, all.Where(s => s.IsConnected));
            Assert.False(At(2, 5).IsWaiting);
            data.cellRowColumnClick_Connected(2, 5, false);
            Assert.True(!At(2, 5).IsConnected && At(2, 5).IsWaiting);

            data.cellRowColumn_MouseSelect(1, 4); // row 1 (6 cells) and column 4 (3 cells)
            // Row 1 has 6 cells and column 4 has 3. They share (1, 4), so 6 + 3 - 1 = 8.
            Assert.Equal(8, all.Count(s => s.IsSelect));
        }

        [Fact]
        public void ExpandingADeviceOpensItsSideOfTheBlocks()
        {
            var data = new DeviceData();
            // There is one left device with three row ports and one top device with three column
            // ports, both matching the 3 by 3 block.
            data.m_LeftPortList.Add(Enumerable.Range(0, 3).Select(r => new CellState { FRow = r }).ToList());
            data.m_TopPortList.Add(Enumerable.Range(0, 3).Select(c => new CellState { FCol = c }).ToList());
            data.m_CenterPortList.Add(Block(0, 0, 3, 3));
            var block = data.m_CenterPortList[0];

            data.expand_leftTreeDevice(0, true);
            Assert.True(data.isOnly_LeftSideExpanded(block));
            data.expand_TopTreeDevice(0, true);
            Assert.True(data.isFull_allSideExpaned(block));
            data.expand_leftTreeDevice(0, false);
            Assert.True(data.isOnly_TopSideExpanded(block));
            // Collapsing the left device also clears the flag on that device's own port cells.
            Assert.False(data.m_LeftPortList[0][0].SingleBool);
        }
    }
}
