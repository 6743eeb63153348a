/*
 * Names two collection screen locations with explicit values: DEFAULT is 0 and INVENTORY is 1.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    public enum CollectionScreenLocations
    {
        DEFAULT = 0,
        INVENTORY = 1,
    }
}
