/*
 * Serializable triple tying a BubbleColorMask to a GameObject and a Transform named placement; the
 * parameterless constructor leaves it colorless with both references null, and the other sets all
 * three fields.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter {
    [Serializable]
    public class ColorGameObjectPlacement
    {
        [BitMask(typeof(BubbleColorMask))]
        public BubbleColorMask color;
        public GameObject gameObject;
        public Transform placement;

        public ColorGameObjectPlacement()
        {
            color = BubbleColorMask.colorless;
            gameObject = null;
            placement = null;
        }

        public ColorGameObjectPlacement(BubbleColorMask color, GameObject gameObject, Transform placement)
        {
            this.color = color;
            this.gameObject = gameObject;
            this.placement = placement;
        }
    }
}
