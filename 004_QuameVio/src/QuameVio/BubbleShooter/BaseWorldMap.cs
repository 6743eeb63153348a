using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A map of level buttons, found among its children; a click on a button reaches
	/// OnMapLevelButtonClicked.
	/// </summary>
	public abstract class BaseWorldMap : MonoBehaviour
	{
		protected IMapLevelButton[] mapLevelButtons { get; private set; } = new IMapLevelButton[0];

		public virtual void Init()
		{
			mapLevelButtons = GetComponentsInChildren<IMapLevelButton>(true);
			foreach (IMapLevelButton button in mapLevelButtons)
			{
				button.Init();
			}
			Bind();
		}

		protected virtual void Bind()
		{
			foreach (IMapLevelButton button in mapLevelButtons)
			{
				button.ClickEvent += OnMapLevelButtonClicked;
			}
		}

		protected virtual void Unbind()
		{
			foreach (IMapLevelButton button in mapLevelButtons)
			{
				button.ClickEvent -= OnMapLevelButtonClicked;
			}
		}

		protected abstract void OnMapLevelButtonClicked(IMapLevelButton button);

		protected virtual void OnDestroy()
		{
			Unbind();
		}
	}
}
