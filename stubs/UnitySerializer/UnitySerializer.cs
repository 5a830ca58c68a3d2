// Stand-in for UnitySerializer: UnitySerializer.JSONSerialize, handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Serialization
{
	public static class UnitySerializer
	{
		/// <summary>
		/// Leaves out [DoNotSerialize] members and references to engine objects; engine value types
		/// (vectors, colours...) are written by their fields only.
		/// </summary>
		class Resolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (objectType.IsValueType && objectType.Namespace == "UnityEngine")
				{
					return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
				}
				return base.GetSerializableMembers(objectType);
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				if (member.IsDefined(typeof(DoNotSerializeAttribute), true) || typeof(UnityEngine.Object).IsAssignableFrom(property.PropertyType))
				{
					property.Ignored = true;
				}
				return property;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new Resolver(),
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			Error = (sender, args) => args.ErrorContext.Handled = true
		};

		public static string JSONSerialize(object item)
		{
			return JsonConvert.SerializeObject(item, settings);
		}

		public static T JSONDeserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, settings);
		}
	}
}
