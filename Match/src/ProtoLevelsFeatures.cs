/*
 * Serializable per-city containers keyed by the city's integer value: a list of int lists per city
 * in levels, and one int list per city in extras. InitCities (or deserialization) must fill a city
 * before Levels or Extras read it, since those index the dictionaries directly and throw for
 * missing keys.
 */
using Lime;
using System.Collections.Generic;
using Yuzu;

namespace Match
{
	public class ProtoLevelsFeatures
	{
		/// <summary>
		/// Holds a List&lt;T&gt; as a serialized member, with an indexer and Add passed through to
		/// it.
		/// </summary>
		public class ProtoListWrapper<T>
		{
			[YuzuMember]
			public List<T> list;

			public ProtoListWrapper()
			{
				list = new List<T>();
			}

			public T this[int key] {
				get { return list[key]; }
				set { list[key] = value; }
			}

			public void Add(T value)
			{
				list.Add(value);
			}
		}

		[YuzuMember]
		public Dictionary<int, List<int>> extras
			= new Dictionary<int, List<int>>();

		[YuzuMember]
		public Dictionary<int, List<ProtoListWrapper<int>>> levels
			= new Dictionary<int, List<ProtoListWrapper<int>>>();

		public void InitCities()
		{
			foreach (var city in Toolbox.EnumerateAvailableCities()) {
				// Replaces any lists already stored for each available city.
				levels[(int)city] = new List<ProtoListWrapper<int>>();
				extras[(int)city] = new List<int>();
			}
		}

		public List<ProtoListWrapper<int>> Levels(City city)
		{
			return levels[(int)city];
		}

		public List<int> Extras(City city)
		{
			return extras[(int)city];
		}
	}
}
