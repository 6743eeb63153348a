using System;
using System.Collections.Generic;

/// <summary>
/// Class to determine a winner of a raffle. The raffle is weight-based, such that different options can have greater or lesser chance of winning.
/// A good raffle has large-numbered weights.
///
/// T must be a class, primitive, or an enum. If you use anything else, be sure that the default object implements equality and that the
/// hash you get from `GetHashCode()` works with `Dictionary`'s index scheme.
/// </summary>
public class Raffle<T>
{
    private readonly Dictionary<T, int> m_weights = new Dictionary<T, int>();
    private readonly Random m_ticketPicker = new Random();
    

    /// <summary>
    /// Returns the ID of the winner from the Raffle. This will depend on the weights
    /// that have been set using SetWeight().
    /// </summary>
    /// <returns>the winning default ID, or the default value if no objects posess any weight.</returns>
    public T PickWinner()
    {
        int weightSum = 0;
        // Weights are summed on every call, so SetWeight changes apply to the next draw.
        foreach (int weight in m_weights.Values)
        {
            weightSum += weight;
        }

        // The upper bound is exclusive, so the ticket is in [0, weightSum). With no weights, or
        // all weights zero, the ticket is 0 and no option qualifies.
        int ticket = m_ticketPicker.Next(0, weightSum);

        // Walks the cumulative ranges. With A=3 and B=1, tickets 0-2 pick A and ticket 3 picks B.
        // An option with weight zero never wins.
        foreach(KeyValuePair<T, int> option in m_weights)
        {
            if (ticket < option.Value)
            {
                return option.Key;
            }
            ticket -= option.Value;
        }

        LogIt.Error("Raffle<" + typeof(T) + ">", "No winner found");
        return default(T);
    }

    /// <summary>
    /// Sets the likelihood of one option or object winning over another.
    /// </summary>
    public void SetWeight(T option, int weight)
    {
        Type type = typeof(T);
        if (option == null)
        {
            LogIt.Error("Raffle<" + type + ">", "SetWeight received a null winnable");
            return;
        }

        if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && !type.IsAssignableFrom(typeof(IEquatable<T>)))
        {
            LogIt.Error("Raffle<" + type + ">", "Value type without IEquatable<T> implemented");
        }

        // Setting an option that already exists replaces its weight rather than adding to it.
        m_weights[option] = weight;
    }

    /// <summary>
    /// Removes all weights.
    /// </summary>
    public void ClearAllWeights()
    {
        m_weights.Clear();
    }

    /// <summary>
    /// Returns a new copy of the internal weights
    /// </summary>
    public Dictionary<T, int> GetWeights()
    {
        // A copy, so callers cannot change the raffle's weights through it.
        return new Dictionary<T, int>(m_weights);
    }
}
