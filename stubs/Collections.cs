// Stand-in for the maker's collection types (RALDARA.Types, RALDARA.Types.Collections and
// RALDARA.Utilities.Collections): sorted lists that keep duplicate keys, a bit flag map and the
// tag/value parameter bag.
using System;
using System.Collections.Generic;

namespace RALDARA.Types
{
    /// <summary>
    /// Pairs kept sorted by key; equal keys stay in the order they were added.
    /// this[int] is by position, this[TKey] by key.
    /// </summary>
    public class SortedListDup<TKey, TValue>
    {
        private readonly List<TKey> _keys = new List<TKey>();
        private readonly List<TValue> _values = new List<TValue>();
        private readonly IComparer<TKey> _comparer = Comparer<TKey>.Default;

        public int Count { get { return _keys.Count; } }
        public IList<TValue> Values { get { return _values; } }

        public TValue this[int index] { get { return _values[index]; } }

        public TValue this[TKey key]
        {
            get
            {
                int index = IndexOf(key);
                return index >= 0 ? _values[index] : default(TValue);
            }
        }

        /// <summary>First index with the key, else the complement of the insertion point.</summary>
        public int IndexOf(TKey key)
        {
            int index = _bound(key, false);
            return (index < _keys.Count && _comparer.Compare(_keys[index], key) == 0) ? index : ~index;
        }

        public int Add(TKey key, TValue value)
        {
            int index = _bound(key, true);
            _keys.Insert(index, key);
            _values.Insert(index, value);
            return index;
        }

        public void RemoveAt(int index)
        {
            _keys.RemoveAt(index);
            _values.RemoveAt(index);
        }

        public void Clear()
        {
            _keys.Clear();
            _values.Clear();
        }

        // binary search: the first position whose key is above (after_equal) or not below key
        private int _bound(TKey key, bool after_equal)
        {
            int lo = 0, hi = _keys.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                int cmp = _comparer.Compare(_keys[mid], key);
                if (cmp < 0 || (after_equal && cmp == 0)) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }
    }

    /// <summary>Keeps the low byte_count * 8 bits of a value.</summary>
    public class BitFlagMap
    {
        private readonly int _byte_count;
        private long _value;

        public BitFlagMap(int byte_count)
        {
            _byte_count = byte_count;
        }

        public void _set(long new_value)
        {
            _value = _byte_count >= 8 ? new_value : new_value & ((1L << (_byte_count * 8)) - 1);
        }
    }
}

namespace RALDARA.Types.Collections
{
    public class PairedList<TKey, TValue> : RALDARA.Types.SortedListDup<TKey, TValue>
    {
        public bool TryGetValue(TKey key, out TValue value)
        {
            int index = IndexOf(key);
            value = index >= 0 ? this[index] : default(TValue);
            return index >= 0;
        }
    }
}

namespace RALDARA.Utilities.Collections
{
    public class TagValuePair
    {
        public string Tag;
        public string Value;
    }

    /// <summary>
    /// Tag/value items written between two delimiters, "[tag=value]" unless others are given.
    /// Text outside the items is ignored.
    /// </summary>
    public class StringBag
    {
        private readonly List<TagValuePair> _items = new List<TagValuePair>();
        private readonly char _open;
        private readonly char _close;

        public StringBag(string text) : this(text, '[', ']')
        {
        }

        public StringBag(string text, char open, char close)
        {
            _open = open;
            _close = close;
            FromString(text);
        }

        public void FromString(string text)
        {
            int start = text == null ? -1 : text.IndexOf(_open);
            while (start >= 0)
            {
                int end = text.IndexOf(_close, start + 1);
                if (end < 0) break;
                string item = text.Substring(start + 1, end - start - 1);
                int eq = item.IndexOf('=');
                if (eq > 0) this[item.Substring(0, eq)] = item.Substring(eq + 1);
                start = text.IndexOf(_open, end + 1);
            }
        }

        public string this[string tag]
        {
            get
            {
                TagValuePair pair = _items.Find(p => p.Tag == tag);
                return pair == null ? null : pair.Value;
            }
            set
            {
                TagValuePair pair = _items.Find(p => p.Tag == tag);
                if (pair == null) _items.Add(new TagValuePair() { Tag = tag, Value = value });
                else pair.Value = value;
            }
        }

        public bool Contains(string tag)
        {
            return _items.Exists(p => p.Tag == tag);
        }

        public StringBag Filter(string prefix)
        {
            StringBag bag = new StringBag(null, _open, _close);
            bag._items.AddRange(_items.FindAll(p => p.Tag.StartsWith(prefix)));
            return bag;
        }

        public TagValuePair[] ToArray()
        {
            return _items.ToArray();
        }
    }
}
