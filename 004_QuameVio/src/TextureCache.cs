/*
 * Hands out texture load requests keyed by local path and reuses work where it can. A path that is
 * already cached gets a request wrapping the stored texture. A path that is still loading gets the
 * same pending request. Any other path starts a new file load.
 */
using UnityEngine;
using System.Collections.Generic;

using QuameVio.Art;

public class TextureCache
{
    private readonly Dictionary<string, TextureResourceRequest> m_loadingTextures =
        new Dictionary<string, TextureResourceRequest>();

    private readonly Dictionary<string, Texture2D> m_textureCache = new Dictionary<string, Texture2D>();
    
    public TextureResourceRequest LoadTextureAsync(string textureLocalPath)
    {
        if (string.IsNullOrEmpty(textureLocalPath))
        {
            // An empty path yields a request that has already failed with its missing-path error.
            return new TextureResourceRequest(string.Empty);
        }

        Texture2D exitingTexture;
        if (m_textureCache.TryGetValue(textureLocalPath, out exitingTexture))
        {
            return new TextureResourceRequest(exitingTexture);
        }

        TextureResourceRequest existingRequest;
        if (m_loadingTextures.TryGetValue(textureLocalPath, out existingRequest))
        {
            return existingRequest;
        }
        
        var result = new TextureResourceRequest(textureLocalPath, HandleTextureLoaded);
        // Reading keepWaiting here checks whether the load finished during construction; if it
        // did, the texture goes straight into the cache.
        if (result.keepWaiting == false)
        {
            if (result.Asset == null)
            {
                LogIt.Error(this, "Null asset even though keepWaiting is false. Error: " + result.Error);
            }
            else
            {
                m_textureCache[textureLocalPath] = result.Asset;
                return result;
            }
        }
        
        m_loadingTextures[textureLocalPath] = result;
        return result;
        
        
    }

    private void HandleTextureLoaded(TextureResourceRequest obj)
    {
    }
}
