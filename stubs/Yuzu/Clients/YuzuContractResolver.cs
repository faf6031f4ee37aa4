// Stand-in for the Yuzu serializer: hands Yuzu's member rules to Newtonsoft.Json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Yuzu.Util;

namespace Yuzu.Clients
{
	internal class YuzuContractResolver : DefaultContractResolver
	{
		public static readonly YuzuContractResolver Instance = new YuzuContractResolver();

		private readonly ConcurrentDictionary<Type, Meta> metas = new ConcurrentDictionary<Type, Meta>();

		private Meta GetMeta(Type type)
		{
			return metas.GetOrAdd(type, t => new Meta(t));
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			var contract = base.CreateObjectContract(objectType);
			foreach (var method in GetMeta(objectType).AfterDeserialization)
				contract.OnDeserializedCallbacks.Add((obj, context) => method.Invoke(obj, null));
			return contract;
		}

		protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
		{
			var result = new List<JsonProperty>();
			foreach (var item in GetMeta(type).Items) {
				var property = CreateProperty(item.Info, memberSerialization);
				property.PropertyName = item.Name;
				property.UnderlyingName = item.Info.Name;
				property.ValueProvider = new ReflectionValueProvider(item.Info);
				property.Ignored = false;
				property.Readable = true;
				property.Writable = item.CanSet;
				property.Required = item.IsOptional ? Required.Default : Required.AllowNull;
				property.ObjectCreationHandling = item.CanSet ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
				if (item.IsObsolete)
					property.ShouldSerialize = obj => false;
				result.Add(property);
			}
			return result;
		}
	}
}
