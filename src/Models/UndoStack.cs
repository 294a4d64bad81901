/*
 * A bounded stack on a linked list. Push appends at the end and drops the oldest item once the
 * count passes the limit, while Peek and Pop work on the newest item.
 */
using System.Collections.Generic;

namespace Composite.Models
{
    public class UndoStack<T> : LinkedList<T>
    {

        int maxItems;


        public int MaxItems
        {
            get { return maxItems; }
            set
            {
                if (maxItems != value)
                {
                    while (base.Count > value)
                    {
                        base.RemoveFirst();
                    }
                    maxItems = value;
                }
            }
        }


        public T Peek()
        {
            return base.Last.Value;
        }

        public T Pop()
        {
            var node = base.Last;
            base.RemoveLast();
            return node.Value;
        }

        public void Push(T value)
        {
            var node = new LinkedListNode<T>(value);

            base.AddLast(node);

            // Because the setter trims to the limit, one removal is enough. With a limit of 3 and
            // 3 items, a push makes 4 and the oldest goes.
            if (base.Count > maxItems)
            {
                base.RemoveFirst();
            }

        }

        public UndoStack(int capacity)
        {
            this.maxItems = capacity;
        }
    }
}
