/*
 * Bubble art that exposes three anchor transforms set in the inspector (top, left and right), one
 * of which the three-way blast bubble picks by blast index as the parent for its blast effect.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
namespace QuameVio.Lannodex
{
    public class ThreeWayBubbleArtPoolable : BubbleArtPoolable
    {
        [SerializeField] private Transform m_topPosition;
        [SerializeField] private Transform m_leftPosition;
        [SerializeField] private Transform m_rightPosition;

        public Transform TopPosition
        {
            get { return m_topPosition; }
        }

        public Transform LeftPosition
        {
            get { return m_leftPosition; }
        }

        public Transform RightPosition
        {
            get { return m_rightPosition; }
        }
    }
}
