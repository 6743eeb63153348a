/*
 * Reads and writes a fixed 26-byte FlatBuffers struct of boss counter-attack settings, read in
 * place from a ByteBuffer without copying. Each getter reads at a fixed offset from the stored
 * position, and the static creator writes the same layout through a FlatBufferBuilder.
 */
namespace QuameVio.BubbleShooter.FlatBuffers
{

using global::System;
using global::FlatBuffers;

public struct BossCounterAttack : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  /// <summary>
  /// Must run, directly or through __assign, before any getter, since every getter reads from this
  /// buffer and position.
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p.bb_pos = _i; __p.bb = _bb; }
  public BossCounterAttack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Any nonzero byte reads as true; byte 1 is padding, so the shorts start on a 2-byte boundary.
  /// </summary>
  public bool Enabled { get { return 0!=__p.bb.Get(__p.bb_pos + 0); } }
  public short HealthPercent { get { return __p.bb.GetShort(__p.bb_pos + 2); } }
  public short CoverPercent { get { return __p.bb.GetShort(__p.bb_pos + 4); } }
  public short RedWeight { get { return __p.bb.GetShort(__p.bb_pos + 6); } }
  public short BlueWeight { get { return __p.bb.GetShort(__p.bb_pos + 8); } }
  public short YellowWeight { get { return __p.bb.GetShort(__p.bb_pos + 10); } }
  public short GreenWeight { get { return __p.bb.GetShort(__p.bb_pos + 12); } }
  public short TealWeight { get { return __p.bb.GetShort(__p.bb_pos + 14); } }
  public short PurpleWeight { get { return __p.bb.GetShort(__p.bb_pos + 16); } }
  public short StoneWeight { get { return __p.bb.GetShort(__p.bb_pos + 18); } }
  public short ChompyWeight { get { return __p.bb.GetShort(__p.bb_pos + 20); } }
  public short DragonflyWeight { get { return __p.bb.GetShort(__p.bb_pos + 22); } }
  public short NumberOfAttacks { get { return __p.bb.GetShort(__p.bb_pos + 24); } }

  public static Offset<BossCounterAttack> CreateBossCounterAttack(FlatBufferBuilder builder, bool Enabled, short HealthPercent, short CoverPercent, short RedWeight, short BlueWeight, short YellowWeight, short GreenWeight, short TealWeight, short PurpleWeight, short StoneWeight, short ChompyWeight, short DragonflyWeight, short NumberOfAttacks) {
    // Aligns to 2 bytes and reserves 26; the builder writes backwards, so fields go in reverse:
    // NumberOfAttacks lands at offset 24, Enabled at 0.
    builder.Prep(2, 26);
    builder.PutShort(NumberOfAttacks);
    builder.PutShort(DragonflyWeight);
    builder.PutShort(ChompyWeight);
    builder.PutShort(StoneWeight);
    builder.PutShort(PurpleWeight);
    builder.PutShort(TealWeight);
    builder.PutShort(GreenWeight);
    builder.PutShort(YellowWeight);
    builder.PutShort(BlueWeight);
    builder.PutShort(RedWeight);
    builder.PutShort(CoverPercent);
    builder.PutShort(HealthPercent);
    // Fills byte 1, keeping HealthPercent at offset 2 as its getter expects.
    builder.Pad(1);
    builder.PutBool(Enabled);
    return new Offset<BossCounterAttack>(builder.Offset);
  }
}


}
