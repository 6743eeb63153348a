/*
 * A bubble with no behavior of its own beyond installing its serialized art prefab at spawn.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class WoodBubble : BaseBubble
    {
        [SerializeField]
        private GameObject artPrefab;

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            base.OnSpawn();
        }
    }
}
