using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Only axial Q and R are stored. Cube X, Y, Z and odd-R col, row are derived on each read.
    /// default(VectorHex) equals Zero.
    /// </summary>
    public struct VectorHex : System.IEquatable<VectorHex>
    {
        public enum CoordinateSystem
        {
            Unknown = 0,
            Axial,
            ColumnRow,
            Cube,
        }

        // 'Axial' : 'RQ' : Cartesian-like. It's fast for comparisons, but unintuitive to read.
        // In this system, the Z-axis is ignored.
        readonly int m_Q;
        readonly int m_R;
        
        // 'OddR', 'Odd-R', 'ColumnRow' : Column <-> Row, with cells of every other row offset to the R of it's neighbors.
        // This is more intuitive as this system uses the Cartesian plane convention of (X, Y) a.k.a. (Col, Row).
        // Converting to/from Axial requires a little more work.

        public int col { get { return X + (Z - (Z&1)) / 2; } }
        public int row { get { return Z; } }

        // 'Cube' coordinates, uses this convention : X + Y + Z = 0
        // this convention is an easy validation check and makes math easier
        // thanks to this convention, Y can be calculated when given X and Z
        // this way, we can more easily perform Distance calculations.
        public int Q { get { return m_Q; } }
        public int R { get { return m_R; } }
        public int X { get { return Q; } }
        public int Y { get { return -X - Z; } }
        public int Z { get { return R; } }

        public VectorHex(int qCol, int rRow, CoordinateSystem coordSystem)
        {
            switch (coordSystem)
            {
                case CoordinateSystem.Axial:
                    // axial coords can be used with QR as is
                    m_Q = qCol;
                    m_R = rRow;
                    break;
                case CoordinateSystem.ColumnRow:
                    // odd-R coords should be converted to QR with this algo
                    m_Q = qCol - (rRow-(rRow & 1)) / 2;
                    m_R = rRow;
                    break;
                default:
                    // Every system other than Axial and ColumnRow, Cube and Unknown included, is
                    // logged and its values read as axial. FromCubeCoordinates passes Axial
                    // instead.
                    LogIt.Error("VectorHex",$"unexpected coordSystem {coordSystem}. Assuming Axial.");
                    m_Q = qCol;
                    m_R = rRow;
                    break;
            }
        }

        public VectorHex(VectorHex other)
        {
            m_Q = other.Q;
            m_R = other.R;
        }
        
        /// <summary>
        /// Returns whether this VectorHex is equal to the other VectorHex.
        /// Equality means both Q and R equal.
        /// </summary>
        /// <param name="otherPosition">Another VectorHex</param>
        public bool Equals(VectorHex otherPosition)
        {
            return otherPosition.Q == Q && otherPosition.R == R;
        }

        public override bool Equals(object obj)
        {
            if (obj is VectorHex)
            {
                try
                {
                    VectorHex other = (VectorHex)obj;
                    return Equals(other);
                }
                catch (System.Exception e)
                {
                    LogIt.Error(this,$"Received {e}: {e.Message}");
                    return false;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // This must stay in step with Equals. Both use only Q and R, so equal positions always
            // hash alike.
            return Q.GetHashCode() ^ R.GetHashCode();
        }

        #region Math Operators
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
            // Negation goes through operator *, flipping Q and R; Y follows as -X-Z.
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

        #endregion Math Operators

        /// <summary>
        /// Constructs a VectorHex with Axial coordinates.
        /// </summary>
        public static VectorHex FromAxialCoordinates(int q, int r)
        {
            return new VectorHex(q, r, CoordinateSystem.Axial);
        }

        /// <summary>
        /// Constructs a VectorHex with Cube coordinates.
        /// VectorHex in Axial space ignores the yIgnored value.
        /// </summary>
        public static VectorHex FromCubeCoordinates(int x, int yIgnored, int z)
        {
            // x becomes Q and z becomes R. Y is always recomputed as -X-Z, so a y that breaks
            // x+y+z=0 is dropped without a check.
            return new VectorHex(x, z, CoordinateSystem.Axial);
        }

        /// <summary>
        /// Constructs a VectorHex with ColumnRow Coordinates.
        /// </summary>
        public static VectorHex FromColumnRowCoordinates(int column, int row)
        {
            return new VectorHex(column, row, CoordinateSystem.ColumnRow);
        }

        /// <summary>
        /// Returns true if this and 'position' are neighbors.
        /// </summary>
        public bool IsNeighbor(VectorHex position)
        {
            // A position is at distance 0 from itself, so it is never its own neighbor.
            return Distance(this, position) == 1;
        }

        /// <summary>
        /// Returns the number of steps to get from 'a' to 'b' on a hexagonal grid.
        /// </summary>
        public static int Distance(VectorHex a, VectorHex b)
        {
            // sum = |x1 - x2| + |y1 - y2| + |z1 - z2|
            // return sum / 2
            return (Mathf.Abs(a.X - b.X) +
                    Mathf.Abs(a.Y - b.Y) +
                    Mathf.Abs(a.Z - b.Z)) / 2;
        }

        /// <summary>
        /// Returns distance from this VectorHex to 'other' on a hexagonal grid.
        /// </summary>
        public int Distance(VectorHex other)
        {
            // The sum of the three cube differences is always even, so halving is exact. Example:
            // Zero to (2,-1) gives |2| + |1| + |1| = 4, which halves to 2.
            return Distance(this, other);
        }

        /// <summary>
        /// Gets an array of VectorHex representing the neighbors of this VectorHex.
        /// </summary>
        public VectorHex[] GetNeighbors()
        {
            // This allocates a new array on every call. GetNeighborsNonAlloc lets a caller reuse
            // one array of six.
            var six = new VectorHex[6];
            GetNeighborsNonAlloc(six);
            return six;
        }

        /// <summary>
        /// Fills the given array with the neighbors of this VectorHex.
        /// </summary>
        public void GetNeighborsNonAlloc(VectorHex[] sixNeighbors)
        {
            GetNeighborsNonAlloc(this, sixNeighbors);
        }

        /// <summary>
        /// Fills the given array with the neighbors of the given center VectorHex.
        /// </summary>
        public static void GetNeighborsNonAlloc(VectorHex center, VectorHex[] outputLengthSix)
        {
            // A null array returns without writing anything. A wrong length is only logged: the
            // slots that exist are still filled, and slots past the sixth are left as they were.
            if (outputLengthSix == null)
            {
                LogIt.Error("VectorHex", "GetNeighborsNonAlloc needs to be passed an existing array to store values.");
                return;
            }
            else if (outputLengthSix.Length != 6)
            {
                LogIt.Error("VectorHex", $"Expected array length 6! Smaller arrays will be missing values. Longer arrays will have junk values.");
            }

            // Slots are filled in the order Right, UpRight, UpLeft, Left, DownLeft, DownRight.
            // Index i and index (i+3)%6 are always opposite offsets, e.g. [0] = (1,0) and [3] =
            // (-1,0).
            if(outputLengthSix.Length >= 1)
                outputLengthSix[0] = center + Right;
            if(outputLengthSix.Length >= 2)
                outputLengthSix[1] = center + UpRight;
            if(outputLengthSix.Length >= 3)
                outputLengthSix[2] = center + UpLeft;
            if(outputLengthSix.Length >= 4)
                outputLengthSix[3] = center + Left;
            if(outputLengthSix.Length >= 5)
                outputLengthSix[4] = center + DownLeft;
            if(outputLengthSix.Length >= 6)
                outputLengthSix[5] = center + DownRight;
        }

        /// <summary>
        /// Returns the right neighbor of a given tile.
        /// Keep in mind the axial coordinate grid is tilted by 30 degrees
        /// the directions will not be intuitive.
        /// </summary>
        public static VectorHex Right { get { return m_Right; } }

        /// <summary>
        /// Returns the left neighbor of a given tile.
        /// Keep in mind the axial coordinate grid is tilted by 30 degrees
        /// the directions will not be intuitive.
        /// </summary>
        public static VectorHex Left { get { return m_Left; } }

        /// <summary>
        /// Returns the up right neighbor of a given tile.
        /// Keep in mind the axial coordinate grid is tilted by 30 degrees
        /// the directions will not be intuitive.
        /// </summary>
        public static VectorHex UpRight { get { return m_UpRight; } }

        /// <summary>
        /// Returns the up left neighbor of a given tile.
        /// Keep in mind the axial coordinate grid is tilted by 30 degrees
        /// the directions will not be intuitive.
        /// </summary>
        public static VectorHex UpLeft { get { return m_UpLeft; } }

        /// <summary>
        /// Returns the down right neighbor of a given tile.
        /// Keep in mind the axial coordinate grid is tilted by 30 degrees
        /// the directions will not be intuitive.
        /// </summary>
        public static VectorHex DownRight { get { return m_DownRight; } }

        /// <summary>
        /// Returns the down left neighbor of a given tile.
        /// Keep in mind the axial coordinate grid is tilted by 30 degrees
        /// the directions will not be intuitive.
        /// </summary>
        public static VectorHex DownLeft { get { return m_DownLeft; } }
        
        /// <summary>
        /// Returns a VectorHex with all coordinates set to zero.
        /// </summary>
        public static VectorHex Zero { get { return m_Zero; } }

        /// <summary>
        /// Each offset lies at distance 1 from Zero. Up means R decreases, so the neighbor sits on
        /// a lower row.
        /// </summary>
        private static readonly VectorHex m_Right = new VectorHex(1, 0, CoordinateSystem.Axial);
        private static readonly VectorHex m_Left = new VectorHex(-1, 0, CoordinateSystem.Axial);
        private static readonly VectorHex m_UpRight = new VectorHex(1, -1, CoordinateSystem.Axial);
        private static readonly VectorHex m_UpLeft = new VectorHex(0, -1, CoordinateSystem.Axial);
        private static readonly VectorHex m_DownRight = new VectorHex(0, 1, CoordinateSystem.Axial);
        private static readonly VectorHex m_DownLeft = new VectorHex(-1, 1, CoordinateSystem.Axial);
        private static readonly VectorHex m_Zero = new VectorHex(0, 0, CoordinateSystem.Axial);
        
        public override string ToString()
        {
            return $"VectorHex [Axial({Q}, {R}), OddR({col}, {row})]";
        }
    }
}
