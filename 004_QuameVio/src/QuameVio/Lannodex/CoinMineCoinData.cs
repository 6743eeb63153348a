/*
 * Defines a coin type and a record holding an npc string, that type and a bag id.
 */
namespace QuameVio.Lannodex
{
    public enum CoinMineCoinType
    {
        HAPPY = 0,
        SAD = 1,
    }

    public struct CoinMineCoinData
    {
        public string npc;
        public CoinMineCoinType type;
        public int BagId;
    }
}
