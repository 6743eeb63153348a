using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// A palette entry of the level editor. A left click on it raises LeftClickEvent and a right
	/// click RightClickEvent, which make it the editor's first or second paint.
	/// </summary>
	public abstract class BasePaintable : MonoBehaviour, IPaintable, IPointerClickHandler
	{
		[SerializeField]
		private bool m_clickOnly;

		[SerializeField]
		private string m_iconKey;

		public event Action<BasePaintable> LeftClickEvent;
		public event Action<BasePaintable> RightClickEvent;

		public bool isHovering { get; private set; }

		public bool clickOnly { get { return m_clickOnly; } }

		public string iconKey { get { return m_iconKey; } }

		/// <summary>
		/// Called to paint the cell under the pointer.
		/// </summary>
		public abstract void OnClick(LevelEditor levelEditor, VectorHex gridPosition);

		public virtual void OnHoverEnter(LevelEditor levelEditor, VectorHex gridPosition)
		{
			isHovering = true;
		}

		public virtual void OnHoverStay(LevelEditor levelEditor, VectorHex gridPosition)
		{
		}

		public virtual void OnHoverExit(LevelEditor levelEditor)
		{
			isHovering = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Buttons other than left and right are ignored.
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				OnLeftClick(eventData);
			}
			else if (eventData.button == PointerEventData.InputButton.Right)
			{
				OnRightClick(eventData);
			}
		}

		/// <summary>
		/// Overrides that skip the base call stop LeftClickEvent from being raised.
		/// </summary>
		protected virtual void OnLeftClick(PointerEventData eventData)
		{
			if (LeftClickEvent != null)
			{
				LeftClickEvent(this);
			}
		}

		/// <summary>
		/// Overrides that skip the base call stop RightClickEvent from being raised.
		/// </summary>
		protected virtual void OnRightClick(PointerEventData eventData)
		{
			if (RightClickEvent != null)
			{
				RightClickEvent(this);
			}
		}
	}
}
