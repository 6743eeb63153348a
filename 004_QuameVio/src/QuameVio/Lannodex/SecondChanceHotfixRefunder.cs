/*
 * Repairs coin balances in two passes over the player's coin transaction ledger. Each pass writes
 * to both the local and the remote player data and is guarded by a done flag on each.
 * TryRefundSecondChancePurchases counts entries matching fixed negative amounts and, unless a
 * prior refund entry exists, adds one refund entry keyed by the current epoch time.
 * TryRefundNegativeBalance adds an entry that lifts a negative ledger sum back to zero. Both
 * passes recompute the balance by summing the ledger, set coins to the larger of that sum and the
 * stored coins, and return false when an error path was hit.
 */
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using UnityEngine;
using QuameVio;

namespace QuameVio.Lannodex
{
    public static class SecondChanceHotfixRefunder
    {
        /// <summary>
        /// Returns true when both flags were already set or the pass finished without error; a
        /// false return can still leave ledger entries and coins changed, since errors are only
        /// recorded and processing continues.
        /// </summary>
        public static bool TryRefundSecondChancePurchases(SmurfsPlayerData playerData, SmurfsPlayerData remoteData)
        {
            if (playerData == null || remoteData == null)
            {
                LogIt.Error("SecondChanceHotfixRefunder", "null playerData or remoteData");
                return false;
            }

            // Skips only when both copies are flagged; if just one was flagged, the whole pass
            // runs again.
            if (playerData.SecondChanceHotfixRefundDone && remoteData.SecondChanceHotfixRefundDone)
            {
                LogIt.Garth("SecondChanceHotfixRefunder", "SecondChanceHotfix was already performed.");
                return true;
            }

            bool experiencedError = false;
            double epochTime = System.DateTimeOffset.Now.ToEpochTime();
            if (epochTime <= 0)
            {
                LogIt.Error("SecondChanceHotfixRefunder", "epochTime is too small " + epochTime);
                // Will try refunding using a zero epocTime key, which will be a problem if called later
                // with a correct epochTime, but this should not happen.
                experiencedError = true;
            }
            // The key joins the epoch time with a tag suffix, so two calls that read the same time
            // value produce the same key and land in the duplicate branch below.
            string epochKey = epochTime.ToString() + "-2ndChanceRefund";
            bool foundPreviousSecondChanceRefund = false;

            // An existing entry with this exact key sends the call to the error branch at the end
            // without touching the ledger.
            if (!playerData.coinTransactions.ContainsKey(epochKey))
            {
                int numSecondChanceRefunds = 0;

                foreach (KeyValuePair<string, int> transactionInfo in playerData.coinTransactions)
                {
                    // Each entry whose value equals one of four fixed negative amounts counts
                    // once; e.g. a ledger of -1500, +200, -3000 counts 2.
                    bool validPenalty = transactionInfo.Value == -1500 ||
                                        transactionInfo.Value == -2000 ||
                                        transactionInfo.Value == -2500 ||
                                        transactionInfo.Value == -3000;

                    if (validPenalty)
                    {
                        numSecondChanceRefunds++;
                    }
                }

                if (numSecondChanceRefunds > 0)
                {
                    int newCoinBalance = 0;
                    // First check if any transaction has the "-2ndChanceRefund" tag,
                    // which means that a previous refund was actually completed properly.
                    for (int i = 0; i < playerData.coinTransactions.Count; i++)
                    {
                        // This loop also sums every value into newCoinBalance, which is the
                        // balance used below when a previous refund entry is found and no new sum
                        // is taken.
                        newCoinBalance += playerData.coinTransactions.Values.ElementAt(i);
                        KeyValuePair<string, int> transactionInfo = playerData.coinTransactions.ElementAt(i);
                        if (transactionInfo.Key.EndsWith("-2ndChanceRefund"))
                        {
                            LogIt.Garth("SecondChanceHotfixRefunder","foundPreviousSecondChanceRefund");
                            foundPreviousSecondChanceRefund = true;
                        }
                    }

                    int coinsToRefund = 0;
                    if (!foundPreviousSecondChanceRefund)
                    {
                        // Each counted entry is refunded 500 coins, so a count of 2 adds an entry
                        // of 1000 to both ledgers, and then only the local ledger is summed again.
                        coinsToRefund = numSecondChanceRefunds * 500;
                        playerData.coinTransactions[epochKey] = coinsToRefund;
                        remoteData.coinTransactions[epochKey] = coinsToRefund;
                        newCoinBalance = 0;
                        for (int i = 0; i < playerData.coinTransactions.Count; i++)
                        {
                            newCoinBalance += playerData.coinTransactions.Values.ElementAt(i);
                        }

                        if (newCoinBalance < 0)
                        {
                            LogIt.Error("SecondChanceHotfixRefunder", "Negative balance after second chance refund");
                            experiencedError = true;
                        }
                    }

                    // Counts as applied when the sum is non-negative and either exceeds the stored
                    // coins or equals them while they are zero; e.g. sum 1200 against coins 900
                    // passes, while sum 900 against coins 900 fails unless both are 0.
                    bool actuallyRefunded = newCoinBalance >= 0 && (newCoinBalance > playerData.coins || (newCoinBalance >= playerData.coins && playerData.coins == 0));

                    // When a previous refund entry was found, the flags are set even if this check
                    // fails, because no new entry was written.
                    if (!actuallyRefunded && !foundPreviousSecondChanceRefund)
                    {
                        LogIt.Error("SecondChanceHotfixRefunder", "actuallyRefunded was false for second chances.");
                        experiencedError = true;
                    }
                    else
                    {
                        playerData.SecondChanceHotfixRefundDone = true;
                        remoteData.SecondChanceHotfixRefundDone = true;
                    }

                    LogIt.Garth("SecondChanceHotfixRefunder", "Refunding " + coinsToRefund + " coins for previous second chances. playerData.coins should go from " + playerData.coins + " to " + newCoinBalance + ". timestamp: " + epochKey);
                    string coinTransactionsString = string.Empty;
                    foreach(KeyValuePair<string,int> keyValuePair in playerData.coinTransactions)
                    {
                        coinTransactionsString += "(" + keyValuePair.Key + ", " + keyValuePair.Value + "), ";
                    }
                    LogIt.Garth("SecondChanceHotfixRefunder","coinTransactions: " + coinTransactionsString);

                    // Each copy keeps the larger of its own stored coins and the local ledger sum,
                    // so this step never lowers a balance.
                    playerData.coins = Mathf.Max(newCoinBalance, playerData.coins);
                    remoteData.coins = Mathf.Max(newCoinBalance, remoteData.coins);
                }
                else
                {
                    // With no matching entries, a non-empty ledger marks the pass done. An empty
                    // ledger leaves the flags unset and logs an error only if a level index of 0
                    // or above has been completed.
                    if (playerData.coinTransactions.Count > 0)
                    {
                        LogIt.Garth("SecondChanceHotfixRefunder", "No need for second chance refund.");
                        playerData.SecondChanceHotfixRefundDone = true;
                        remoteData.SecondChanceHotfixRefundDone = true;
                    }
                    else if (playerData.highestLevelCompletedIndex >= 0)
                    {
                        LogIt.Error("SecondChanceHotfixRefunder", "Unexpected zero coin transactions.");
                    }
                }
            }
            else
            {
                LogIt.Error("SecondChanceHotfixRefunder", "How are we attempting this second chance refund twice?");
                experiencedError = true;
            }

            LogIt.Garth("SecondChanceHotfixRefunder", "TryRefundSecondChancePurchases with experiencedError: " + experiencedError);
            return !experiencedError;
        }

