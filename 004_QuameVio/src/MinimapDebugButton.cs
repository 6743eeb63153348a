/*
 * A component that requires a Button on its object and declares one private Button field.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(Button))]
public class MinimapDebugButton : MonoBehaviour {

    private Button m_button;
}
