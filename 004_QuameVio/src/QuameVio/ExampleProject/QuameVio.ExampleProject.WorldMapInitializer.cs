/*
 * Calls Init on the assigned world map in Awake, before this object's first Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;

namespace QuameVio.ExampleProject
{
	public class WorldMapInitializer : MonoBehaviour
	{
        public BaseWorldMap worldmap;

		protected virtual void Awake()
		{
			worldmap.Init();
		}
	}
}
