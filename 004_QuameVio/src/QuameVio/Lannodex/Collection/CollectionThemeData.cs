/*
 * Serializable record for a collection theme: its id, a localization key, and an array of location
 * id strings.
 */
using System;
using Newtonsoft.Json;

namespace QuameVio.Lannodex.Collection
{
	[Serializable]
	public struct CollectionThemeData
	{
		public string Id;
		public string NameLocalizationId;
		public string[] locationIds;
	}
}
