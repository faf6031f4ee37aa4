using System.Collections.Generic;
using System.Linq;
using Yuzu;

namespace Match
{
	/// <summary>
	/// Amounts of the level resources (batteries): what a city holds, what a key building costs,
	/// what a reward or an offer gives. A missing resource counts as zero.
	/// </summary>
	public class Resources
	{
		[YuzuMember]
		public Dictionary<ResourceType, int> Values = new Dictionary<ResourceType, int>();

		public Resources()
		{
			AddMissingTypes();
		}

		public Resources(Dictionary<ResourceType, int> values)
		{
			Values = new Dictionary<ResourceType, int>(values);
			AddMissingTypes();
		}

		/// <summary>
		/// Callers index Values directly, so every resource type has an entry.
		/// </summary>
		[YuzuAfterDeserialization]
		public void AddMissingTypes()
		{
			foreach (ResourceType type in System.Enum.GetValues(typeof(ResourceType))) {
				if (!Values.ContainsKey(type)) {
					Values[type] = 0;
				}
			}
		}

		public int this[ResourceType type]
		{
			get { return Values.TryGetValue(type, out var value) ? value : 0; }
			set { Values[type] = value; }
		}

		public IEnumerable<KeyValuePair<ResourceType, int>> NonZeroResources => Values.Where(kv => kv.Value != 0);

		public bool IsEmpty => Values.Values.All(v => v == 0);

		public void Add(ResourceType type, int amount)
		{
			this[type] += amount;
		}

		public void Add(Resources other)
		{
			foreach (var kv in other.Values.ToList()) {
				this[kv.Key] += kv.Value;
			}
		}

		public void Substract(Resources other)
		{
			foreach (var kv in other.Values.ToList()) {
				this[kv.Key] -= kv.Value;
			}
		}

		public bool IsEnoughToBuy(Resources cost)
		{
			return cost.Values.All(kv => this[kv.Key] >= kv.Value);
		}

		public void Clear()
		{
			Values.Clear();
		}
	}
}
