/*
 * Saves level data and loads it from a download manager, Resources, an absolute or Resources path,
 * a TextAsset or raw bytes, and can also turn data into bytes. The Try methods return success and
 * hand back the data through an out parameter.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Interface for serializing/deserializing ILevelData. 
	/// </summary>
	[PublicAPI]
	public interface ILevelLoader
	{
		[PublicAPI]
		void Save(string filePath, ILevelData levelData);

		[PublicAPI]
		[Obsolete("Use TryLoadFromDownloadManager instead.")]
		ILevelData LoadFromDownloadManager(string filename);

		[PublicAPI]
		bool TryLoadFromDownloadManager(string filename, out ILevelData levelData);

		[PublicAPI]
		[Obsolete("Please use TryLoadFromResources instead.")]
		ILevelData LoadFromResources(string filename);

		[PublicAPI]
		bool TryLoadFromResources(string filename, out ILevelData levelData);

		[PublicAPI]
		bool TryLoadFromAbsolutePath(string absolutePath, out ILevelData levelData);

		[PublicAPI]
		bool TryLoadFromResourcesPath(string resourcesPath, out ILevelData levelData);

		[PublicAPI]
		bool TryToBytes(ILevelData levelData, out byte[] bytes);

		[PublicAPI]
		bool TryLoad(TextAsset levelTextAsset, out ILevelData levelData);

		[PublicAPI]
		bool TryLoad(byte[] bytes, out ILevelData levelData);

		[PublicAPI]
		string DataPath { get; }

		[PublicAPI]
		string ResourcesPath { get; }

		[PublicAPI]
		string FileExtension { get; }
	}
}
