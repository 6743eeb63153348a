/*
 * Serializable fields shared by characters and decorations: a model, an id, a name localization
 * key and a tile footprint that defaults to 2 by 2.
 */
using System;

namespace QuameVio.Lannodex {
    [Serializable]
    public class BasePlaceableData {
        public ModelData modelData;
        public bool isRainbowChestable;
        public string id = string.Empty;
        public string nameLocalizationId = string.Empty;
        public int2 tileSize = new int2(2, 2);
    }
}
