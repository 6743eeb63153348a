/*
 * Steps the super color through six bubble colors and shows only the preview object for the
 * current color. NextColor advances the cycle and raises NewSuperColorPicked, which the level
 * editor stores in its level data. Setting the color property only updates the preview and raises
 * nothing, so assigning it from a loaded level is not reported as an edit.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SuperColorPicker : MonoBehaviour
    {
        public event Action<BubbleColorMask> NewSuperColorPicked;
        
        private BubbleColorMask m_color;
        public  BubbleColorMask color
        {
            get
            {
                return m_color;
            }
            set
            {
                m_color = value;
                ActivateGameObject(this.m_color);
            }
        }

        [SerializeField]
        private GameObject m_redBubbleObject;
        
        [SerializeField]
        private GameObject m_blueBubbleObject;
        
        [SerializeField]
        private GameObject m_greenBubbleObject;
        
        [SerializeField]
        private GameObject m_purpleBubbleObject;
        
        [SerializeField]
        private GameObject m_tealBubbleObject;
        
        [SerializeField]
        private GameObject m_yellowBubbleObject;
        
        /// <summary>
        /// Order is blue, green, purple, red, teal, yellow, then back to blue. Any other value,
        /// such as one from older level data, moves to red.
        /// </summary>
        public void NextColor()
        {
            switch (this.m_color)
            {
                case BubbleColorMask.blue:
                    this.m_color = BubbleColorMask.green;
                    break;
                case BubbleColorMask.green:
                    this.m_color = BubbleColorMask.purple;
                    break;
                case BubbleColorMask.purple:
                    this.m_color = BubbleColorMask.red;
                    break;
                case BubbleColorMask.red:
                    this.m_color = BubbleColorMask.teal;
                    break;
                case BubbleColorMask.teal:
                    this.m_color = BubbleColorMask.yellow;
                    break;
                case BubbleColorMask.yellow:
                    this.m_color = BubbleColorMask.blue;
                    break;
                default:
                    Debug.Log("No existing super color found. (Super old level data?) Going to move to red.");
                    this.m_color = BubbleColorMask.red;
                    break;
            }
            
            ActivateGameObject(this.m_color);

            if (NewSuperColorPicked != null)
            {
                NewSuperColorPicked.Invoke(this.m_color);
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name. For a listed color exactly one object
        /// stays active; for any other value none do. All six objects must be assigned.
        /// </summary>
        private void ActivateGameObject(BubbleColorMask m_color)
        {
            this.m_redBubbleObject.SetActive(m_color == BubbleColorMask.red);
            this.m_blueBubbleObject.SetActive(m_color == BubbleColorMask.blue);
            this.m_greenBubbleObject.SetActive(m_color == BubbleColorMask.green);
            this.m_purpleBubbleObject.SetActive(m_color == BubbleColorMask.purple);
            this.m_tealBubbleObject.SetActive(m_color == BubbleColorMask.teal);
            this.m_yellowBubbleObject.SetActive(m_color == BubbleColorMask.yellow);
        }
    }
}
