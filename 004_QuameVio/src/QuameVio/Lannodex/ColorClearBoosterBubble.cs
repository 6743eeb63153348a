/*
 * A booster bubble that always reports layer 2 and spawns its art from a serialized prefab. It
 * exposes a screenshake intensity and a per-color lookup of pop effect pairs for use by other
 * code.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class ColorClearBoosterBubble : BaseBubble
    {
        [SerializeField]
        private GameObject m_artPrefab;
        [SerializeField]
        private ColorGameObjectPair[] popEffectPrefabPairs; 
        [SerializeField, Header("Screenshake")]
        private float m_initialScreenshakeIntensity;
        private Dictionary<BubbleColorMask, ColorGameObjectPair> m_popEffectPrefabs;
        
        public override int layer
        {
            get { return 2; }
        }

        public float InitialScreenshakeIntensity { get { return this.m_initialScreenshakeIntensity; } }

        public Dictionary<BubbleColorMask, ColorGameObjectPair> PopEffectPrefabs
        {
            get
            {
                // Built once, on first access, from the serialized pairs, so later edits to the
                // array are not reflected. Two pairs with the same color make Dictionary.Add throw
                // an ArgumentException.
                if (m_popEffectPrefabs == null)
                {
                    m_popEffectPrefabs = new Dictionary<BubbleColorMask, ColorGameObjectPair>();
                    foreach (var pair in popEffectPrefabPairs)
                    {
                        m_popEffectPrefabs.Add(pair.color, pair);
                    }
                }

                return m_popEffectPrefabs;
            }
        }


        public override void OnSpawn()
        {
            // The art is set before base.OnSpawn runs.
            SetArt(m_artPrefab, artPlacement);
            base.OnSpawn();
        }
    }
}