        /// <summary>
        /// Returns false on null input, a non-positive time reading, a duplicate key, a failed
        /// balance check, or a non-negative ledger paired with negative stored coins; otherwise
        /// true.
        /// </summary>
        public static bool TryRefundNegativeBalance(SmurfsPlayerData playerData, SmurfsPlayerData remoteData)
        {
            if (playerData == null || remoteData == null)
            {
                LogIt.Error("SecondChanceHotfixRefunder", "null playerData or remoteData in TryRefundNegativeBalance");
                return false;
            }
            if (playerData.NegativeCoinHotfixRefundDone && remoteData.NegativeCoinHotfixRefundDone)
            {
                // Refund already applied.
                return true;
            }

            bool experiencedError = false;
            double epochTime = System.DateTimeOffset.Now.ToEpochTime();
            if (epochTime <= 0)
            {
                LogIt.Error("SecondChanceHotfixRefunder", "epochTime is too small " + epochTime);
                // Will try refunding using a zero epocTime key, which will be a problem if called later
                // with a correct epochTime, but this should not happen.
                experiencedError = true;
            }
            string epochKey = epochTime.ToString() + "-NegRefund";

            int newCoinBalanceBeforeRefund = 0;
            for (int i = 0; i < playerData.coinTransactions.Count; i++)
            {
                newCoinBalanceBeforeRefund += playerData.coinTransactions.Values.ElementAt(i);
            }

            if (newCoinBalanceBeforeRefund < 0)
            {
                if (!playerData.coinTransactions.ContainsKey(epochKey))
                {
                    // The refund is the exact deficit, so a ledger summing to -700 gets a +700
                    // entry and the new sum is 0.
                    int coinsToRefund = Mathf.Abs(newCoinBalanceBeforeRefund);
                    playerData.coinTransactions[epochKey] = coinsToRefund;
                    remoteData.coinTransactions[epochKey] = coinsToRefund;

                    int newCoinBalance = 0;
                    for (int i = 0; i < playerData.coinTransactions.Count; i++)
                    {
                        newCoinBalance += playerData.coinTransactions.Values.ElementAt(i);
                    }

                    // Since the new sum is 0 here, this passes only when the stored coins are 0 or
                    // below.
                    bool actuallyRefunded = newCoinBalance > playerData.coins || (newCoinBalance >= playerData.coins && playerData.coins == 0);

                    if (!actuallyRefunded)
                    {
                        LogIt.Error("SecondChanceHotfixRefunder", "actuallyRefunded was false for negative balance.");
                        experiencedError = true;
                    }
                    else
                    {
                        playerData.NegativeCoinHotfixRefundDone = true;
                        remoteData.NegativeCoinHotfixRefundDone = true;
                    }

                    LogIt.Garth("SecondChanceHotfixRefunder", "Refunding " + coinsToRefund + " coins for negative balance. playerData.coins should go from " + playerData.coins + " to " + newCoinBalance + ". timestamp: " + epochKey);

                    // With the sum at 0, this raises a negative stored value to 0 and leaves a
                    // positive one unchanged.
                    playerData.coins = Mathf.Max(newCoinBalance, playerData.coins);
                    remoteData.coins = Mathf.Max(newCoinBalance, remoteData.coins);
                }
                else
                {
                    LogIt.Error("SecondChanceHotfixRefunder", "Double negative refund attempt.");
                    experiencedError = true;
                }
            }
            else
            {
                // A non-negative ledger marks the pass done only when stored coins are also
                // non-negative; negative stored coins alongside it are logged as a mismatch and
                // left unflagged.
                if (playerData.coins >= 0)
                {
                    LogIt.Garth("SecondChanceHotfixRefunder", "No need for negative balance refund.");
                    playerData.NegativeCoinHotfixRefundDone = true;
                    remoteData.NegativeCoinHotfixRefundDone = true;
                }
                else
                {
                    LogIt.Error("SecondChanceHotfixRefunder", "coins and newCoinBalance mismatch");
                    experiencedError = true;
                }
            }

            return !experiencedError;
        }
    }
}
