/// <summary>
/// Groups four unsigned 32-bit integers into one internal value type.
/// </summary>
internal struct SwrveABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
