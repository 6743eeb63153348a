/*
 * A component whose Show call only sets a private flag marking the menu as on.
 */
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    public class LocalizationDebugMenu : MonoBehaviour
    {
        bool isOn = false;

        public void Show()
        {
            isOn = true;
        }
    }
}
