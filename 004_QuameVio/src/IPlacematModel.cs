/*
 * Declares a settable array of NpcPlacematData that any placemat model implementer must expose.
 */
using Quamevio.Scrabble;

public interface IPlacematModel
{
    NpcPlacematData[] npcs { get; set; }
}
