/*
 * Wraps List<T> so that adding, inserting, removing and clearing raise events after the base list
 * has changed, letting handlers read the updated contents. These members hide rather than override
 * the base methods, so calls made through a List<T> or IList<T> reference bypass them and raise
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MQTTClass
{
    public class PList<T>: List<T> where T : new()
    {
        public event EventHandler<NListEventArgs<T>> OnDelete = null;     //定义删除事件
        public event EventHandler OnDeleteALL = null;     //定义全部删除事件
        public event EventHandler<NListEventArgs<T>> OnInsert = null;
        public event EventHandler OnClear = null;     //定义清空事件

        //重写Add方法，实现添加后事件触发
        public new void Add(T item)
        {

            base.Add(item);
            if (OnInsert != null)
            {
                // Count - 1 is the slot the item just took, e.g. 2 when appending to a list of
                // two.
                OnInsert(this, new NListEventArgs<T>(item, this.Count - 1));//触发事件
            }
        }
        //重写Insert方法，实现插入时立刻返回插入后结果
        public new void Insert(int index, T item)
        {
            base.Insert(index, item);
            if (OnInsert != null)
            {
                OnInsert(this, new NListEventArgs<T>(item, index));     //触发事件
            }
        }

        public new void Remove(T item)
        {
            // The index is taken before removal; if the item is absent it is -1, base.Remove
            // changes nothing, and OnDelete still fires with -1.
            int oldIndex = this.IndexOf(item);
            base.Remove(item);
            if (OnDelete != null)
            {
                OnDelete(this, new NListEventArgs<T>(item, oldIndex));     //触发事件
            }
        }

        public new void RemoveAt(int index)
        {
            T item = this[index];
            base.RemoveAt(index);
            if (OnDelete != null)
            {
                OnDelete(this, new NListEventArgs<T>(item, index));     //触发事件
            }
        }

        public new int RemoveAll(Predicate<T> match)
        {
            var res = base.RemoveAll(match);

            // Fires once per call with no item details, even when match removed nothing; callers
            // that need the number removed use the return value.
            if (OnDeleteALL != null)
            {
                OnDeleteALL(this, new EventArgs());     //触发事件
            }
            return res;
        }

        //重写Clear方法，清空后触发清空事件
        public new void Clear()
        {
            base.Clear();
            if (OnClear != null)
            {
                OnClear(this, new EventArgs());     //触发事件
            }
        }

        public new void RemoveRange(int index, int count)
        {
            // Each RemoveAt raises its own OnDelete, and because later items shift down, every
            // event reports the same index: RemoveRange(1, 3) on five items reports the 2nd, 3rd
            // and 4th items, each at index 1.
            for (var i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }

        public new void AddRange(IEnumerable<T> collection)
        {
            // Appended items get their real indexes. For example, three items added to a list of
            // two report 2, 3 and 4.
            collection = collection.ToList();
            var position = this.Count;
            base.AddRange(collection);
            foreach (var next in collection)
            {
                if (OnInsert != null)
                {
                    OnInsert.Invoke(this, new NListEventArgs<T>(next, position));
                }
                position++;
            }
        }

        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            // Copying first lets the items be enumerated twice, once by the base insert and once
            // for the events, without re-running a lazy sequence; the reported indexes then count
            // up from the insertion point.
            collection = collection.ToList();
            base.InsertRange(index, collection);
            foreach (var next in collection)
            {
                if (OnInsert != null)
                {
                    OnInsert.Invoke(this, new NListEventArgs<T>(next, index));
                }
                index++;
            }
        }
    }

    public class NListEventArgs<T> : EventArgs
    {
        public NListEventArgs(T item, Int32 index)
        {
            this.Item = item;
            this.Index = index;
        }
        public T Item { get; set; } //返回被操作的对象

        public Int32 Index { get; set; } //返回被操作的对象的序列号
    }
}
