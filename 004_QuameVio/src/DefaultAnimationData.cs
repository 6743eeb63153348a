/*
 * Serializable set of file paths for the skeleton, atlas, normal and HD textures, animator and
 * graphic resource used as default animation data.
 */
using System;

[Serializable]
public struct DefaultAnimationData
{
    public string SkeletonJsonFilepath;
    public string AtlasFilepath;
    public string CommonTextureFilePath;
    public string CommonHDTextureFilePath;
    public string AnimatorFilePath;
    public string graphicResourcePath;
}
