/*
 * Chooses background music clips and fetches them through ContentDownloadManager, handing the
 * result to a callback. Level music depends on the level's game mode and super type, while the
 * collection and minimap scenes use fixed files. When no clip is to be played, the callback runs
 * at once with null, so callers must accept null and a call made before the method returns.
 */
using System;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
    public static class GameMusicAudioClips
    {
        private const string BossMusicFileName = "Boss.mp3";
        private const string BrainyMusicFileName = "Brainy.mp3";
        private const string ClumsyMusicFileName = "Clumsy.mp3";
        private const string SmurfetteMusicFileName = "Smurfette.mp3";
        private const string HeftyMusicFileName = "Hefty.mp3";
        private const string CollectionMusicFileName = "CollectionThemeMusic.mp3";

        public static void GetMusic(ILevelData lData, Action<AudioClip> musicReadyCallback)
        {
            if (lData == null)
            {
                musicReadyCallback(null);
                return;
            }

            string musicFileName = GetMusicClipFileName(lData);
            if (!string.IsNullOrEmpty(musicFileName))
                ContentDownloadManager.GetAudioClip(musicFileName, musicReadyCallback);
            else
                musicReadyCallback(null);
        }

        public static void GetMusicForCollectionScene(Action<AudioClip> musicReadyCallback)
        {
            // Low-end devices get no collection music: the callback receives null and nothing is
            // requested.
            if (!QualitySettingsManager.IsLowEndDevice)
                ContentDownloadManager.GetAudioClip(CollectionMusicFileName, musicReadyCallback);
            else
                musicReadyCallback(null);
        }

        public static void GetMusicForMinimapScene(Action<AudioClip> musicReadyCallback)
        {
            // Music is requested only when DownloadManager already reports a local path for the
            // file; otherwise the callback gets null.
            string downloadedPath = DownloadManager.Instance.GetDownloadedFilePath(ClumsyMusicFileName);
            if (!string.IsNullOrEmpty(downloadedPath))
                ContentDownloadManager.GetAudioClip(ClumsyMusicFileName, musicReadyCallback);
            else
                musicReadyCallback(null);
        }

        private static string GetMusicClipFileName(ILevelData lData)
        {
            if (lData == null)
            {
                LogIt.Error("GameMusicAudioClips", "Null lData");
                return SmurfetteMusicFileName;
            }

            // Both boss modes are matched by comparing the level's mode string with the enum
            // names, and this check comes before any super type check.
            if (lData.GameMode == GameMode.BossOnly.ToString()
                || lData.GameMode == GameMode.BossWithNpc.ToString())
                return BossMusicFileName;

            string superType = lData.SmurfsData.SuperType;
            // Empty, "None" and "North" share the default clip; unrecognized values log an error
            // and also get it.
            if (string.IsNullOrEmpty(superType) || superType == "None")
                return SmurfetteMusicFileName;
            if (superType == "North")
                return SmurfetteMusicFileName;
            if (superType == "Bomb")
                return HeftyMusicFileName;
            if (superType == "Bounce")
                return ClumsyMusicFileName;
            if (superType == "V Split")
                return BrainyMusicFileName;

            LogIt.Error("GameMusicAudioClips", "superType " + superType + " not recognized");
            return SmurfetteMusicFileName;
        }
    }
}
