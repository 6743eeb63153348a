/*
 * Gives a string key naming the icon that the level editor shows.
 */
namespace QuameVio.BubbleShooter.LevelEditor
{
    public interface INeedLevelEditorIcon
    {
        string iconKey { get; }
    }
}
