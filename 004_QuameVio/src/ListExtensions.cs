/*
 * Random helpers for List<T>: an in-place shuffle that swaps each index with a randomly picked
 * index, and a pick of one random element.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ListExtensions
{
    public static void Randomize<T>(this List<T> listToRandomize)
    {
        if (listToRandomize == null)
        {
            LogIt.Error(nameof(ListExtensions), "Can run an extension on a null list?");
            return;
        }

        for (var i = 0; i < listToRandomize.Count; i++)
        {
            var randomInt = Random.Range(0, listToRandomize.Count);
            if (randomInt == i)
                continue;

            var storeValue = listToRandomize[randomInt];
            listToRandomize[randomInt] = listToRandomize[i];
            listToRandomize[i] = storeValue;
        }
    }

    public static T RandomElement<T>(this List<T> listToPullFrom)
    {
        // A null list yields default(T). On an empty list, Random.Range(0, 0) returns 0, and the
        // indexer then throws ArgumentOutOfRangeException.
        if (listToPullFrom == null)
            return default(T);

        var randomIndex = Random.Range(0, listToPullFrom.Count);
        return listToPullFrom[randomIndex];
    }
}
