/*
 * Art component for the cauldron that shows one child object per radius, with spritesPerRadius
 * indexed by radius minus one. For example, radius 2 activates entry 1 and hides all others. A
 * radius outside the array only logs a warning and leaves every object as it was. Null entries are
 * skipped.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexMagicCauldronBubbleArtPoolable : BubbleArtPoolable
    {
        public GameObject[] spritesPerRadius;

        public void UpdateSprites(int radius)
        {
            int rad = radius - 1;

            if (rad >= 0 && rad < spritesPerRadius.Length)
            {
                for (int i = 0; i < spritesPerRadius.Length; i++)
                {
                    if (spritesPerRadius[i] != null)
                    {
                        spritesPerRadius[i].SetActive(i == rad);
                    }
                }
            }
            else
            {
                LogIt.Warn(this, "Invalid radius and or sprite.");
            }
        }

        /// <summary>
        /// Hides every entry, whatever the radius.
        /// </summary>
        public void DisableSprites()
        {
            for (int i = 0; i < spritesPerRadius.Length; i++)
            {
                if (spritesPerRadius[i] != null)
                {
                    spritesPerRadius[i].SetActive(false);
                }
            }
        }
    }

}
