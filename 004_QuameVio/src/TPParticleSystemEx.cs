/*
 * Overrides texture assignment to put the atlas texture on this object's particle renderer
 * material.
 */
using UnityEngine;

public class TPParticleSystemEx : TPImageEx
{
    protected override void AssignTexture(Texture2D tpAtlasTexture)
    {
        Material material = GetComponent<ParticleSystemRenderer>().material;

        material.mainTexture = tpAtlasTexture;

        GetComponent<ParticleSystemRenderer>().material = material;
    }
}
