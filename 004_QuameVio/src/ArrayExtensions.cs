/*
 * Shuffles an array in place by swapping each index with a randomly picked index anywhere in the
 * array; arrays of length 0 or 1 are left untouched.
 */
using UnityEngine;

public static class ArrayExtensions
{
    public static void Randomize<T>(this T[] arrayToRandomize)
    {
        if (arrayToRandomize == null)
        {
            LogIt.Error(nameof(ListExtensions), "Can run an extension on a null array?");
            return;
        }

        if (arrayToRandomize.Length <= 1)
            return;

        for (var i = 0; i < arrayToRandomize.Length; i++)
        {
            // The integer overload of Random.Range excludes its maximum, so the index falls in
            // 0..Length-1.
            var randomInt = Random.Range(0, arrayToRandomize.Length);
            if (randomInt == i)
                continue;

            var storeValue = arrayToRandomize[randomInt];
            arrayToRandomize[randomInt] = arrayToRandomize[i];
            arrayToRandomize[i] = storeValue;
        }
    }
}
