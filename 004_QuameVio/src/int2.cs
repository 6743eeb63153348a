using System;

/// <summary>
/// A pair of ints: a tile position or a tile size on the placemat grid.
/// </summary>
[Serializable]
public struct int2 : IEquatable<int2>
{
    public int x;
    public int y;

    public static readonly int2 zero = new int2(0, 0);

    public int2(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public int2(int v) : this(v, v)
    {
    }

    public static int2 operator +(int2 a, int2 b) { return new int2(a.x + b.x, a.y + b.y); }
    public static bool operator ==(int2 a, int2 b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(int2 a, int2 b) { return !(a == b); }

    public bool Equals(int2 other) { return this == other; }
    public override bool Equals(object obj) { return obj is int2 && this == (int2)obj; }
    public override int GetHashCode() { return (x * 397) ^ y; }
    public override string ToString() { return "int2(" + x + ", " + y + ")"; }
}
