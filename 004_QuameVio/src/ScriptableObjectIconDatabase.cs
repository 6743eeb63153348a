/*
 * Abstract ScriptableObject asset base whose subclasses map an icon id to a Sprite.
 */
using UnityEngine;

public abstract class ScriptableObjectIconDatabase : ScriptableObject, IIconDatabase {

    public abstract Sprite GetIcon(string iconId);

}
