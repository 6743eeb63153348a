using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// The icons of the level editor's palette.
	/// </summary>
	public class LevelEditorIconDatabase : ScriptableObject
	{
	}
}
