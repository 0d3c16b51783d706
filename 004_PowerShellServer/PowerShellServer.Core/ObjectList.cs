using System.Collections;

namespace PowerShellServer.core
{
    /// <summary>
    /// The engine's growable object list (003 ObjectList with the 004 member names)
    /// </summary>
    public class ObjectList : ArrayList
    {
        public int CountItems()
        {
            return Count;
        }

        public int a()
        {
            return Count;
        }

        public bool IsEmpty()
        {
            return Count == 0;
        }

        public void Append(object value)
        {
            Add(value);
        }

        public object GetAt(int index)
        {
            return this[index];
        }

        public object ItemAt(int index)
        {
            return this[index];
        }

        public object d(int index)
        {
            return this[index];
        }

        public void SetAt(object value, int index)
        {
            this[index] = value;
        }

        public object Last()
        {
            return this[Count - 1];
        }

        public void RemoveAtIndex(int index)
        {
            RemoveAt(index);
        }

        /// <summary>Cuts the list to the given size, or pads it with nulls</summary>
        public void SetLength(int size)
        {
            if (size < Count)
            {
                RemoveRange(size, Count - size);
            }
            while (size > Count)
            {
                Add(null);
            }
        }
    }
}
