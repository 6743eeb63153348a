using UnityEngine;
using Spine.Unity;

namespace QuameVio.Art
{
    public static class SpineBuilder
    {   
        /// <summary>
        /// Builds Spine atlas and skeleton data at runtime and spawns an animated object from them.
        /// The textures must match the pages named in atlasText.
        /// </summary>
        public static SkeletonAnimator CreateInstance(TextAsset atlasText,
                                                      TextAsset skeletonData,
                                                      Texture2D[] textures)
        {
            var shader = Shader.Find("Spine/Skeleton");
            var material = new Material(shader);
            // Queue 3000 draws the skeleton after opaque geometry so alpha blends over it.
            material.renderQueue = 3000; // The standard "Transparent" render queue.
            // Pixels with alpha below 0.1 are discarded.
            material.SetFloat("_Cutoff", 0.1f);

            // ** Skeleton AtlasAssets always need a material. (The standard Spine/Skeleton shader works fine.)
            // The only time you wouldn't want a loaded or generated Material is when you plan to manually assign the mainTexture property for the Material
            // of your AtlasAsset's MaterialsArray item.
            // In that case, supply blank texture black to create the "mainTextureless" property anyway to create the material,
            // then manually change the mainTexture with <yourMaterial>.mainTexture = <yourTexture>
            material.mainTexture = Texture2D.blackTexture;

            // Atlas Asset.
            var atlasAsset = AtlasAsset.CreateRuntimeInstance(atlasText, textures, material, true);

            // Skeleton Data Asset.
            var skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(skeletonData, atlasAsset, true, 0.01f);

            // Spawn the one skeleton GameObject, which is returned to the caller.
            return SkeletonRenderer.NewSpineGameObject<SkeletonAnimator>(skeletonDataAsset);
        }
    }
}
