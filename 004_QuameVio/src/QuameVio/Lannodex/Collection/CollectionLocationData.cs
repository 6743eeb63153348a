/*
 * Serializable record for one collection location: its id, a localization key, texture and
 * thumbnail filenames, the level number it requires, and a rewarded decoration id.
 */
using System;
using Newtonsoft.Json;

namespace QuameVio.Lannodex.Collection
{
	[Serializable]
	public struct CollectionLocationData
	{
		public string Id;
		public string NameLocalizationId;
		public string TextureFilename;
		public string ThumbnailFilename;
		public int RequiredLevelNumber;
		public string RewardedDecorationId;
	}
}
