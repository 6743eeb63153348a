/*
 * Prepares Spine skeleton data for every NPC in SmurfDatabase, grouped by gender. Both entry
 * points create a 1×1 texture per male or female NPC, named after its texture atlas, and collect
 * it with the NPC's id. For each gender they then load the shared common texture (standard or HD
 * by device class), the atlas text and the skeleton JSON from Resources, and pass everything to
 * SmurfsSpineBuilder. The coroutine loads asynchronously and stops a gender at the first missing
 * piece. CacheSkeletonData loads synchronously and, after logging, still passes on whatever it
 * got. NPCs of any other gender are logged and left out.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using QuameVio.Frameworks.Localization;
using System.Collections.ObjectModel;

namespace QuameVio.Lannodex
{
    public abstract class BaseCollectionController : MonoBehaviour
    {
        /// <summary>
        /// Must be run through StartCoroutine. The nested routines are also started on this
        /// component, so deactivating or destroying its object stops caching partway.
        /// </summary>
        public IEnumerator CacheSkeletonDataRoutine()
        {
            //Cache Skeleton Data

            List<Texture2D> maleTextures = new List<Texture2D>();
            List<string> maleIds = new List<string>();
            List<Texture2D> femaleTextures = new List<Texture2D>();
            List<string> femaleIds = new List<string>();
            ReadOnlyCollection<SmurfData> npcDatas = SmurfDatabase.Instance.GetAllSmurfs();
            foreach (SmurfData sd in npcDatas)
            {
                Texture2D newTexture = null;
                // Only this texture's name carries information. Texture and id lists are filled
                // together, so entry n of each belongs to the same NPC until the common texture is
                // appended.
                newTexture = new Texture2D(1, 1);
                newTexture.name = sd.modelData.spineAnimationData.textureAtlasName;
                switch (sd.modelData.gender)
                {
                    case NpcGender.MALE:
                        maleTextures.Add(newTexture);
                        maleIds.Add(sd.id);
                        break;
                    case NpcGender.FEMALE:
                        femaleTextures.Add(newTexture);
                        femaleIds.Add(sd.id);
                        break;
                    case NpcGender.OTHER:
                        LogIt.Warn(this, "What do we do with NpcGender.OTHER?");
                        break;
                    default:
                        LogIt.Error(this, "Did not recognize NpcGender " + sd.modelData.gender);
                        break;
                }
            }

            // Yielding on each nested coroutine makes the female group start only after the male
            // group has finished. A male-group failure ends only its own routine, so females are
            // still processed.
            yield return StartCoroutine(CacheNpcSkeletonDataRoutine(NpcGender.MALE, maleIds, maleTextures));
            yield return StartCoroutine(CacheNpcSkeletonDataRoutine(NpcGender.FEMALE, femaleIds, femaleTextures));
        }

        IEnumerator CacheNpcSkeletonDataRoutine(NpcGender gender, List<string> npcIds, List<Texture2D> textures)
        {
            // An empty group ends only this gender's routine, with a log. For example, with no
            // female NPCs only the male skeleton data is built.
            if (npcIds == null || npcIds.Count <= 0)
            {
                LogIt.Error(this, "npcids list is empty");
                yield break;
            }
            if (textures == null || textures.Count <= 0)
            {
                LogIt.Error(this, "textures list is empty");
                yield break;
            }

            string texPath = string.Empty;
            string atlasFilePath = string.Empty;
            string jsonFilePath = string.Empty;
            TextAsset atlasDataFile = null;
            TextAsset skeletonDataFile = null;
            Texture2D commonTexture = null;
            // OTHER or an unknown gender leaves all three paths empty, so the common-texture check
            // below logs the error and ends the routine.
            switch (gender)
            {
                case NpcGender.MALE:
                    // Low-end devices load the standard texture; all others load the HD one.
                    texPath = QualitySettingsManager.IsLowEndDevice ? SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.CommonTextureFilePath : SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.CommonHDTextureFilePath;
                    atlasFilePath = SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.AtlasFilepath;
                    jsonFilePath = SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.SkeletonJsonFilepath;
                    break;
                case NpcGender.FEMALE:
                    texPath = QualitySettingsManager.IsLowEndDevice ? SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.CommonTextureFilePath : SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.CommonHDTextureFilePath;
                    atlasFilePath = SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.AtlasFilepath;
                    jsonFilePath = SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.SkeletonJsonFilepath;
                    break;
                case NpcGender.OTHER:
                    LogIt.Warn(this, "CacheNpcSkeletonData does nothing with NpcGender.OTHER");
                    break;
                default:
                    LogIt.Error(this, "Unknown NpcGender " + gender);
                    break;
            }

            // load the common texture
            if (!string.IsNullOrEmpty(texPath))
            {
                ResourceRequest request = Resources.LoadAsync<Texture2D>(texPath);
                // Yielding on the ResourceRequest suspends the routine until the asynchronous load
                // has finished.
                yield return request;
                if (request.asset != null)
                {
                    commonTexture = request.asset as Texture2D;
                    // The common texture is appended after all placeholders, so it is the last
                    // element passed to the builder. For example, 4 male NPCs give 5 textures with
                    // the common one at index 4. The caller's list itself is extended.
                    textures.Add(commonTexture);
                }
            }

            // Both an empty path and a failed load end up here.
            if (commonTexture == null)
            {
                LogIt.Error(this, "Could not find common texture at path:" + texPath);
                yield break;
            }

            // load the atlas file
            if (!string.IsNullOrEmpty(atlasFilePath))
            {
                ResourceRequest request = Resources.LoadAsync<TextAsset>(atlasFilePath);
                yield return request;
                if (request.asset != null)
                {
                    atlasDataFile = request.asset as TextAsset;
                }
            }

            if (atlasDataFile == null)
            {
                LogIt.Error(this, "Could not find atlas data at path:" + atlasFilePath);
                yield break;
            }

            // load the skeleton data (json) file
            if (!string.IsNullOrEmpty(jsonFilePath))
            {
                ResourceRequest request = Resources.LoadAsync<TextAsset>(jsonFilePath);
                yield return request;

                if (request.asset != null)
                {
                    skeletonDataFile = request.asset as TextAsset;
                }
            }

            if (skeletonDataFile == null)
            {
                LogIt.Error(this, "Could not find skeleton data at path:" + jsonFilePath);
                yield break;
            }

            // Reached only when the common texture, the atlas and the skeleton JSON have all
            // loaded.
            SmurfsSpineBuilder.Instance.CreateSkeletonDataForMultipleNpcs(npcIds, atlasDataFile, skeletonDataFile, textures.ToArray());
        }

        /// <summary>
        /// Synchronous counterpart of CacheSkeletonDataRoutine with the same grouping. All loads
        /// block the current frame.
        /// </summary>
        public void CacheSkeletonData()
        {
            //Cache Skeleton Data

            List<Texture2D> maleTextures = new List<Texture2D>();
            List<string> maleIds = new List<string>();
            List<Texture2D> femaleTextures = new List<Texture2D>();
            List<string> femaleIds = new List<string>();
            ReadOnlyCollection<SmurfData> npcDatas = SmurfDatabase.Instance.GetAllSmurfs();
            foreach (SmurfData sd in npcDatas)
            {
                Texture2D newTexture = null;
                newTexture = new Texture2D(1, 1);
                newTexture.name = sd.modelData.spineAnimationData.textureAtlasName;
                switch (sd.modelData.gender)
                {
                    case NpcGender.MALE:
                        maleTextures.Add(newTexture);
                        maleIds.Add(sd.id);
                        break;
                    case NpcGender.FEMALE:
                        femaleTextures.Add(newTexture);
                        femaleIds.Add(sd.id);
                        break;
                    case NpcGender.OTHER:
                        LogIt.Warn(this, "What do we do with NpcGender.OTHER?");
                        break;
                    default:
                        LogIt.Error(this, "Did not recognize NpcGender " + sd.modelData.gender);
                        break;
                }
            }

            CacheNpcSkeletonData(NpcGender.MALE, maleIds, maleTextures);
            CacheNpcSkeletonData(NpcGender.FEMALE, femaleIds, femaleTextures);
        }

        void CacheNpcSkeletonData(NpcGender gender, List<string> npcIds, List<Texture2D> textures)
        {
            // Unlike in the coroutine, these checks only log and execution carries on.
            if (npcIds == null || npcIds.Count <= 0)
            {
                LogIt.Error(this, "npcids list is empty");
            }
            if (textures == null || textures.Count <= 0)
            {
                LogIt.Error(this, "textures list is empty");
            }

            string texPath = string.Empty;
            string atlasFilePath = string.Empty;
            string jsonFilePath = string.Empty;
            TextAsset atlasDataFile = null;
            TextAsset skeletonDataFile = null;
            Texture2D commonTexture = null;
            switch (gender)
            {
                case NpcGender.MALE:
                    texPath = QualitySettingsManager.IsLowEndDevice ? SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.CommonTextureFilePath : SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.CommonHDTextureFilePath;
                    atlasFilePath = SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.AtlasFilepath;
                    jsonFilePath = SmurfDatabase.Instance.DefaultMaleSmurfAnimationData.SkeletonJsonFilepath;
                    break;
                case NpcGender.FEMALE:
                    texPath = QualitySettingsManager.IsLowEndDevice ? SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.CommonTextureFilePath : SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.CommonHDTextureFilePath;
                    atlasFilePath = SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.AtlasFilepath;
                    jsonFilePath = SmurfDatabase.Instance.DefaultFemaleSmurfAnimationData.SkeletonJsonFilepath;
                    break;
                case NpcGender.OTHER:
                    LogIt.Warn(this, "CacheNpcSkeletonData does nothing with NpcGender.OTHER");
                    break;
                default:
                    LogIt.Error(this, "Unknown NpcGender " + gender);
                    break;
            }

            // load the common texture
            if (!string.IsNullOrEmpty(texPath))
            {
                // Resources.Load returns null when nothing is found at the path, and that result
                // is still appended to textures.
                commonTexture = Resources.Load<Texture2D>(texPath);
                textures.Add(commonTexture);
            }

            if (commonTexture == null)
            {
                LogIt.Error(this, "Could not find common texture at path:" + texPath);
            }

            // load the atlas file
            if (!string.IsNullOrEmpty(atlasFilePath))
            {
                atlasDataFile = Resources.Load<TextAsset>(atlasFilePath);
            }

            if (atlasDataFile == null)
            {
                LogIt.Error(this, "Could not find atlas data at path:" + atlasFilePath);
            }

            // load the skeleton data (json) file
            if (!string.IsNullOrEmpty(jsonFilePath))
            {
                skeletonDataFile = Resources.Load<TextAsset>(jsonFilePath);
            }

            if (skeletonDataFile == null)
            {
                LogIt.Error(this, "Could not find skeleton data at path:" + jsonFilePath);
            }

            // Called even when the checks above logged errors, so it can receive empty lists or
            // null assets.
            SmurfsSpineBuilder.Instance.CreateSkeletonDataForMultipleNpcs(npcIds, atlasDataFile, skeletonDataFile, textures.ToArray());
        }
    }
}
