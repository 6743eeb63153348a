/*
 * On Start, if a filename is set and DownloadManager has a local path for it, asks
 * ContentDownloadManager for the clip and plays any clip it gets back as background music.
 */
using QuameVio.ServerService;
using UnityEngine;

public class PlayMusicFromCdnOnStart : MonoBehaviour
{
    [SerializeField] private string m_musicFilenameWithExtension;

    private void Start()
    {
        if ( string.IsNullOrEmpty (m_musicFilenameWithExtension ))
        {
            return;
        }

        var filepath = DownloadManager.Instance.GetDownloadedFilePath (m_musicFilenameWithExtension);
        if ( !string.IsNullOrEmpty (filepath ))
        {
            ContentDownloadManager.GetAudioClip(m_musicFilenameWithExtension, HandleMusicCallback); 
        }
    }

    private void HandleMusicCallback( AudioClip music  )
    {
        if ( music )
        {
            AudioManager.instance.PlayBackgroundMusic(music); 
        }
    }
}
