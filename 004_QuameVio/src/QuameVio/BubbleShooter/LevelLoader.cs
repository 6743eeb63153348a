/*
 * Single shared loader that passes each operation to a list of loader implementations and tries
 * them in registration order. The first implementation that reports success supplies the result.
 * An exception from one is logged and the next is tried. If none succeeds, the out value is null
 * and false is returned. Only a FlatBuffersLoader is registered, in the private constructor;
 * saving goes only to FlatBuffersLoader entries, and the path and extension properties come from
 * the first entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class LevelLoader : BaseLevelLoader
    {
        /// <summary>
        /// Exposed through the interface; the private constructor makes this the only instance.
        /// </summary>
        public static readonly ILevelLoader Instance = new LevelLoader();

        /// <summary>
        /// Order matters: earlier entries are tried first, and entry 0 supplies the path
        /// properties.
        /// </summary>
        private readonly List<ILevelLoader> m_implementations = new List<ILevelLoader>();

        private LevelLoader      ()
        {
            m_implementations.Add(new FlatBuffersLoader());
        }

        /// <summary>
        /// Returns at the first implementation that loads the file; a false result or an exception
        /// moves on to the next.
        /// </summary>
        public override bool TryLoadFromResources(string filename, out ILevelData levelData)
        {
            foreach (ILevelLoader implementation in m_implementations)
            {
                try
                {
                    if (implementation.TryLoadFromResources(filename, out levelData))
                    {
                        return true;
                    }
                }
                catch
                {
                    LogIt.Error(this, "Exception on TryLoadFromResources");
                }
            }

            // Reached only when every implementation failed or threw, so callers get null together
            // with false.
            levelData = null;
            return false;
        }

        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            foreach (ILevelLoader implementation in m_implementations)
            {
                try
                {
                    if (implementation.TryLoadFromDownloadManager(filename, out levelData))
                    {
                        return true;
                    }
                }
                catch
                {
                    LogIt.Error(this, "Exception on TryLoadFromDownloadManager");
                }
            }

            levelData = null;
            return false;
        }
        
        public override void Save(string filePath, ILevelData levelData)
        {
            // With no implementations, nothing is written and the failure is only logged.
            if (m_implementations == null || m_implementations.Count <= 0)
            {
                LogIt.Error(this, "No Implementations.");
                return;
            }

            foreach (ILevelLoader implementation in m_implementations)
            {
                try
                {
                    // Unlike the load methods this does not stop at the first match, so each
                    // FlatBuffersLoader entry saves to the same path.
                    if (implementation is FlatBuffersLoader)
                    {
                        implementation.Save(filePath, levelData);
                    }
                }
                catch
                {
                    // A failed save is logged with the implementation's type, and the caller is
                    // not told.
                    LogIt.Error(this, "Exception in Save " + implementation.GetType());
                }
            }
        }

        public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData)
        {
            foreach (ILevelLoader implementation in m_implementations)
            {
                try
                {
                    if (implementation.TryLoadFromAbsolutePath(absolutePath, out levelData))
                    {
                        return true;
                    }
                }
                catch
                {
                    LogIt.Error(this, "Exception on TryLoadFromAbsolutePath");
                }
            }

            levelData = null;
            return false;
        }

        public override bool TryToBytes(ILevelData level, out byte[] bytes)
        {
            for (int x = 0; x < m_implementations.Count; x++)
            {
                try
                {
                    // An implementation that returns false is skipped without logging.
                    if (!m_implementations[x].TryToBytes(level, out bytes))
                    {
                        continue;
                    }


                    // A result counts only if it is longer than four bytes, so a 4-byte array is
                    // logged as a failure and the next implementation is tried.
                    if (bytes != null && bytes.Length > 4)
                    {
                        return true;
                    }

                    LogIt.Error(this, "Received a null bytes from Implementations[" + x + "] " + m_implementations[x]);
                }
                catch
                {
                    LogIt.Error(this, "Exception on TryToBytes");
                }
            }

            // Reset here because a failed or throwing implementation may have left bytes assigned.
            bytes = null;
            return false;
        }

        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
        {
            foreach (ILevelLoader implementation in m_implementations)
            {
                LogIt.Garth(this, "TryLoad using loader " + implementation);
                try
                {
                    if (implementation.TryLoad(levelTextAsset, out wheelLevel))
                    {
                        return true;
                    }
                }
                catch
                {
                    LogIt.Error(this, "Exception on TryLoad(TextAsset)");
                }
            }

            wheelLevel = null;
            return false;
        }

        public override bool TryLoad(byte[] bytes, out ILevelData wheelLevel)
        {
            foreach (ILevelLoader implementation in m_implementations)
            {
                try
                {
                    if (implementation.TryLoad(bytes, out wheelLevel))
                    {
                        return true;
                    }
                }
                catch
                {
                    LogIt.Error(this, "Exception on TryLoad(byte[])");
                }
            }

            wheelLevel = null;
            return false;
        }
        
        public override string DataPath
        {
            get
            {
                // Taken from the first implementation only; with none registered, the error is
                // logged and null is returned.
                if (m_implementations.Count > 0)
                {
                    return m_implementations[0].DataPath;
                }
                else
                {
                    LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
                    return null;
                }
            }

        }

        public override string ResourcesPath
        {
            get
            {
                // Same rule as DataPath: the first implementation's value, or null with an error.
                if (m_implementations.Count > 0)
                {
                    return m_implementations[0].ResourcesPath;
                }
                else
                {
                    LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
                    return null;
                }
            }
        }

        public override string FileExtension
        {
            get
            {
                if (m_implementations.Count > 0)
                {
                    // Same rule as DataPath: the first implementation's value, or null with an
                    // error.
                    return m_implementations[0].FileExtension;
                }
                else
                {
                    LogIt.Error(this, "Please RegisterImplementation your project specific implementation.");
                    return null;
                }
            }
        }
    }
}
