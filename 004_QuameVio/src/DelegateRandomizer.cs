/*
 * Collects actions, then runs each non-null one once in shuffled order and empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DelegateRandomizer
{
    List<Action> randomizedActions = new List<Action>();

    public void Add(Action toRandomizerList)
    {
        randomizedActions.Add(toRandomizerList);
    }

    public void RunRandomlyAndClear()
    {
        // Each position swaps with a random index anywhere in the list. Random.Range with int
        // arguments excludes the upper bound, so r stays in range.
        for (int i = 0; i < randomizedActions.Count; i++)
        {
            int r = UnityEngine.Random.Range(0, randomizedActions.Count);
            if (r == i)
                continue;

            var temp = randomizedActions[i];
            randomizedActions[i] = randomizedActions[r];
            randomizedActions[r] = temp;
        }

        for (int i = 0; i < randomizedActions.Count; i++)
        {
            if (randomizedActions[i] != null)
                randomizedActions[i]();
        }

        randomizedActions.Clear();
    }
}
