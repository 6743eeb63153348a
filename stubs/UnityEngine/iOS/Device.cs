// Stand-in for the Unity engine's UnityEngine.iOS device types. The device generations the code names.
// Not the engine: a plain host that lets the game's code run headless.
namespace UnityEngine.iOS
{
    public enum DeviceGeneration { Unknown = 0, iPhoneX = 41 }
}
