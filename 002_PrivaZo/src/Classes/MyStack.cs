using System.Collections.Generic;

namespace PrivaZo.Classes
{
    /// <summary>
    /// Stack whose items can also be read from the bottom up, as the folder breadcrumb shows them.
    /// </summary>
    public class MyStack<T>
    {
        private readonly List<T> items;

        public MyStack(int capacity)
        {
            items = new List<T>(capacity);
        }

        public void Push(T item) { items.Add(item); }

        public T Pop()
        {
            T item = Peek();
            items.RemoveAt(items.Count - 1);
            return item;
        }

        public T Peek() { return items[items.Count - 1]; }

        public void Clear() { items.Clear(); }

        public IEnumerable<T> getItems() { return items; }
    }
}
