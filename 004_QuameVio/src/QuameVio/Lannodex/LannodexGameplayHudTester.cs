/*
 * Component that holds an inspector reference to a LannodexGameplayHud and defines no behaviour.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class LannodexGameplayHudTester : MonoBehaviour
	{
		[SerializeField] LannodexGameplayHud m_hud;

		LannodexGameplayHud hud { get { return m_hud; } }
		
	}
}
