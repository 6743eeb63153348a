/*
 * Loads a sprite from a DelayedAsset when enabled, into an Image or, failing that, a
 * SpriteRenderer. It unloads the sprite either on disable or on destroy, depending on
 * m_unloadOnDestroy. Neither unload happens while the active scene is the named level editor
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DelayedSpriteLoader : MonoBehaviour
{
    [SerializeField, DelayedAssetTypeAttribute(typeof(Sprite))]
	private DelayedAsset spriteReference;

    [SerializeField]
    private Image m_imageToLoadSpriteIn;

    [SerializeField]
    private SpriteRenderer m_spriteRendererToLoadSpriteIn;

    [SerializeField]
    private bool m_unloadOnDestroy;

    void OnEnable()
    {
        if(m_imageToLoadSpriteIn)
        {
            // The Image wins when both targets are set. If neither is set, nothing is loaded.
            m_imageToLoadSpriteIn.sprite = (Sprite)spriteReference.Load();
        } 
        else if(m_spriteRendererToLoadSpriteIn)
        {
            m_spriteRendererToLoadSpriteIn.sprite = (Sprite)spriteReference.Load();
        }
    }

    void OnDisable()
    {
        if(SceneManager.GetActiveScene().name == "SmurfsLevelEditor")
        {
            return;
        }

        if(!m_unloadOnDestroy)
        {
            spriteReference.Unload();
        }
    }

    void OnDestroy()
    {
        if(SceneManager.GetActiveScene().name == "SmurfsLevelEditor")
        {
            return;
        }

        if(m_unloadOnDestroy)
        {
            spriteReference.Unload();
        }
    }
}
