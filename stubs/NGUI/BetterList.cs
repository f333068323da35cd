// Stands in for NGUI's BetterList<T>: a growable list with a public `size`, indexable and enumerable
// (UIKeyNavigation.list is one).
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	private readonly List<T> mItems = new List<T>();

	public int size
	{
		get { return mItems.Count; }
	}

	public T this[int i]
	{
		get { return mItems[i]; }
		set { mItems[i] = value; }
	}

	public void Add(T item)
	{
		mItems.Add(item);
	}

	public bool Remove(T item)
	{
		return mItems.Remove(item);
	}

	public void RemoveAt(int index)
	{
		mItems.RemoveAt(index);
	}

	public bool Contains(T item)
	{
		return mItems.Contains(item);
	}

	public int IndexOf(T item)
	{
		return mItems.IndexOf(item);
	}

	public void Clear()
	{
		mItems.Clear();
	}

	public T[] ToArray()
	{
		return mItems.ToArray();
	}

	/// <summary>Enumerates a snapshot, so the list may change while it is walked.</summary>
	public IEnumerator<T> GetEnumerator()
	{
		return ((IEnumerable<T>)mItems.ToArray()).GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
