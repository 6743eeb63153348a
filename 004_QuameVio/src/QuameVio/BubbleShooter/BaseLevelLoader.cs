/*
 * Loads level data either from Unity Resources or through subclass-defined sources. The nullable
 * wrappers turn each Try method's false result into null. Resource loads strip a .txt or .bytes
 * extension, fetch a TextAsset, and hand it to the subclass's TryLoad for parsing. Saving, byte
 * conversion and parsing are left to subclasses, which also supply the base paths and the file
 * extension.
 */
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public abstract class BaseLevelLoader : ILevelLoader
    {
        public abstract string DataPath { get; }
        public abstract string ResourcesPath { get; }
        public abstract string FileExtension { get; }

        /// <summary>
        /// Returns the parsed level, or null when the subclass's TryLoadFromDownloadManager reports
        /// failure.
        /// </summary>
        public ILevelData LoadFromDownloadManager(string filename)
        {
            return TryLoadFromDownloadManager(filename, out ILevelData wheelLevel)
                ? (wheelLevel)
                : null;
        }

        public ILevelData LoadFromResources(string filename)
        {
            return TryLoadFromResources(filename, out ILevelData wheelLevel)
                ? wheelLevel
                : null;
        }

        /// <summary>
        /// Prefixes the subclass's ResourcesPath onto filename, so filename is relative to that
        /// folder.
        /// </summary>
        public virtual bool TryLoadFromResources(string filename, out ILevelData levelData)
        {
            return this.TryLoadFromResourcesPath(this.ResourcesPath + filename, out levelData);
        }

        /// <summary>
        /// Tries to load a specific from the resources folder.
        /// Try not to provide any file extenions.
        /// The resourcesPath we need to use is a little funky so we edit it if the extension is included
        /// </summary>
        /// <param name="resourcesPath"></param>
        /// <param name="levelData"></param>
        /// <returns></returns>
        public bool TryLoadFromResourcesPath(string resourcesPath, out ILevelData levelData)
        {
            // Path can be empty on base creation
            if (string.IsNullOrEmpty(resourcesPath))
            {
                levelData = null;
                return false;
            }

            // Resources.Load expects a path without an extension, so both extensions are removed.
            // Replace removes them anywhere in the path, not only at the end.
            string ppath = resourcesPath;
            if (ppath.EndsWith(".txt") || ppath.EndsWith(".bytes"))
            {
                ppath = ppath.Replace(".txt", string.Empty).Replace(".bytes", string.Empty);
            }

            string directory = System.IO.Path.GetDirectoryName(resourcesPath);
            TextAsset levelTextAsset = Resources.Load<TextAsset>(ppath);
            // Resources.Load returns null when no TextAsset exists at that path, and this becomes
            // a false result with null data.
            if (levelTextAsset == null)
            {
                levelData = null;
                return false;
            }

            return this.TryLoad(levelTextAsset, out levelData);
        }

        /// <summary>
        /// Makes filename end with FileExtension. An empty or null name yields FileExtension alone.
        /// For example, if FileExtension is ".bytes", then "level3.txt" becomes "level3.bytes".
        /// </summary>
        [PublicAPI]
        public string CorrectFileExtension(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return FileExtension;
            }

            if (filename.EndsWith(".txt") || filename.EndsWith(".bytes"))
            {
                filename = filename.Replace(".txt", string.Empty).Replace(".bytes", string.Empty);
            }

            filename += FileExtension;

            return filename;
        }

        public abstract void Save(string filePath, ILevelData levelData);
        public abstract bool TryLoadFromDownloadManager(string filename, out ILevelData levelData);
        public abstract bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData);
        public abstract bool TryToBytes(ILevelData level, out byte[] bytes);
        public abstract bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel);
        public abstract bool TryLoad(byte[] bytes, out ILevelData wheelLevel);
    }
}
