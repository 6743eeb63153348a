/*
 * Requires a Button on the same GameObject and holds one private field.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CopyPlayerDataDebugButton : MonoBehaviour
{
	private Button m_button;
}
