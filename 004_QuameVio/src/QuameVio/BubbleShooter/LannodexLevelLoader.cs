/*
 * Turns level files, Unity text assets and byte arrays into SmurfsLevelData objects, and level
 * data back into bytes. Binary input is decrypted, unzipped and then deserialized from JSON, and
 * TryToBytes runs the same chain in reverse (serialize, zip, encrypt), so its output is what
 * TryLoad(byte[]) expects. Text input is tried first as an encrypted string and then as plain
 * JSON. The path-based entry points read a file and pass its text or bytes to these routines. Most
 * failures are logged and reported as false with null level data.
 */
using System.IO;
using FullInspector;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.BubbleShooter {
    public class LannodexLevelLoader : BaseLevelLoader
    {
        

        public LannodexLevelLoader() { }

        public override string DataPath { get { return "/Lannodex/Resources/LannodexLevelData/"; } }
        /// <summary>
        /// This loader uses a binary extension, while the text loader uses .txt.
        /// </summary>
        public override string FileExtension { get { return ".bytes"; } }

        
        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            LogIt.Garth(this, "TryLoadFromDownloadManager(" + filename + ", out ILevelData)");
            // The name goes through the base class's CorrectFileExtension before the download
            // manager maps it to a local path. The log lines on either side show the name as given
            // and as corrected.
            filename = CorrectFileExtension(filename);
            LogIt.Garth(this, "TryLoadFromDownloadManager filename corrected to " + filename);
            string absolutePath = ServerService.DownloadManager.Instance.GetLocalPath(filename);
            // If the path is empty or missing on disk, the not-found branch of
            // TryLoadFromAbsolutePath returns false.
            return this.TryLoadFromAbsolutePath(absolutePath, out levelData);
        }


        public override bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData)
        {
            // An empty path or a missing file is rejected up front with a warning, not an error.
            if (string.IsNullOrEmpty(absolutePath) || !File.Exists(absolutePath))
            {
                LogIt.Warn("LevelLoader", "Could not find a downloaded file for " + absolutePath);
                levelData = null;
                return false;
            }

            // A .txt file is first read as text and tried as an encrypted or plain JSON string. If
            // that fails, control falls through and the same file is read again as binary below.
            if (absolutePath.EndsWith(".txt") && File.Exists(absolutePath))
            {
                string levelString = File.ReadAllText(absolutePath);
                if (!string.IsNullOrEmpty(levelString) && this.TryLoadFromString(levelString, out levelData))
                {
                    return true; // success
                }
            }

            // Any path that does not end in .txt goes straight to the binary route, and that
            // result is returned with no further fallback.
            if (File.Exists(absolutePath))
            {
                byte[] data = File.ReadAllBytes(absolutePath);
                return this.TryLoad(data, out levelData);
            }

            // This line is reached only if the file no longer exists by now, because the first
            // check already returned for a missing file.
            LogIt.Error(this, "Could not load absolutePath " + absolutePath);
            levelData = null;
            return false;
        }


        public override string ResourcesPath {
            get { return "LannodexLevelData/"; }
        }

        public override void Save(string filenameWithoutExtension, ILevelData levelData)
        {
            // Saving only logs an error; nothing is written, and levelData is not used.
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

			// The raw bytes are tried first. An asset whose bytes fail to decrypt and unzip falls
			// back to its text, which TryLoadFromString tries as encrypted and then as plain JSON.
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
            // An empty array is rejected before decryption, so Decrypt never receives zero bytes.
            if (binary == null || binary.Length <= 0)
            {
                LogIt.Error("LocalLevelLoader", "null or empty binary byte array");
                levelData = null;
                return false;
            }

            byte[] decryptedBytes = null;
            try
            {
                // If Decrypt throws, the exception is only logged and decryptedBytes stays null,
                // which sends the input to the unencrypted branch below. If Decrypt returns null
                // or empty without throwing, the load fails at once.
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
            // Null here means decryption threw. The input is then treated as zipped but not
            // encrypted and unzipped directly, and an unzip exception in this branch returns
            // false.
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
                // A decrypted payload that is not zipped is logged and fails the load.
                json = StringCompression.Unzip(decryptedBytes);
            }

            // An empty result from either unzip branch fails the load before deserialization is
            // attempted.
            if (string.IsNullOrEmpty(json))
            {
                LogIt.Error("LocalLevelLoader", "Error uncompressing");
                levelData = null;
                return false;
            }
            return TryLoadFromDecryptedString(json, out levelData);
        }

        public override bool TryToBytes(ILevelData level, out byte[] bytes)
        {
            try
            {
                // The as cast gives null for any level that is not a SmurfsLevelData, and that
                // null is handed to the serializer.
                QuameVio.Lannodex.SmurfsLevelData data = level as QuameVio.Lannodex.SmurfsLevelData;            
                // The steps serialize, zip and encrypt are the exact reverse of TryLoad(byte[]),
                // which decrypts, unzips and deserializes, so these bytes load through that
                // method's decrypted branch.
                string jsonLevelContent = SerializationHelpers.SerializeToContent<QuameVio.Lannodex.SmurfsLevelData, JsonNetSerializer>(data);
                byte[] compressedLevel = StringCompression.Zip(jsonLevelContent);
                bytes = Encryption.Encrypt(compressedLevel);
                return true;
            }
            catch (System.Exception e)
            {
                // A failure anywhere in the chain is logged and reported as false with null bytes.
                LogIt.Error(this, "TryToBytes received " + e + ": " + e.Message);
                bytes = null;
                return false;
            }
        }





        // Old things that shouldn't get called, but are kept in just in case



        private static void OldStaticSave<T>(string fileNameWithExt, T levelData, string saveDirectoryPath, bool encrypted = true, bool compress = true)
        {
            // Every argument is ignored; the method only logs an error, like Save.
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
                // Success only means that deserialization did not throw; the result is returned as
                // the level data without further checks.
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
            // levelData is set to null first, so every early return leaves it assigned.
            levelData = null;
            if (string.IsNullOrEmpty(encryptedJson))
            {
                return false;
            }

            string json;
            try
            {
                // The string form is expected to decrypt straight to JSON, with no unzip step,
                // unlike the byte form.
                json = Encryption.Decrypt(encryptedJson);
            }
            catch (System.Exception e)
            {
                // This is logged as a warning rather than an error because TryLoadFromString goes
                // on to try the same string as plain JSON. The log includes the full input string.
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

            // A plain JSON string reaches the second branch only after the encrypted attempt has
            // failed and logged its warning.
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
                // When both attempts fail, the whole input string is logged as an error.
                LogIt.Error("LocalLevelLoader", "Unable to process levelString.\n" + levelString);
                levelData = null;
                return false;
            }
            
        }
        

    }
}
