using System;
using System.Collections.Generic;

/// <summary>
/// A List used as a stack, with the top at the end. Pops on an empty list return default(T).
/// </summary>
[Serializable]
public class PseudoStack<T> : List<T>
{
	public PseudoStack ()
	{
	}

	public T Pop ()
	{
		if (this.Count <= 0)
		{
			return default(T);
		}
		T res = this[this.Count - 1];
		RemoveAt(this.Count - 1);
		return res;
	}

	/// <summary>
	/// Removes by list index, counted from the bottom. A negative index throws.
	/// </summary>
	public T Pop (int index)
	{
		if (this.Count <= index)
		{
			return default(T);
		}
		T res = this[index];
		RemoveAt(index);
		return res;
	}

	/// <summary>
	/// Removes the occurrence nearest the top. It throws if an element is null.
	/// </summary>
	public bool PopFirst (T item)
	{
		bool res = false;
		for (int i = Count - 1; i >= 0 && !res; i--)
		{
			if (this[i].Equals(item))
			{
				RemoveAt(i);
				res = true;
			}
		}
		return res;
	}

	// Adds the element to the top of the stack.
	public void Push (T element)
	{
		Add(element);
	}

	// Returns the object at the top of the Stack<T> without removing it.
	public T Peek ()
	{
		if (Count <= 0)
		{
			return default(T);
		}
		return this[Count - 1];
	}

	public bool Compare (T x, T y)
	{
		return EqualityComparer<T>.Default.Equals(x, y);
	}
}
