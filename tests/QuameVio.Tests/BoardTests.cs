using System.Linq;
using QuameVio.BubbleShooter;
using Xunit;

namespace QuameVio.Tests
{
    public class BoardTests : EngineTest
    {
        [Fact]
        public void HexCellsConvertOddRowsFindNeighboursMeasureStepsListRangesAndRotateBySixths()
        {
            var cell = VectorHex.FromColumnRowCoordinates(3, 5);
            Assert.Equal((1, 5, 3, 5), (cell.Q, cell.R, cell.col, cell.row));
            Assert.Equal(new[] { (4, 5), (4, 4), (3, 4), (2, 5), (3, 6), (4, 6) }, cell.GetNeighbors().Select(n => (n.col, n.row)));
            Assert.All(cell.GetNeighbors(), n => Assert.True(cell.IsNeighbor(n)));
            Assert.Equal(3, cell.Distance(VectorHex.FromColumnRowCoordinates(3, 8)));

            var range = cell.GetInRange(2);
            Assert.Equal(19, range.Distinct().Count());
            Assert.All(range, c => Assert.InRange(cell.Distance(c), 0, 2));

            var right = cell + VectorHex.Right;
            Assert.Equal(cell + VectorHex.DownRight, right.RotateAround(cell, VectorHex.RotateDirection.Clockwise, 1));
            Assert.Equal(cell + VectorHex.Left, right.RotateAround(cell, VectorHex.RotateDirection.CounterClockwise, 3));
            Assert.Equal(cell + VectorHex.UpRight, right.RotateAround(cell, VectorHex.RotateDirection.Clockwise, -1));
            Assert.Equal(right, right.RotateAround(cell, VectorHex.RotateDirection.Clockwise, 12));
        }
    }
}
