/*
 * Keeps a queue of JSON strings saved in PlayerPrefs under a caller-given key, and posts each one
 * to an endpoint until an attempt succeeds. Init must run first: it restores the saved entries and
 * starts a loop that, every five seconds, starts a send for each entry not already in flight. Add
 * and each successful send rewrite the whole saved list, while a failed send leaves its entry for
 * the next pass. The inFlight set is shared by the loop and the send coroutines and keeps one
 * request per distinct body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SELRONEX
{
    public class EventStore : MonoBehaviour
    {
        private string prefsKey;
        private string endpoint;
        private List <string> events;
        /// <summary>
        /// Keyed by content, so two identical entries share one slot and are sent one after the
        /// other.
        /// </summary>
        private HashSet<string> inFlight = new HashSet<string>();
        private string[] stringSeparators = new string[] { "|?" };

        public void Init(string prefsKey, string endpoint)
        {
            this.prefsKey = prefsKey;
            this.endpoint = endpoint;
            events = new List<string>(LoadFromPrefs());

            // Start monitoring for new entries
            StartCoroutine(MonitorQueuedEvents());
        }

        public void Add(string json)
        {
            events.Add(json);
            SaveToPrefs();
        }

        private void Remove(string key)
        {
            events.Remove(key);
            SaveToPrefs();
        }

        private IEnumerator MonitorQueuedEvents()
        {
            while (true)
            {
                for (int i = 0; i < events.Count; i++)
                {
                    if (inFlight.Add(events[i]))
                    {
                        StartCoroutine(TransmitEvent(events[i]));
                    }
                }

                yield return new WaitForSeconds(5.0f);
            }
        }

        private IEnumerator TransmitEvent(string eventBody)
        {
            byte[] encodedBody = System.Text.ASCIIEncoding.ASCII.GetBytes(eventBody);

            // For some reason it was causing errors without a concrete dictionary implementation
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/json");
            WWW request = new WWW(endpoint, encodedBody, headers);
            yield return request;
            // Cleared before the error check, so a failed body is picked up again on the next
            // pass.
            inFlight.Remove(eventBody);

            if (request.error == null)
            {
                Remove(eventBody);
            }
        }

        private void SaveToPrefs()
        {
            string rawData = string.Empty;
            for (int i = 0; i < events.Count; i++)
            {
                // Each entry is followed by the separator, so entries a and b are saved as a|?b|?,
                // and loading splits them back without an empty tail.
                rawData += events[i];    // entry
                rawData += stringSeparators[0];  // separator
            }

            PlayerPrefs.SetString(prefsKey, rawData);
            PlayerPrefs.Save();
        }

        private string[] LoadFromPrefs()
        {
            string rawData = PlayerPrefs.GetString(prefsKey);
            return rawData.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
