/*
 * Two serializable pairings of a BubbleColorMask with either a Unity Color or a GameObject, each
 * mask field tagged with a BitMask attribute naming the flags type. The parameterless constructors
 * start from colorless with black or a null object; the others take both values directly.
 */
using System;
using UnityEngine;

namespace QuameVio.BubbleShooter {
    [Serializable]
    public class ColorUnityColorPair
    {
        [BitMask(typeof(BubbleColorMask))]
        public BubbleColorMask m_colorMask;
        public Color m_unityColor;

        public ColorUnityColorPair()
        {
            m_colorMask = BubbleColorMask.colorless;
            m_unityColor = Color.black;
        }

        public ColorUnityColorPair(BubbleColorMask colorMask, Color color)
        {
            this.m_colorMask = colorMask;
            this.m_unityColor = color;
        }
    }
    
    [Serializable]
    public class ColorGameObjectPair
    {
        [BitMask(typeof(BubbleColorMask))]
        public BubbleColorMask color;
        public GameObject gameObject;

        public ColorGameObjectPair()
        {
            color = BubbleColorMask.colorless;
            gameObject = null;
        }

        public ColorGameObjectPair(BubbleColorMask color, GameObject gameObject)
        {
            this.color = color;
            this.gameObject = gameObject;
        }
    }
}
