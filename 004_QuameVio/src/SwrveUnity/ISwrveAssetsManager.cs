using System;
using System.Collections;
using System.Collections.Generic;

namespace SwrveUnity {
    /// <summary>
    /// Interface for a class that implements the hosting of campaign
    /// assets locally.
    /// </summary>
    public interface ISwrveAssetsManager
    {
        /// <summary>
        /// Gets or sets the images CDN url.
        /// </summary>
        /// <value>The CDN images url.</value>
        string CdnImages { get; set; }

        /// <summary>
        /// Gets or sets the fonts CDN url.
        /// </summary>
        /// <value>The CDN fonts url.</value>
        string CdnFonts { get; set; }

        /// <summary>
        /// Set of assets that are on disk and
        /// available locally.
        /// </summary>
        /// <value>The assets on disk.</value>
        HashSet<string> AssetsOnDisk { get; set; }

        /// <summary>
        /// Starts a coroutine to download the required assets for
        /// the campaign. If the assets already exist on disk the
        /// method will not attempt to download them.
        /// </summary>
        /// <returns>The assets Enumerator.</returns>
        /// <param name="assetsQueue">The assets queue.</param>
        /// <param name="callBack">The callback that will be called
        /// once all assets have been processed</param>
        IEnumerator DownloadAssets (HashSet<SwrveAssetsQueueItem> assetsQueue, Action callBack);
    }
}
