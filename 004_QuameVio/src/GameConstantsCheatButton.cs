/*
 * A MonoBehaviour that has a single private Button field and no methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameConstantsCheatButton : MonoBehaviour {
    private Button m_gameConstantsCheatButton;
}
