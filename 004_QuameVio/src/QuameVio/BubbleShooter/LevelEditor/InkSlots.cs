using UnityEngine;

namespace QuameVio.BubbleShooter.LevelEditor
{
	/// <summary>
	/// The level editor's panel of the two active paints.
	/// </summary>
	public class InkSlots : MonoBehaviour
	{
	}
}
