/*
 * Component that forces a Button onto its GameObject and holds one Button reference.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ABTestingCheatButton : MonoBehaviour
{
	Button m_abTestingCheatButton;
}
