using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.BubbleShooter.Subboards;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

namespace QuameVio.Tests
{
    public class BoardTests : EngineTest
    {
        [Fact]
        public void HexCellsConvertOddRowsFindNeighboursMeasureStepsListRangesAndRotateBySixths()
        {
            var cell = VectorHex.FromColumnRowCoordinates(3, 5);
            // Odd-row offset: Q = col - (row - (row & 1)) / 2 = 3 - 2 = 1, while R equals the row.
            Assert.Equal((1, 5, 3, 5), (cell.Q, cell.R, cell.col, cell.row));
            // The neighbour order is fixed: right, then round through up-right, up-left, left,
            // down-left and down-right. Odd rows lean right.
            Assert.Equal(new[] { (4, 5), (4, 4), (3, 4), (2, 5), (3, 6), (4, 6) }, cell.GetNeighbors().Select(n => (n.col, n.row)));
            Assert.All(cell.GetNeighbors(), n => Assert.True(cell.IsNeighbor(n)));
            Assert.Equal(3, cell.Distance(VectorHex.FromColumnRowCoordinates(3, 8)));

            var range = cell.GetInRange(2);
            // 1 + 6 + 12 = 19 cells lie within two steps.
            Assert.Equal(19, range.Distinct().Count());
            Assert.All(range, c => Assert.InRange(cell.Distance(c), 0, 2));

            var right = cell + VectorHex.Right;
            Assert.Equal(cell + VectorHex.DownRight, right.RotateAround(cell, VectorHex.RotateDirection.Clockwise, 1));
            Assert.Equal(cell + VectorHex.Left, right.RotateAround(cell, VectorHex.RotateDirection.CounterClockwise, 3));
            // -1 clockwise is one sixth counterclockwise, and 12 is two full turns.
            Assert.Equal(cell + VectorHex.UpRight, right.RotateAround(cell, VectorHex.RotateDirection.Clockwise, -1));
            Assert.Equal(right, right.RotateAround(cell, VectorHex.RotateDirection.Clockwise, 12));
        }

        /// <summary>The gameplay scene's board, holding coloured bubbles as a loaded level places them ("r" red, "b" blue,
        /// "." empty; the first string is the top row).</summary>
        static SmurfBoard Board(params string[] rows)
        {
            var board = new GameObject("Board").AddComponent<SmurfBoard>();
            board.Init();
            for (int row = 0; row < rows.Length; row++)
                for (int col = 0; col < rows[row].Length; col++)
                    if (rows[row][col] != '.') Place(board, col, row, rows[row][col]);
            return board;
        }

        static ColoredBubble Place(SmurfBoard board, int col, int row, char color)
        {
            var bubble = new GameObject(color + "" + col + "," + row).AddComponent<ColoredBubble>();
            bubble.board = board;
            bubble.bubbleColorMask = color == 'r' ? BubbleColorMask.red : color == 'b' ? BubbleColorMask.blue : BubbleColorMask.green;
            board.SetCell(col, row, bubble);
            return bubble;
        }

        static string Show(SmurfBoard board, int rows)
        {
            // Six columns, with rows joined by '/'. '*' is popped or scheduled, 'v' dropped, and
            // any colour but red shows as 'b'.
            return string.Join("/", Enumerable.Range(0, rows).Select(row => new string(Enumerable.Range(0, 6).Select(col =>
            {
                var b = board.GetCell(col, row);
                return b == null ? '.' : b.isScheduledToPop || b.isPopped ? '*' : b.isDropped ? 'v' : b.bubbleColorMask == BubbleColorMask.red ? 'r' : 'b';
            }).ToArray())));
        }

        [Fact]
        public void ALandedBubblePopsItsGroupOfThreeOrMoreOfItsColourLeavesSmallerGroupsAndAnnouncesABigDropFromTen()
        {
            var board = Board("rrb...", "br....", "b.....");
            // The red at (2,1) joins (0,0), (1,0) and (1,1), a group of four, which pops. The
            // blues stay.
            Place(board, 2, 1, 'r').Activate();
            Assert.Equal("**b.../b**.../b.....", Show(board, 3));

            board = Board("r.....", "......");
            // Only two reds touch, so nothing pops.
            Place(board, 0, 1, 'r').Activate();
            Assert.Equal("r...../r.....", Show(board, 2));

            board = Board("rrrrrr", "rrr...");
            // 6 + 3 + 1 = 10 reds pop, which announces exactly one big drop.
            var landed = Place(board, 3, 1, 'r');
            int bigDrops = 0;
            landed.WouldTriggerBigDropEvent += b => bigDrops++;
            landed.Activate();
            Assert.Equal(1, bigDrops);
        }

        [Fact]
        public void BubblesNoLongerHangingFromTheTopRowOrAnAnchorDropOnceTheirGroupIsPopped()
        {
            var board = Board("r.....", "rb....", ".b....", "...bb.");
            // The anchor keeps (3,3) and (4,3) up after the top-row reds pop.
            board.GetCell(3, 3).isAnchor = true;
            var shooter = new GameObject("Shooter").AddComponent<SmurfsBubbleShooter>();
            shooter.Board = board;
            var drop = new MultilayerDropUnanchoredBubblesCommand(shooter); // as the shooter makes its own

            Place(board, 1, 0, 'r').Activate();
            drop.Execute();
            // (1,1) and (1,2) lose their link to the top row once the three reds pop, so they
            // drop.
            Assert.Equal("**..../*v..../.v..../...bb.", Show(board, 4));
        }
    }
}
