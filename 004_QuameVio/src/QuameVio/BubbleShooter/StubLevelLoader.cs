/*
 * Level loader whose load, save and byte-conversion overrides all throw NotImplementedException;
 * only the data path, resources path and file extension return real values. TryLoadFromResources
 * is not overridden here, so it keeps BaseLevelLoader's behaviour.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class StubLevelLoader : BaseLevelLoader
    {
        public override void Save(string filename, ILevelData levelData)
        {
            throw new NotImplementedException();
        }

        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            throw new NotImplementedException();
        }

        public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData)
        {
            throw new NotImplementedException();        
        }
        
        public override bool TryToBytes(ILevelData level, out byte[] bytes)
        {
            throw new NotImplementedException();
        }

        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
        {
            throw new NotImplementedException();
        }

        public override bool TryLoad(byte[] bytes, out ILevelData wheelLevel)
        {
            throw new NotImplementedException();
        }

        public override string DataPath
        {
            get
            {
                // Begins and ends with a slash, so it can sit between a folder path such as
                // Application.dataPath and a file name with no extra separator.
                return "/BubbleShooter/Resources/LevelData/";
            }
        }

        public override string ResourcesPath
        {
            get
            {
                // Ends with a slash so a file name can follow directly.
                return "LevelData/";
            }
        }


        public override string FileExtension
        {
            get
            {
                return ".bytes";
            }
        }
    }
}
