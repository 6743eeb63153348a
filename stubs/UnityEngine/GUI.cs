// Stand-in for the Unity engine's immediate-mode GUI types the code names (GUIContent). Nothing is drawn. Not the
// engine: a plain host that lets the game's code run headless.
namespace UnityEngine
{
    public class GUIContent { }
}
