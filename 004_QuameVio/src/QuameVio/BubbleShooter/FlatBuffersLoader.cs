using System.IO;

namespace QuameVio.BubbleShooter {
    /// <summary>
    /// The loader LevelLoader registers and saves through: it reads level files as the level-file
    /// loader does, and Save writes the level to the given path in the form it reads back.
    /// </summary>
    public class FlatBuffersLoader : LannodexLevelLoader
    {
        public override void Save(string filePath, ILevelData levelData)
        {
            byte[] bytes;
            if (this.TryToBytes(levelData, out bytes))
            {
                File.WriteAllBytes(filePath, bytes);
            }
        }
    }
}
