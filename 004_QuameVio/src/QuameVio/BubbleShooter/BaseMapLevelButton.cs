using System;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A level's button on the map; OnClicked, wired to the button in the scene, raises ClickEvent
	/// unless the level is locked.
	/// </summary>
	public class BaseMapLevelButton : MonoBehaviour, IMapLevelButton
	{
		public event Action<IMapLevelButton> ClickEvent;

		public int levelIndex { get; set; }

		public bool locked { get; set; }

		public int starCount { get; set; }

		public virtual void Init()
		{
		}

		public void OnClicked()
		{
			if (!locked && ClickEvent != null)
			{
				ClickEvent(this);
			}
		}
	}
}
