// Stand-in for NGUI's BetterList<T>: a growable list whose backing array (buffer) and element
// count (size) are open to the caller.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
    /// <summary>The backing array; it may be longer than size.</summary>
    public T[] buffer;

    /// <summary>How many entries of buffer are in use.</summary>
    public int size;

    public T this[int i]
    {
        get => buffer[i];
        set => buffer[i] = value;
    }

    public void Add(T item)
    {
        Reserve(size + 1);
        buffer[size++] = item;
    }

    public void AddRange(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }

    public void Remove(T item)
    {
        int index = buffer == null ? -1 : Array.IndexOf(buffer, item, 0, size);
        if (index < 0)
        {
            return;
        }
        size--;
        Array.Copy(buffer, index + 1, buffer, index, size - index);
        buffer[size] = default(T);
    }

    /// <summary>Empties the list and keeps the buffer.</summary>
    public void Clear()
    {
        size = 0;
    }

    /// <summary>Grows the buffer to hold at least capacity entries.</summary>
    public void Reserve(int capacity)
    {
        if (buffer == null || buffer.Length < capacity)
        {
            Array.Resize(ref buffer, Math.Max(capacity, buffer == null ? 8 : buffer.Length * 2));
        }
    }

    /// <summary>Sets size, growing the buffer when needed; new entries keep what the buffer held.</summary>
    public void Resize(int newSize)
    {
        Reserve(newSize);
        size = newSize;
    }

    public T[] ToArray()
    {
        var result = new T[size];
        if (size > 0)
        {
            Array.Copy(buffer, result, size);
        }
        return result;
    }
}
