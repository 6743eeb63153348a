/*
 * Holds a lock on the ButtonLocker from Start until the save service raises its cloud-sync success
 * event or five seconds pass, whichever comes first. Both paths go through UnlockButton, which
 * unsubscribes and removes the same lock key. No lock is taken if cloud sync had already succeeded
 * before Start.
 */
using System.Collections;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// This script should be attached to any button locker script to forcefully get it locked until cloud save is finished.
    /// </summary>
    public class CloudSaveSyncButtonLock : MonoBehaviour
    {
        SmurfsSaveService SaveService => SmurfsSaveService.Instance;

        [SerializeField] ButtonLocker m_buttonLocker;

        private bool locked;
        const string lockKey = "CloudSaveSyncButtonLock";

        private void Awake()
        {
            locked = false;
        }

        private void Start()
        {
            if (!SmurfsSaveService.cloudSyncSuccessful)
            {
                locked = true;
                m_buttonLocker.AddLock(lockKey);

                // Removing before adding keeps the handler from being subscribed twice to the save
                // service's event.
                SaveService.CloudSyncSuccessfulEvent -= UnlockButton;
                SaveService.CloudSyncSuccessfulEvent += UnlockButton;

                StartCoroutine(TimeoutRoutine());
            }
        }

        private void OnDestroy()
        {
            // Unsubscribe so the save service does not call back into a destroyed object.
            SaveService.CloudSyncSuccessfulEvent -= UnlockButton;
        }

        private IEnumerator TimeoutRoutine()
        {
            yield return new WaitForSeconds(5f);
            // The flag stops a second unlock when the sync event already fired within the five
            // seconds.
            if (locked) UnlockButton(true);
        }

        private void UnlockButton(bool isDataChanged)
        {
            SaveService.CloudSyncSuccessfulEvent -= UnlockButton;

            m_buttonLocker.RemoveLock(lockKey);
            locked = false;
        }
    }
}
