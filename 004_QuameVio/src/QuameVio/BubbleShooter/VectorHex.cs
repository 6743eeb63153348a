/*
 * Immutable pointy-top hex coordinate stored as two axial ints (q, r). The cube view (X = q, Z =
 * r, Y = -X - Z) and the column/row view are derived from those two ints on demand, so all three
 * systems always describe the same cell. Constructors and the From* factories convert their input
 * to axial once. Arithmetic operators, equality, distance and rotation all work on the axial or
 * cube values. Neighbor and range queries add the static direction vectors or cube offsets to the
 * current cell.
 */
using System;
using JetBrains.Annotations;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Immutable "Vector" that represents coordinates on a hex grid.
    /// If you're not familiar with cube, cube rounded, axial, odd r... check out http://www.redblobgames.com/grids/hexagons/
    /// 
    /// This implementation is intended for Hexigonal grids with pointy top orientation.
    /// </summary>
    public struct VectorHex : IEquatable<VectorHex>
    {
        /// <summary>
        /// Only Axial and ColumnRow are handled by the three-int constructor; Cube and Unknown fall
        /// into its default branch, which logs and treats the numbers as axial.
        /// </summary>
        public enum CoordinateSystem
        {
            [UsedImplicitly]Unknown = 0,
            Axial = 1,
            ColumnRow = 2, 
            Cube = 3
        }

        public enum RotateDirection
        {
            [UsedImplicitly]Unknown = 0,
            CounterClockwise = 1,
            Clockwise = 2,
        }

        /// <summary>
        /// These are the two stored coordinates. Every other coordinate is computed from them, and
        /// equality and hashing read only them.
        /// </summary>
        private readonly int m_q;
        private readonly int m_r;

        public VectorHex(int qCol, int rRow, CoordinateSystem coordSystem)
        {
            switch (coordSystem)
            {
                case CoordinateSystem.Axial:
                    m_q = qCol;
                    m_r = rRow;
                    break;
                case CoordinateSystem.ColumnRow:
                {
                    // Converts column/row to axial by removing the horizontal shift that builds up
                    // every two rows. (rRow - (rRow & 1)) is rRow rounded down to even, so its
                    // half is exact. For column 3, row 5: (5 - 1) / 2 = 2, so q = 1. Negative rows
                    // work the same way: row -3 gives (-3 - 1) / 2 = -2.
                    m_q = qCol - (rRow - (rRow & 1)) / 2;
                    m_r = rRow;
                    break;
                }
                default:
                    // Cube and Unknown arrive here. Cube coordinates have to go through the (x, y,
                    // z) constructor or FromCubeCoordinates instead.
                    LogIt.Error("VectorHex", "unexpected coordSystem " + coordSystem + ". Assuming Axial.");
                    m_q = qCol;
                    m_r = rRow;
                    break;
            }
        }

        public VectorHex(VectorHex other)
        {
            this.m_q = other.Q;
            this.m_r = other.R;
        }

        #region take cube coordinates
        /// <summary>
        /// Cube input keeps x as q and z as r. y is dropped because Y is always recomputed as -x -
        /// z, so an inconsistent y is accepted without notice.
        /// </summary>
        [PublicAPI]
        public VectorHex(int x, int y, int z): this(x, z, CoordinateSystem.Axial)
        {
            // y is ignored
        }
        #endregion

        #region Public interfaces for ColumnRow; the way the tests are setup
        [PublicAPI]
        public int col
        {
            get
            {
                // Inverse of the ColumnRow conversion in the constructor: axial (1, 5) gives 1 +
                // (5 - 1) / 2 = 3, recovering column 3.
                return this.X + (this.Z - (this.Z & 1)) / 2;
            }
        }

        [PublicAPI]
        public int row
        {
            get
            {
                return this.Z;
            }
        }
        #endregion

        #region Real public stuff
        [PublicAPI]
        public int Q { get { return m_q; } }

        [PublicAPI]
        public int R { get { return m_r; } }

        [PublicAPI]
        public int X { get { return Q; } }

        /// <summary>
        /// Derived so that X + Y + Z is always 0, the cube constraint that the distance and
        /// rotation formulas rely on.
        /// </summary>
        [PublicAPI]
        public int Y { get { return -X - Z; } }

        [PublicAPI]
        public int Z { get { return R; } }

        public bool Equals(VectorHex otherPosition)
        {
            return (otherPosition.Q == this.Q && otherPosition.R == this.R);
        }

        /// <summary>
        /// A boxed VectorHex is compared by Q and R; any other type, or null, returns false.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is VectorHex))
            {
                return false;
            }

            try
            {
                var cast = (VectorHex) other;
                return Equals(cast);
            }
            catch (Exception ex)
            {
                LogIt.Error(this, "Received " + ex + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same two fields as Equals, so equal values hash equally and the struct works as
        /// a dictionary or set key.
        /// </summary>
        public override int GetHashCode()
        {
            return Q.GetHashCode() ^ R.GetHashCode();
        }

        public static VectorHex operator +(VectorHex left, VectorHex right)
        {
            return new VectorHex(left.Q + right.Q, left.R + right.R, CoordinateSystem.Axial);
        }

        public static VectorHex operator -(VectorHex left, VectorHex right)
        {
            return new VectorHex(left.Q - right.Q, left.R - right.R, CoordinateSystem.Axial);
        }

        public static VectorHex operator -(VectorHex p)
        {
            // Negation goes through scalar multiplication, so both q and r are multiplied by -1.
            return -1 * p;
        }

        public static VectorHex operator *(int left, VectorHex right)
        {
            return new VectorHex(left * right.Q, left * right.R, CoordinateSystem.Axial);
        }

        public static bool operator ==(VectorHex left, VectorHex right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(VectorHex left, VectorHex right)
        {
            return !left.Equals(right);
        }
        #region Copied from tests

        [PublicAPI]
        public static VectorHex FromAxialCoordinates(int q, int r)
        {
            return new VectorHex(q, r, CoordinateSystem.Axial);
        }

        [PublicAPI]
        public static VectorHex FromCubeCoordinates(int x, int yIgnored, int z)
        {
            // The middle argument is not read; Y is rebuilt from x and z.
            return new VectorHex(x, z, CoordinateSystem.Axial);
        }

        [PublicAPI]
        public static VectorHex FromColumnRowCoordinates(int column, int row)
        {
            return new VectorHex(column, row, CoordinateSystem.ColumnRow);
        }

        [PublicAPI]
        public bool IsNeighbor(VectorHex position)
        {
            // A neighbor is exactly one step away, so a cell is not its own neighbor.
            return Distance(this, position) == 1;
        }

        [PublicAPI]
        public static int Distance(VectorHex a, VectorHex b)
        {
            // Cube distance is half the sum of the absolute differences on the three axes. From
            // axial (0,0) to (2,-1), X differs by 2, Y (0 vs -1) by 1 and Z by 1, giving (2 + 1 +
            // 1) / 2 = 2.
            return (Mathf.Abs(a.X - b.X) + Mathf.Abs(a.Y - b.Y) + Mathf.Abs(a.Z - b.Z)) / 2;
        }

        /// <summary>
        /// Number of steps from the origin, using the same cube distance.
        /// </summary>
        [PublicAPI]
        public int Magnatude { get { return Distance(this, Zero); } }

        [PublicAPI]
        public int Distance(VectorHex other)
        {
            return Distance(this, other);
        }
        #endregion

        /// <summary>
        /// Rotates around the a point the provided number of sixths the specified direction.
        /// Example. If you wanted to rotate a Vector by 180 degrees use (rotationCenter, direction, 3)
        /// </summary>
        /// <param name="rotationCenter">The point we want to rotate around</param>
        /// <param name="rotationDirection">The direction we want to rotate</param>
        /// <param name="sixths">The number of 6ths we want to rotate (60 degree clicks = sixths)</param>
        /// <returns>The newly rotated position</returns>
        [PublicAPI]
        public VectorHex RotateAround(VectorHex rotationCenter, 
            RotateDirection rotationDirection,
            int sixths)
        {
            // Rotating ourself does nothing
            if (rotationCenter == this)
            {
                return this;
            }

            // 6 * 60 = 360 degrees, same as do nothing
            if (sixths % 6 == 0)
            {
                return this;
            }

            // This check comes after the early returns, so an Unknown direction is only logged
            // when a rotation would actually happen.
            if (rotationDirection == RotateDirection.Unknown)
            {
                LogIt.Error(this, "Pick a direction to rotate");
                return this;
            }

            // If rotating a negative direction, we can just flip the directions
            if (sixths < 0)
            {
                // C# keeps the sign on %, so -7 % 6 is -1 and passes the zero check above.
                // Flipping here turns -7 clockwise into 7 counter-clockwise, which the next step
                // reduces to 1.
                sixths *= -1;
                rotationDirection = rotationDirection == RotateDirection.Clockwise
                    ? RotateDirection.CounterClockwise
                    : RotateDirection.Clockwise;
            }            

            sixths = sixths % 6;
            // Rotation is applied to the offset from the center, and the center is added back at
            // the end.
            var thisRelativeToCenter = this - rotationCenter;

            if (rotationDirection == RotateDirection.Clockwise)
            {
                for (var i = 0; i < sixths; i++)
                {
                    // One 60-degree clockwise step in cube form turns (x, y, z) into (-z, -x, -y);
                    // the cube constructor keeps only the new x and z. Right (1, 0), cube (1, -1,
                    // 0), becomes cube (0, -1, 1), which is DownRight (0, 1).
                    thisRelativeToCenter = new VectorHex(-thisRelativeToCenter.Z, -thisRelativeToCenter.X,
                                                         -thisRelativeToCenter.Y);
                }
            }
            else if (rotationDirection == RotateDirection.CounterClockwise)
            {
                for (var i = 0; i < sixths; i++)
                {
                    // One counter-clockwise step turns (x, y, z) into (-y, -z, -x). Right, cube
                    // (1, -1, 0), becomes (1, 0, -1), which is UpRight (1, -1).
                    thisRelativeToCenter = new VectorHex(-thisRelativeToCenter.Y, -thisRelativeToCenter.Z,
                                                         -thisRelativeToCenter.X);
                }
            }

            var rotatedPosition = rotationCenter + thisRelativeToCenter;
            return rotatedPosition;
        }

        [PublicAPI]
        public VectorHex[] GetNeighbors() // Don't want to make this a property, imply creating new object each time.
        {
            // Allocates a fresh six-slot array on each call; callers that poll often can reuse a
            // buffer through GetNeighborsNonAlloc.
            var neighbors = new VectorHex[6];
            GetNeighborsNonAlloc(neighbors);
            return neighbors;
        }
        [PublicAPI]
        public VectorHex[] GetInRange(int distance)
        {
            // Negative distances yield an empty array, and distance 0 yields only the cell itself.
            if (distance < 0)
            {
                return new VectorHex[0];
            }

            if (distance == 0)
            {
                return new[] { this };
            }

            // The number of cells within distance d is 1 plus 6i for each ring i from 1 to d,
            // which equals 1 + 3d(d + 1). For d = 2 that is 1 + 6 + 12 = 19, which sizes the array
            // exactly.
            var sum = 1;
            for (var i = 1; i < distance + 1; i++)
            {
                sum += 6 * i;
            }

            var ret = new VectorHex[sum];
            var rollingSum = 0;
            // Walks the hexagon of cube offsets by ascending q, then by ascending inner variable,
            // with bounds that keep all three cube components within [-distance, distance]. For
            // distance 2 and q = 1, the inner range is max(-2, -3) to min(2, 1), i.e. -2..1, which
            // is four cells.
            for (var q = -distance; q <= distance; q++)
            {
                var lowestY = Mathf.Max(-distance, -q - distance);
                var highestY = Math.Min(distance, -q + distance);

                if (lowestY > highestY)
                {
                    LogIt.Error(this, "Error, lowestY should always be lower than highestY");
                }

                for (var r = lowestY; r <= highestY; r++)
                {
                    // Third cube component, chosen so that the three sum to zero.
                    var z = -q - r;
                    // Guards against writing past the precomputed size: an out-of-range slot is
                    // logged and skipped rather than throwing.
                    if (rollingSum < 0 || rollingSum >= ret.Length)
                    {
                        LogIt.Error(this, "OutOfRange for inRange");
                    }
                    else
                    {
                        // FromCubeCoordinates ignores its middle argument, so the offset added is
                        // axial (q, -q - r). The inner variable acts as cube y, and z becomes the
                        // offset's r.
                        ret[rollingSum++] = this + VectorHex.FromCubeCoordinates(q, r, z);
                    }
                }
            }

            return ret;
        }

        public void GetNeighborsNonAlloc(VectorHex[] sixNeighbors)
        {
            GetNeighborsNonAlloc(this, sixNeighbors);
        }

        /// <summary>
        /// Writes the six neighbors into a caller-owned array in the fixed order Right, UpRight,
        /// UpLeft, Left, DownLeft, DownRight, so the index of each direction stays stable. A null
        /// array is logged and left alone. A wrong length is logged but filled as far as it goes,
        /// and slots past index 5 keep their previous contents.
        /// </summary>
        public static void GetNeighborsNonAlloc(VectorHex center, VectorHex[] outputLengthSix)
        {
            if (outputLengthSix == null)
            {
                LogIt.Error("VectorHex", "GetNeighborsNonAlloc needs to be passed an existing array to store values.");
                return;
            }
            if (outputLengthSix.Length != 6)
            {
                LogIt.Error("VectorHex", "Expected array length 6! Smaller arrays will be missing values. Longer arrays will have junk values.");
            }
            if (outputLengthSix.Length >= 1)
            {
                outputLengthSix[0] = center + Right;
            }
            if (outputLengthSix.Length >= 2)
            {
                outputLengthSix[1] = center + UpRight;
            }
            if (outputLengthSix.Length >= 3)
            {
                outputLengthSix[2] = center + UpLeft;
            }
            if (outputLengthSix.Length >= 4)
            {
                outputLengthSix[3] = center + Left;
            }
            if (outputLengthSix.Length >= 5)
            {
                outputLengthSix[4] = center + DownLeft;
            }
            if (outputLengthSix.Length >= 6)
            {
                outputLengthSix[5] = center + DownRight;
            }
        }
        #endregion

        // Vectors
        private static readonly VectorHex m_Right = new VectorHex(+1, 0, CoordinateSystem.Axial);
        /// <summary>
        /// Axial offsets to the six neighbors: those with r -1 are named Up, those with r +1 Down,
        /// and each opposite pair sums to Zero.
        /// </summary>
        private static readonly VectorHex m_Left = new VectorHex(-1, 0, CoordinateSystem.Axial);
        private static readonly VectorHex m_UpRight = new VectorHex(+1, -1, CoordinateSystem.Axial);
        private static readonly VectorHex m_UpLeft = new VectorHex(+0, -1, CoordinateSystem.Axial);
        private static readonly VectorHex m_DownRight = new VectorHex(+0, +1, CoordinateSystem.Axial);
        private static readonly VectorHex DownLeftBacking = new VectorHex(-1, +1, CoordinateSystem.Axial);
        private static readonly VectorHex ZeroBacking = new VectorHex(0, 0, CoordinateSystem.Axial);

        [PublicAPI]
        public static VectorHex Right { get { return m_Right; } }

        [PublicAPI]
        public static VectorHex Left { get { return m_Left; } }

        [PublicAPI]
        public static VectorHex UpRight { get { return m_UpRight; } }

        [PublicAPI]
        public static VectorHex UpLeft { get { return m_UpLeft; } }

        [PublicAPI]
        public static VectorHex DownRight { get { return m_DownRight; } }

        [PublicAPI]
        public static VectorHex DownLeft { get { return DownLeftBacking; } }

        [PublicAPI]
        public static VectorHex Zero { get { return ZeroBacking; } }

        /// <summary>
        /// Shows the same cell in all three systems, with the column/row view labelled OddR, so
        /// conversions can be checked in logs.
        /// </summary>
        public override string ToString()
        {
            return "VectorHex [" +
                "Axial(" + Q + ", " + R + ")" + ", " +
                "OddR(" + col + ", " + row + ")" + ", " +
                "Cube(" + X + ", " + Y + ", " + Z + ")" + "]";
        }
    }
}
