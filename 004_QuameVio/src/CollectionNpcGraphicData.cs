/*
 * Serializable record linking an NPC id to a graphic resource path and an animation id.
 */
using System;

[Serializable]
public struct CollectionNpcGraphicData
{
    public string npcId;
    public string graphicResourcePath;
    public string npcAnimIdToPlay;
}
