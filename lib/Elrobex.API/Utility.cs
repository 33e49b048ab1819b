/*
 * Shared helpers for the API. ParseCSS turns a semicolon-separated style string into a CSS object
 * with eight known properties. Compress and Decompress wrap byte arrays in gzip. InBounds checks a
 * list index. OrderedDictionary remembers insertion order and can also be indexed by position. The
 * helpers do not call one another. OrderedDictionary keeps a Dictionary for lookup and a List for
 * order, and each member that adds or removes a key updates both.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Elrobex.API.Utility
{
	public static class Utilities
	{
		/// <summary>Reads the declarations of a model style; null when there are none.</summary>
		public static CSS ParseCSS(string css)
		{
			// Blank input gives null rather than an empty CSS, so callers must check for null. A
			// non-blank string with no recognised declaration still gives a CSS whose properties
			// are all null.
			if (string.IsNullOrWhiteSpace(css)) return null;
			var result = new CSS();
			// Pieces are split on ';' only. For "color: red; font-weight: bold;" this gives
			// FontColor "red" and FontWeight "bold", and the empty piece after the trailing ';'
			// has no colon and is skipped.
			foreach (string declaration in css.Split(';'))
			{
				// Only the first colon separates name from value, so in "background-color:
				// url(a:b)" the value keeps its inner colon.
				int colon = declaration.IndexOf(':');
				if (colon < 0) continue;
				string value = declaration.Substring(colon + 1).Trim();
				// Names are compared after trimming and lowercasing. Unknown names are ignored,
				// and a name given twice keeps its last value.
				switch (declaration.Substring(0, colon).Trim().ToLowerInvariant())
				{
					case "background-color": result.BackgroundColor = value; break;
					case "border-color": result.BorderColor = value; break;
					case "color": result.FontColor = value; break;
					case "font-weight": result.FontWeight = value; break;
					case "border-left-width": result.BorderLeftWidth = value; break;
					case "border-right-width": result.BorderRightWidth = value; break;
					case "border-top-width": result.BorderTopWidth = value; break;
					case "border-bottom-width": result.BorderBottomWidth = value; break;
				}
			}
			return result;
		}

		public static byte[] Compress(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				// The GZipStream is disposed before ToArray so that its final block and footer are
				// written into output. Calling ToArray inside the inner using would give truncated
				// data.
				using (var gzip = new GZipStream(output, CompressionMode.Compress)) gzip.Write(data, 0, data.Length);
				return output.ToArray();
			}
		}

		public static byte[] Decompress(byte[] data)
		{
			using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				// CopyTo reads until the gzip stream ends. Input that is not valid gzip throws
				// from here.
				gzip.CopyTo(output);
				return output.ToArray();
			}
		}
	}

	public class CSS
	{
		public string BackgroundColor { get; set; }
		public string BorderColor { get; set; }
		public string FontColor { get; set; }
		public string FontWeight { get; set; }
		public string BorderLeftWidth { get; set; }
		public string BorderRightWidth { get; set; }
		public string BorderTopWidth { get; set; }
		public string BorderBottomWidth { get; set; }
	}

	public static class ListExtensions
	{
		/// <summary>
		/// Returns false for a null list, a negative index, or an index at or past Count; for a
		/// 3-item list, index 3 gives false.
		/// </summary>
		public static bool InBounds<T>(this IList<T> list, int index) => list != null && index >= 0 && index < list.Count;
	}

	/// <summary>A dictionary that keeps insertion order, also indexed by position; JSON reads and writes it as an object.</summary>
	public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
	{
		/// <summary>
		/// _map holds the values for lookup. _keys holds the same keys in insertion order and
		/// drives positional indexing, Keys, Values and enumeration.
		/// </summary>
		readonly Dictionary<TKey, TValue> _map = new Dictionary<TKey, TValue>();
		readonly List<TKey> _keys = new List<TKey>();

		/// <summary>
		/// Position i is resolved through _keys, and an out-of-range i throws from the list. The
		/// setter replaces a value in place and never changes the order.
		/// </summary>
		public TValue this[int index]
		{
			get => _map[_keys[index]];
			set => _map[_keys[index]] = value;
		}

		public TValue this[TKey key]
		{
			get => _map[key];
			set
			{
				// Only a new key is appended to the order, so overwriting an existing key keeps
				// its original position.
				if (!_map.ContainsKey(key)) _keys.Add(key);
				_map[key] = value;
			}
		}

		public ICollection<TKey> Keys => _keys.AsReadOnly();
		public ICollection<TValue> Values => _keys.Select(k => _map[k]).ToList();
		public int Count => _keys.Count;
		public bool IsReadOnly => false;

		public void Add(TKey key, TValue value)
		{
			// _map.Add runs first, so a duplicate key throws before _keys gets a second copy of
			// it.
			_map.Add(key, value);
			_keys.Add(key);
		}

		public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

		public void Clear()
		{
			_map.Clear();
			_keys.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_map).Contains(item);
		public bool ContainsKey(TKey key) => _map.ContainsKey(key);
		/// <summary>
		/// Goes through this class's enumerator, so the array receives the pairs in insertion
		/// order.
		/// </summary>
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => this.ToList().CopyTo(array, arrayIndex);
		/// <summary>
		/// The linear removal from _keys runs only when the map actually held the key, which keeps
		/// the two collections in step.
		/// </summary>
		public bool Remove(TKey key) => _map.Remove(key) && _keys.Remove(key);
		public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
		public bool TryGetValue(TKey key, out TValue value) => _map.TryGetValue(key, out value);
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _keys.Select(k => new KeyValuePair<TKey, TValue>(k, _map[k])).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
