/*
 * Maps several keys to one shared entry, guarding every operation with a single lock. Each entry
 * remembers all the keys it was added under, so removing by any one key removes all of them.
 * Adding under several keys is all-or-nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroVo.Util
{
	public class MultiKeyDictionary<TKey, TValue>
	{
		private class ValueEntry
		{
			/// <summary>
			/// The keys are copied into an array, so later changes to the caller's sequence don't
			/// change which keys TryRemove deletes.
			/// </summary>
			private readonly TKey[] _keys;
			private readonly TValue _value;
			public IEnumerable<TKey> Keys => _keys;
			public TValue Value => _value;

			public ValueEntry(TKey key, TValue value)
			{
				_keys = new TKey[] { key };
				_value = value;
			}

			public ValueEntry(IEnumerable<TKey> keys, TValue value)
			{
				if (keys == null)
					throw new ArgumentNullException("keys");

				_keys = keys.ToArray();
				_value = value;
			}
		}


		private readonly Dictionary<TKey, ValueEntry> _dict;
		private readonly IEqualityComparer<TKey> _keyComparer;
		private readonly object _syncRoot = new object();

		public MultiKeyDictionary()
		{
			_dict = new Dictionary<TKey, ValueEntry>();
		}

		public MultiKeyDictionary(IEqualityComparer<TKey> keyComparer)
		{
			_dict = new Dictionary<TKey, ValueEntry>(keyComparer);
			_keyComparer = keyComparer;
		}


		public bool TryAddValue(TKey key, TValue value)
		{
			var valueEntry = new ValueEntry(key, value);

			lock (_syncRoot)
			{
				// Any exception from Add, such as a duplicate key or a null key, becomes a false
				// result.
				try
				{
					_dict.Add(key, valueEntry);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		public bool TryAddValue(IEnumerable<TKey> keys, TValue value)
		{
			if (keys == null)
				throw new ArgumentNullException("keys");

			var valueEntry = new ValueEntry(keys, value);

			lock (_syncRoot)
			{
				List<TKey> addedKeys = new List<TKey>();

				try
				{
					// Duplicates inside keys also fail: for {"a","b","a"}, "a" and "b" are added,
					// the second "a" throws, both are rolled back, and the result is false.
					foreach (TKey key in valueEntry.Keys)
					{
						_dict.Add(key, valueEntry);
						addedKeys.Add(key);
					}
					return true;
				}
				catch (ArgumentException)
				{
					// Only the keys this call added are removed, so keys already owned by other
					// entries stay.
					foreach (TKey key in addedKeys)
						_dict.Remove(key);

					return false;
				}
			}
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			lock(_syncRoot)
			{
				ValueEntry valueEntry;
				if (_dict.TryGetValue(key, out valueEntry))
				{
					value = valueEntry.Value;
					return true;
				}

				value = default(TValue);
				return false;
			}
		}

		public bool TryRemove(TKey key, out TValue value)
		{
			lock (_syncRoot)
			{
				ValueEntry valueEntry;
				if (_dict.TryGetValue(key, out valueEntry))
				{
					// An entry added under "a" and "b" loses both keys on TryRemove("b").
					foreach (TKey k in valueEntry.Keys)
						_dict.Remove(k);

					value = valueEntry.Value;
					return true;
				}

				value = default(TValue);
				return false;
			}
		}

		public TValue[] GetAllValues()
		{
			lock (_syncRoot)
				return _dict.Values.Distinct().Select(x => x.Value).ToArray();
		}
	}
}
