/*
 * Loads level data of any reference type from a Resources text asset or a file on disk, trying
 * formats in a fixed order: encrypted and compressed bytes, compressed-only bytes, encrypted JSON
 * text, then plain JSON. The Try methods report failure through their bool result and a default
 * out value, so callers can fall through to the next format. The public loaders return null when
 * no format parses. Decryption, decompression and JSON parsing go through Encryption,
 * StringCompression and FullInspector's SerializationHelpers with JsonNetSerializer.
 */
using System;
using System.IO;
using UnityEngine;
using FullInspector;

namespace QuameVio.BubbleShooter {
    public class LocalLevelLoader {
         
        /// <summary>
        /// This Save only logs an error and returns without using any parameter, so nothing is
        /// written.
        /// </summary>
        public static void Save<T>(string fileNameWithExt, T levelData, string saveDirectoryPath, bool encrypted = true, bool compress = true) {
            LogIt.Error("LocalLevelEditor", "Only supported in the Editor");
            return;
        }

        /// <summary>
        /// resourcesLoadPath is joined to the name with no separator, so it must end with one:
        /// "Levels/" plus "L1" loads "Levels/L1". A missing asset returns null before any parse is
        /// tried.
        /// </summary>
        public static T LoadFromResources<T>(string fileNameNoExt, string resourcesLoadPath) where T : class {
            var textAsset = Resources.Load<TextAsset>(resourcesLoadPath + fileNameNoExt);
            if (textAsset == null) {
                return null;
            }
            
            // start by assuming the level uses a bytes file
            T result = null;
            // TextAsset.bytes holds the raw file content, so the binary formats are tried first;
            // if they fail, the same asset is read again as text.
            if (textAsset.bytes != null && TryLoadFromByteArray(textAsset.bytes, out result)) {
                return result;
            }
            
            // if we get here, the level doesn't seem to be using a bytes file

            var fileText = textAsset.text;
            
            // fileText is already a managed string, so the asset can be unloaded before the text
            // parse attempts run.
            Resources.UnloadAsset(textAsset);
            textAsset = null;
            
            // Encrypted text is tried before plain JSON. Plain JSON still loads, but it is logged
            // as an error.
            if (TryLoadFromEncryptedString(fileText, out result)) {
                return result;
            }

            if (TryLoadFromDecryptedString(fileText, out result)) {
                LogIt.Error("LocalLevelLoader","Got unencrypted level data for " + fileNameNoExt);
                return result;
            }

            LogIt.Error("LocalLevelLoader","Unable to process level data for " + fileNameNoExt);
            
            return null;
        }

        /// <summary>
        /// Accepts encrypted-then-compressed bytes or compressed-only bytes. If Decrypt throws, the
        /// raw input is unzipped instead. If Decrypt returns null or empty, the method returns
        /// false at once and never tries the compressed-only path.
        /// </summary>
        public static bool TryLoadFromByteArray<T>(byte[] binary, out T levelData) {
            if (binary == null || binary.Length <= 0) {
                LogIt.Error("LocalLevelLoader", "null or empty binary byte array");
                levelData = default(T);
                return false;
            }
            
            // simple decryption
            byte[] decryptedData = null;
            try {
                var decryptedDataTmp = Encryption.Decrypt(binary);
                if (decryptedDataTmp == null || decryptedDataTmp.Length <= 0) {
                    LogIt.Error("LocalLevelLoader","null or empty byte array");
                    levelData = default(T);
                    return false;
                }
                decryptedData = decryptedDataTmp;
            }
            catch (Exception e) {
                LogIt.Error("LocalLevelLoader", $"TryLoadFromByteArray received e {e}: {e.Message}");
            }


            string dataString = null;
            if (decryptedData == null) {
                // check if this was just a compressed level
                try {
                    dataString = StringCompression.Unzip(binary);
                }
                catch (Exception e) {
                    LogIt.Error("LocalLevelLoader", $"Error decompressing. Received {e}: {e.Message}");
                    levelData = default(T);
                    return false;
                }
            } else {
                // Unzip logs a payload that is not zipped and gives null, so the load fails.
                dataString = StringCompression.Unzip(decryptedData);
            }

            // Null or empty decompressed text ends the load here, before JSON parsing.
            if (string.IsNullOrEmpty(dataString)) {
                LogIt.Error("LocalLevelLoader", "Error uncompressing");
                levelData = default(T);
                return false;
            }

            // The decompressed string is JSON and is parsed by the same routine the text loaders
            // use.
            return TryLoadFromDecryptedString(dataString, out levelData);
            
        }
        
        /// <summary>
        /// Any exception from deserialization, such as malformed JSON, becomes false with levelData
        /// set to default.
        /// </summary>
        public static bool TryLoadFromDecryptedString<T>(string json, out T levelData) {
            try {
                levelData = SerializationHelpers.DeserializeFromContent<T, JsonNetSerializer>(json);
                return true;
            }
            catch (Exception e) {
                LogIt.Error("LocalLevelLoader", $"Received {e}: {e.Message}");
                levelData = default(T);
                return false;
            }
        }

        public static bool TryLoadFromEncryptedString<T>(string encryptedJson, out T levelData) {
            // Assigned up front so the empty-input and decryption-failure returns leave levelData
            // as default.
            levelData = default(T);
            if (string.IsNullOrEmpty(encryptedJson)) {
                return false;
            }

            string decryptedJson = null;
            try {
                decryptedJson = Encryption.Decrypt(encryptedJson);
            }
            catch (Exception e) {
                // A throwing Decrypt is logged only as a warning, because both callers go on to
                // try the text as plain JSON.
                LogIt.Warn("LocalLevelLoader", $"decryption attempt received {e}: {e.Message}" +
                                               $", encryptedJson.Length: {encryptedJson.Length}" +
                                               $", encryptedJson: {encryptedJson}");
                return false;
            }

            return TryLoadFromDecryptedString(decryptedJson, out levelData);
        }

        /// <summary>
        /// Picks the format by extension. A path ending in ".bytes" goes only through the
        /// byte-array loader; any other path is read as text and tried first as encrypted JSON,
        /// then as plain JSON. Exceptions from File.ReadAllBytes and File.ReadAllText reach the
        /// caller.
        /// </summary>
        public static T LoadFromFile<T>(string fullPathWithFileName) where T : class {
            if (string.IsNullOrEmpty(fullPathWithFileName)) {
                return null;
            }

            // binary file
            if (fullPathWithFileName.EndsWith(".bytes")) {
                var binary = File.ReadAllBytes(fullPathWithFileName);

                T result;
                if (TryLoadFromByteArray(binary, out result)) {
                    return result;
                }

                LogIt.Error("LocalLevelLoader","Error loading " + fullPathWithFileName);
                return null;
            }
			
            // json file
            var fileText = File.ReadAllText(fullPathWithFileName);
            if (string.IsNullOrEmpty(fileText)) {
                return null;
            }
			
            T levelData = null;
			
            if (TryLoadFromEncryptedString(fileText, out levelData)) {
                return levelData;
            }
			
            if (TryLoadFromDecryptedString(fileText, out levelData)) {
                LogIt.Error("LocalLevelLoader","Got unencrypted level data for " + fullPathWithFileName);
                return levelData;
            }
			
            LogIt.Error("LocalLevelLoader","Unable to process level data for " + fullPathWithFileName);			
            return null;
        }
    }
}
