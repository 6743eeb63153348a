/*
 * ScriptableObject that holds IAP bundle definitions grouped by cohort and looks them up by bundle
 * id within one cohort. Its list can be replaced directly through UpdateData or loaded from a file
 * whose text is decrypted with Encryption and then deserialized through FullInspector's Json.NET
 * serializer; SaveToJson does the reverse, serializing and then encrypting.
 * MeetsVersionRequirement compares the running app version with a bundle's minimum version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [CreateAssetMenuAttribute]
    public class IAPBundleDatabase : ScriptableObject
    {
        [SerializeField]
        private string m_spreadSheetId;

        [SerializeField]
        private string m_tableNameInSheet;

        [SerializeField]
        private List<IAPBundleCohortDataPair> m_cohortDataList;

        private bool m_stopLogSpam = false;

        /// <summary>
        /// Searches only pairs whose cohort string equals cohortGroup, in list order, and returns
        /// the first bundle with a matching id, so if several pairs share a cohort the earlier one
        /// wins. Returns null when the list is null or nothing matches.
        /// </summary>
        public IAPBundleData? GetIapBundleDataById(string iapId, string cohortGroup)
        {
            if (m_cohortDataList == null) return null;

            for(int i = 0; i < m_cohortDataList.Count; i++)
            {
                IAPBundleCohortDataPair pair = m_cohortDataList[i];
                if (pair.cohort != cohortGroup)
                {
                    continue;
                }

                for (int j = 0; j < m_cohortDataList[i].iapbundles.Count; j++)
                {
                    IAPBundleData data = m_cohortDataList[i].iapbundles[j];
                    if (data.BundleId == iapId)
                    {
                        return data;
                    }
                }
            }

            return null;
        }

        public void RetrieveDataFromGoogleSheet()
        {
        }

        public void UpdateData(List<IAPBundleCohortDataPair> _cohortDataList)
        {
            m_cohortDataList = _cohortDataList;
        }

        /// <summary>
        /// The .json extension is added here, so callers pass a name without it; the file holds
        /// encrypted text, not plain JSON.
        /// </summary>
        public void SaveToJson(string filename)
        {
            string data = FullInspector.SerializationHelpers.SerializeToContent<List<IAPBundleCohortDataPair>, FullInspector.JsonNetSerializer>(m_cohortDataList);
            data = Encryption.Encrypt(data);
            System.IO.File.WriteAllText(filename + ".json", data);
        }

        /// <summary>
        /// Takes the full path with its extension, matching the name SaveToJson produces.
        /// </summary>
        public void LoadFromJsonFile(string pathToJsonFileWithExtension)
        {
            string content = System.IO.File.ReadAllText(pathToJsonFileWithExtension);
            LoadFromJsonString(content);
        }

        /// <summary>
        /// Decryption runs outside the try, so its exceptions simply propagate. A failed
        /// deserialize is rethrown, and because jsonData is then null the finally keeps the current
        /// list; a null result also keeps the old list.
        /// </summary>
        void LoadFromJsonString(string json)
        {
            json = Encryption.Decrypt(json);

            List<IAPBundleCohortDataPair> jsonData = null;

            try
            {
            jsonData = FullInspector.SerializationHelpers.DeserializeFromContent
                <List<IAPBundleCohortDataPair>, FullInspector.JsonNetSerializer>(json);
            }
            catch(Exception)
            {
                jsonData = null;
                throw;
            }
            finally
            {
                if (jsonData != null)
                m_cohortDataList = jsonData;
            }
        }

        /// <summary>
        /// An empty MinVersion always passes and an unparsable one always fails. System.Version
        /// treats a missing component as lower than 0, so app version "1.4" does not meet minimum
        /// "1.4.0", while "1.4" against "1.3.2" passes.
        /// </summary>
        private bool MeetsVersionRequirement(IAPBundleData iapBundleData)
        {
            // Get version of game
            string appVersionString = Application.version.Trim();
            if (string.IsNullOrEmpty(appVersionString))
            {
                LogIt.Error("IAPBundleDatabase", "Unexpected appVersionString " + appVersionString);
                // With the 0.0.0 fallback, any bundle whose minimum is above 0.0.0 fails the
                // check.
                appVersionString = "0.0.0";
            }

            Version appVersion;
            try
            {
                appVersion = new Version(appVersionString);
            }
            catch (Exception err)
            {
                LogIt.Error("IAPBundleDatabase", "Unable to parse appVersionString " + appVersionString + ". Received " + err + ": " + err.Message);
                appVersion = new Version(0, 0, 0);
            }

            // Version required from data set
            string minimapMinVersionString = iapBundleData.MinVersion;
            if (string.IsNullOrEmpty(minimapMinVersionString))
            {
                return true;
            }

            Version minimapMinVersion;
            try
            {
                minimapMinVersion = new Version(minimapMinVersionString);
            }
            catch (Exception err)
            {
                LogIt.Error("IAPBundleDatabase", "Unable to parse minimapMinVersionString. Received " + err + ": " + err.Message);
                return false;
            }

            return (appVersion >= minimapMinVersion);
        }
    }
}
