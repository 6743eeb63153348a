/*
 * A yield instruction that loads a texture either from a local file through WWW or from a texture
 * already in hand. Coroutines wait on it until Asset or Error is set. The optional callback runs
 * when the result is known: from the constructor for immediate outcomes, or from keepWaiting once
 * the download finishes.
 */
using UnityEngine;
using System;

namespace QuameVio.Art
{
    public class TextureResourceRequest : CustomYieldInstruction
    {
        readonly Action<TextureResourceRequest> _finishedCallback;
        readonly WWW
            _textureLoadingRequest;

        public TextureResourceRequest(string textureLocalPath, System.Action<TextureResourceRequest> finishedCallback = null)
        {
            _finishedCallback = finishedCallback;
            LocalPath = textureLocalPath;
            // A null or empty path fails at once, so keepWaiting is false from the start and no
            // download begins.
            if (string.IsNullOrEmpty(textureLocalPath))
            {
                Error = "Missing textureLocalPath.";
                DispatchFinished();
                return;
            }

            string url = textureLocalPath;
            if (!url.StartsWith("file://"))
            {
                url = "file://" + url;
            }
            
            _textureLoadingRequest = new WWW(url);
        }

        public TextureResourceRequest(Texture2D alreadyExistingTexture)
        {
            if (alreadyExistingTexture == null)
            {
                Error = "Constructor received a null texture.";
                
            }
            else
            {
                Asset = alreadyExistingTexture;
            }
            DispatchFinished();
        }

        public Texture2D Asset { get; private set; }
        public string Error { get; private set; }

        public string LocalPath { get; private set; }

        public override bool keepWaiting
        {
            get
            {
                if (_textureLoadingRequest != null && _textureLoadingRequest.isDone)
                {
                    // The non-readable texture is taken, so its pixels cannot be read back from
                    // script.
                    Asset = _textureLoadingRequest.textureNonReadable;
                    Error = _textureLoadingRequest.error;
                    DispatchFinished();
                }

                return Asset == null && string.IsNullOrEmpty(Error);
            }
        }

        void DispatchFinished()
        {
            if (_finishedCallback != null)
            {
                _finishedCallback.Invoke(this);    
            }
        }
    }
}
