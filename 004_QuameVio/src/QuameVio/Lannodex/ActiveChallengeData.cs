/*
 * Tracks a player's progress toward the current challenge. Instance fields hold the challenge id,
 * the progress count and the reward flag, while static fields hold one challenge definition and
 * one player rank shared by every instance. The gameplay hooks for a popped bubble, an activated
 * super and a won level each add to progress when the cached challenge's mission type matches and
 * the event passes its filter list. Time remaining is the cached end time minus the server clock,
 * and it is null until both are available. The static challengeData must be assigned before any
 * hook is called, because the hooks dereference it directly.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex {
    public class ActiveChallengeData {
        public string challengeId;
        public int progress { get; set; }
        public bool rewardCollected { get; set; }

        //Cached Challenge Data (Not Serialized)
        public static ChallengeModeData challengeData;
        /// <summary>
        /// Static like challengeData, so one rank value is shared by all instances and is printed
        /// by ToString.
        /// </summary>
        public static int playerRank;

        /// <summary>
        /// The copy carries over rewardCollected from the original.
        /// </summary>
        public ActiveChallengeData(ActiveChallengeData original)
        {
            this.challengeId = original.challengeId;
            this.progress = original.progress;
            this.rewardCollected = original.rewardCollected;
        }

        public ActiveChallengeData(string tempChallengeId, int tempProgress, bool tempRewardCollected)
        {
            this.challengeId = tempChallengeId;
            this.progress = tempProgress;
            this.rewardCollected = tempRewardCollected;
        }

        /// <summary>
        /// Time left on the Challenge
        /// </summary>
        public static TimeSpan? timeRemaining {
            get {
                if (challengeData == null || !ServerTime.isServerTimeFetched) {
                    return null;
                } else {
                    // This becomes negative once the end time has passed, and TimeRemainingText
                    // shows that as 00:00:00.
                    return challengeData.parsedEndTime - ServerTime.GetCurrentServerDateTime();
                }
            }
        }

        public static DateTime? endTime {
            get {
                if (challengeData == null || !ServerTime.isServerTimeFetched) {
                    return null;
                } else {
                    return challengeData.parsedEndTime;
                }
            }
        }

        public string TimeRemainingText() {
            string time = string.Empty;
            // Days are folded into hours so that durations over a day don't wrap: 1 day, 2 h, 5 m
            // and 9 s formats as 26:05:09. Each read of timeRemaining recomputes it from the
            // server clock.
            if (timeRemaining != null && timeRemaining.Value.TotalSeconds > 0) {
                time = string.Format("{0:00}:{1:00}:{2:00}", timeRemaining.Value.Hours + timeRemaining.Value.Days*24, 
                    timeRemaining.Value.Minutes, timeRemaining.Value.Seconds);
            } else {
                time = "00:00:00";
            }
            return time;
        }

        public void BubblePopped(IBubble bubble) {

            // Bubbles with a zero color mask never count toward progress, whatever the mission
            // type.
            if (bubble.bubbleColorMask == 0)
            {
                return;
            }

            // Colored Bubble Mission Type
            if (challengeData.missionType == EventMissionType.PopBubbles) {
                var colorBubble = bubble as ColoredBubbleBase;
                if (colorBubble != null) {
                    // An empty color list means any colored bubble counts.
                    if (challengeData.color.Count == 0) {
                        progress += 1;
                    } else {
                        // Progress rises once for each listed color that matches, so a bubble that
                        // matches two entries adds 2.
                        for (int j = 0; j < challengeData.color.Count; j++) {
                            if (challengeData.color[j].IsColor(colorBubble.bubbleColorMask)) {
                                progress += 1;
                            }
                        }
                    }
                }
            }
        }

        public void SuperActivated(string super) {
            if (challengeData.missionType == EventMissionType.UseSuper) {
                if (challengeData.superType.Count == 0) {
                    progress += 1;
                } else {
                    // Counting works as in BubblePopped: an empty list counts every super,
                    // otherwise each matching entry adds 1, so a name listed twice counts twice.
                    for (int j = 0; j < challengeData.superType.Count; j++)
                    {
                        if (challengeData.superType[j] == super)
                        {
                            progress += 1;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The win is filtered by the same superType list that SuperActivated uses, compared with
        /// the string passed in.
        /// </summary>
        public void WinLevel(string super) {
             if (challengeData.missionType == EventMissionType.WinLevels) {
                if (challengeData.superType.Count == 0) {
                    progress += 1;
                } else {
                    for (int j = 0; j < challengeData.superType.Count; j++)
                    {
                        if (challengeData.superType[j] == super)
                        {
                            progress += 1;
                        }
                    }
                }
            }
        }

        public override string ToString() {
            string returnString = string.Empty;

            // timeRemaining and playerRank are static, so every instance prints the same values
            // for them.
            returnString += "challengeId '" + challengeId + "'";
            returnString += ", timeRemaining '" + timeRemaining + "'";
            returnString += ", progress '" + progress + "'";
            returnString += ", playerRank '" + playerRank + "'";

            return returnString;
        }
    }
}
