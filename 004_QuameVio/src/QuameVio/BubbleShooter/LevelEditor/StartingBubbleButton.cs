using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// One of the level's starting bubbles. A click steps it to the next color (colorless, then
	/// each single color) and raises ColorChangedEvent with its index; setting activeColorMask
	/// only shows the color.
	/// </summary>
	public class StartingBubbleButton : MonoBehaviour
	{
		private static readonly BubbleColorMask[] Colors = { BubbleColorMask.colorless, BubbleColorMask.red, BubbleColorMask.yellow, BubbleColorMask.green, BubbleColorMask.blue, BubbleColorMask.purple, BubbleColorMask.teal };

		[SerializeField]
		private int m_index;

		[SerializeField]
		private Button m_button;

		[SerializeField]
		private Image m_image;

		[SerializeField]
		private ColorUnityColorPair[] m_colors = new ColorUnityColorPair[0];

		private BubbleColorMask m_activeColorMask;

		public event Action<int, BubbleColorMask> ColorChangedEvent;

		public BubbleColorMask activeColorMask
		{
			get { return m_activeColorMask; }
			set
			{
				m_activeColorMask = value;
				foreach (ColorUnityColorPair pair in m_colors)
				{
					if (pair.m_colorMask == value)
					{
						m_image.color = pair.m_unityColor;
					}
				}
			}
		}

		private void OnEnable()
		{
			m_button.onClick.AddListener(HandleClicked);
		}

		private void OnDisable()
		{
			m_button.onClick.RemoveListener(HandleClicked);
		}

		private void HandleClicked()
		{
			activeColorMask = Colors[(Array.IndexOf(Colors, activeColorMask) + 1) % Colors.Length];
			if (ColorChangedEvent != null)
			{
				ColorChangedEvent(m_index, activeColorMask);
			}
		}
	}
}
