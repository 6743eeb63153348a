/*
 * Hands out the added items in random order, each copy once per round, by swapping a random pick
 * from below the current position into it and shrinking that range.
 */
using System;
using System.Collections.Generic;

public class ShuffleBag<T>
{
	List<T> data;

	T currentItem;
	System.Random random = new System.Random();

	int currentPosition = -1;

	public ShuffleBag(int initCapacity)
	{
		data = new List<T>(initCapacity);
	}

	private int Capacity
	{
		get
		{
			return data.Capacity;
		}
	}

	public int Size
	{
		get
		{
			return data.Count;
		}
	}

	public void Add(T item, int amount)
	{
		for(int i = 0; i < amount; i++)
			data.Add(item);

		currentPosition = Size - 1;
	}

	public T Next()
	{
		// At position 0 only one item is left, so data[0] is returned and the range resets to the
		// full bag for the next round.
		if (currentPosition < 1)
		{
			currentPosition = Size - 1;
			currentItem = data[0];

			return currentItem;
		}

		int pos = random.Next(currentPosition);
		currentItem = data[pos];
		data[pos] = data[currentPosition];
		data[currentPosition] = currentItem;
		currentPosition--;

		return currentItem;
	}
}
