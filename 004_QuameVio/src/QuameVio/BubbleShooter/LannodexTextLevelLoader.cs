/*
 * Turns level files, text assets and byte arrays into SmurfsLevelData, and level data back into
 * bytes. It declares .txt as its file extension and uses its own data folder. Text is tried first
 * as an encrypted string, then as plain JSON. Bytes are decrypted, unzipped and deserialized, and
 * TryToBytes produces bytes in that same encrypted, zipped form. File-path loads take the text
 * route for .txt paths and fall back to the byte route.
 */
using System.IO;
using FullInspector;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter {
    public class LannodexTextLevelLoader : BaseLevelLoader
    {
        

        public LannodexTextLevelLoader() { }

        public override string DataPath { get { return "/Lannodex/Resources/LannodexTextLevelData/"; } }
        /// <summary>
        /// Text extension; the binary loader uses .bytes for the same kind of data.
        /// </summary>
        public override string FileExtension { get { return ".txt"; } }


        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            // The name is normalized by the base class's CorrectFileExtension before the download
            // manager turns it into a local path.
            filename = CorrectFileExtension(filename);
            string absolutePath = ServerService.DownloadManager.Instance.GetLocalPath(filename);
            // If the resolved path is empty or does not exist, the not-found branch below returns
            // false.
            return this.TryLoadFromAbsolutePath(absolutePath, out levelData);
        }


        public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData)
        {
            // A missing file is a warning here, not an error.
            if (string.IsNullOrEmpty(absolutePath) || !File.Exists(absolutePath))
            {
                LogIt.Warn("LevelLoader", "Could not find a downloaded file for " + absolutePath);
                levelData = null;
                return false;
            }

            // Paths ending in .txt are read as text first. If the string routes fail, the code
            // falls through and the same file is read as bytes.
            if (absolutePath.EndsWith(".txt") && File.Exists(absolutePath))
            {
                string levelString = File.ReadAllText(absolutePath);
                if (!string.IsNullOrEmpty(levelString) && this.TryLoadFromString(levelString, out levelData))
                {
                    return true; // success
                }
            }

            // Files with any other extension skip the text attempt, and the binary result is
            // returned as is.
            if (File.Exists(absolutePath))
            {
                byte[] data = File.ReadAllBytes(absolutePath);
                return this.TryLoad(data, out levelData);
            }

            // This line is reached only if the file disappeared after the first existence check
            // passed.
            LogIt.Error(this, "Could not load absolutePath " + absolutePath);
            levelData = null;
            return false;
        }


        public override string ResourcesPath {
            get { return "LannodexLevelData/"; }
        }

        public override void Save(string filenameWithoutExtension, ILevelData levelData)
        {
            // Saving only logs an error; levelData is not written anywhere.
            LogIt.Error("LocalLevelEditor", "Only supported in the Editor");
        }

        /// <summary>
        /// Loads the level from levelTextAsset, first as bytes, then as a string.
        /// </summary>
        /// <param name="levelTextAsset"></param>
        /// <param name="wheelLevel"></param>
        /// <returns></returns>
        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
        {
            if (levelTextAsset == null)
            {
                LogIt.Error(this, "Cannot load a null levelTextAsset");
                wheelLevel = null;
                return false;
            }
			// Raw bytes are tried before text, so a text asset holding encrypted, zipped content
			// loads on this first attempt.
			if (levelTextAsset.bytes != null && this.TryLoad(levelTextAsset.bytes, out wheelLevel))
            {
                LogIt.Garth(this, "success: TryLoad(levelTextAsset.bytes, out wheelLevel)");
                return true;
            }

            // byte[] didn't work, it must be a string
            string levelString = levelTextAsset.text;
            return this.TryLoadFromString(levelString, out wheelLevel);
        }



        public override bool TryLoad(byte[] binary, out ILevelData levelData)
        {
            // Null or zero-length input is rejected before any decryption is attempted.
            if (binary == null || binary.Length <= 0)
            {
                LogIt.Error("LocalLevelLoader", "null or empty binary byte array");
                levelData = null;
                return false;
            }

            byte[] decryptedBytes = null;
            try
            {
                // An exception from Decrypt is logged and swallowed, leaving decryptedBytes null
                // so the unencrypted branch below runs. A null or empty result without an
                // exception ends the load right away.
                decryptedBytes = Encryption.Decrypt(binary);
                if (decryptedBytes == null || decryptedBytes.Length <= 0)
                {
                    LogIt.Error("LocalLevelLoader", "null or empty byte array");
                    levelData = null;
                    return false;
                }
            }
            catch (System.Exception e)
            {
                LogIt.Error("LocalLevelLoader", "TryLoadFromByteArray received e " + e + ": " + e.Message);
            }

            string json;
            // This branch handles input that is zipped but not encrypted. An unzip exception here
            // is caught and returns false.
            if (decryptedBytes == null)
            {
                try
                {
                    json = StringCompression.Unzip(binary);
                }
                catch (System.Exception e)
                {
                    LogIt.Error("LocalLevelLoader", "Error decompressing. Received " 
                        + e + ": " + e.Message);
                    levelData = null;
                    return false;
                }
            }
            else
            {
                // A non-zipped decrypted payload gives null here, and the load returns false.
                json = StringCompression.Unzip(decryptedBytes);
            }

            // An empty JSON string from either branch stops the load before deserialization.
            if (string.IsNullOrEmpty(json))
            {
                LogIt.Error("LocalLevelLoader", "Error uncompressing");
                levelData = null;
                return false;
            }
            return TryLoadFromDecryptedString(json, out levelData);
        }

        /// <summary>
        /// Level data to bytes: JSON serialization, then zip, then encryption, which is the order
        /// TryLoad(byte[]) undoes.
        /// </summary>
        public override bool TryToBytes(ILevelData level, out byte[] bytes)
        {
            try
            {
                // For a level that is not a SmurfsLevelData, the cast yields null, and null is
                // what gets serialized.
                QuameVio.Lannodex.SmurfsLevelData data = level as QuameVio.Lannodex.SmurfsLevelData;            
                string jsonLevelContent = SerializationHelpers.SerializeToContent<QuameVio.Lannodex.SmurfsLevelData, JsonNetSerializer>(data);
                byte[] compressedLevel = StringCompression.Zip(jsonLevelContent);
                bytes = Encryption.Encrypt(compressedLevel);
                return true;
            }
            catch (System.Exception e)
            {
                // On any exception, bytes is null and the method returns false.
                LogIt.Error(this, "TryToBytes received " + e + ": " + e.Message);
                bytes = null;
                return false;
            }
        }





        // Old things that shouldn't get called, but are kept in just in case



        private static void OldStaticSave<T>(string fileNameWithExt, T levelData, string saveDirectoryPath, bool encrypted = true, bool compress = true)
        {
            // The arguments are unused; the method only logs an error.
            LogIt.Error("LocalLevelEditor", "Only supported in the Editor");
        }

        /// <summary>
        /// Tries to load the assumed unencrypted string from a file we have already verified to exist
        /// </summary>
        /// <param name="json">json string</param>
        /// <param name="levelData"></param>
        /// <returns>returns the loaded level data</returns>
        private static bool TryLoadFromDecryptedString(string json, out ILevelData levelData)
        {
            try
            {
                // True is returned whenever deserialization does not throw, whatever value it
                // produces.
                levelData = SerializationHelpers.DeserializeFromContent<QuameVio.Lannodex.SmurfsLevelData, JsonNetSerializer>(json);
                return true;
            }
            catch (System.Exception e)
            {
                LogIt.Error("LocalLevelLoader", "Received " + e + ": " + e.Message);
                levelData = null;
                return false;
            }
        }

        private static bool TryLoadFromEncryptedString(string encryptedJson, out ILevelData levelData)
        {
            // levelData is assigned before the empty check so that the early return leaves it
            // null.
            levelData = null;
            if (string.IsNullOrEmpty(encryptedJson))
            {
                return false;
            }

            string json;
            try
            {
                // Decrypting the string yields JSON directly; unlike the byte route, no unzip step
                // is applied.
                json = Encryption.Decrypt(encryptedJson);
            }
            catch (System.Exception e)
            {
                // This is logged as a warning because the caller goes on to try the string as
                // plain JSON. The message includes the input's length and full text.
                LogIt.Warn("LocalLevelLoader", "decryption attempt received " + e
                    + ": " + e.Message + ", encryptedJson.Length: " + encryptedJson.Length
                    + ", encryptedJson: " + encryptedJson);
                return false;
            }

            return TryLoadFromDecryptedString(json, out levelData);
        }

        private bool TryLoadFromString(string levelString, out ILevelData levelData)
        {
            if (string.IsNullOrEmpty(levelString))
            {
                LogIt.Error(this, "Cannot TryLoadFromString a null or empty levelString.");
                levelData = null;
                return false;
            }

            // Order matters: the encrypted attempt runs first, and plain JSON is tried only after
            // it fails and has logged its warning.
            if (TryLoadFromEncryptedString(levelString, out levelData))
            {
                return true;
            }
            else if (TryLoadFromDecryptedString(levelString, out levelData))
            {
                return true;
            }
            else
            {
                // Both attempts failed, so the full string is logged and the result is null.
                LogIt.Error("LocalLevelLoader", "Unable to process levelString.\n" + levelString);
                levelData = null;
                return false;
            }
            
        }
        

    }
}
