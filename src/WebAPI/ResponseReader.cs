using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace WebAPI
{
	/// <summary>
	/// Fills a response object from the parsed JSON reply (MiniJSON's dictionaries, lists and
	/// values). Each JSON key goes to the public property of the same name; unknown keys are
	/// ignored. Dates are "yyyy-MM-dd HH:mm:ss". A HashResponse (or any string-keyed dictionary)
	/// and a class come from a JSON object, or from [] when it is empty. A class with a this[string] indexer
	/// gets its named properties from their keys and every other key through the indexer.
	/// </summary>
	internal static class ResponseReader
	{
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		public static object Read(object json, Type type)
		{
			if (json == null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type == typeof(string))
			{
				return Convert.ToString(json, CultureInfo.InvariantCulture);
			}
			if (type == typeof(DateTime))
			{
				var text = json as string;
				return string.IsNullOrEmpty(text) ? default(DateTime) : DateTime.ParseExact(text, DateFormat, CultureInfo.InvariantCulture);
			}
			if (type.IsPrimitive)
			{
				return Convert.ChangeType(json, type, CultureInfo.InvariantCulture);
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				return ReadDictionary(json, type);
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				return ReadList((List<object>)json, type);
			}
			// PHP writes an empty map as [].
			return ReadObject(json as Dictionary<string, object> ?? new Dictionary<string, object>(), type);
		}

		public static object ReadObject(Dictionary<string, object> json, Type type)
		{
			var obj = Activator.CreateInstance(type);
			Fill(obj, json);
			return obj;
		}

		public static void Fill(object obj, Dictionary<string, object> json)
		{
			var type = obj.GetType();
			var properties = PropertiesOf(type);
			var indexer = IndexerOf(type);
			foreach (var pair in json)
			{
				PropertyInfo property;
				if (properties.TryGetValue(pair.Key, out property))
				{
					property.SetValue(obj, Read(pair.Value, property.PropertyType), null);
				}
				else if (indexer != null)
				{
					indexer.SetValue(obj, Read(pair.Value, indexer.PropertyType), new object[] { pair.Key });
				}
			}
		}

		static object ReadDictionary(object json, Type type)
		{
			var dict = (IDictionary)Activator.CreateInstance(type);
			var valueType = typeof(object);
			for (var t = type; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				{
					valueType = t.GetGenericArguments()[1];
					break;
				}
			}
			var map = json as Dictionary<string, object>;
			if (map == null)
			{
				// PHP writes an empty map as [].
				return dict;
			}
			foreach (var pair in map)
			{
				dict[pair.Key] = Read(pair.Value, valueType);
			}
			return dict;
		}

		static object ReadList(List<object> json, Type type)
		{
			var list = (IList)Activator.CreateInstance(type);
			var itemType = type.GetGenericArguments()[0];
			foreach (var item in json)
			{
				list.Add(Read(item, itemType));
			}
			return list;
		}

		/// <summary>
		/// Writable public properties by name; where a subclass redeclares a name, its own wins.
		/// </summary>
		static Dictionary<string, PropertyInfo> PropertiesOf(Type type)
		{
			var properties = new Dictionary<string, PropertyInfo>();
			for (var t = type; t != null; t = t.BaseType)
			{
				foreach (var property in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if (property.CanWrite && property.GetIndexParameters().Length == 0 && !properties.ContainsKey(property.Name))
					{
						properties.Add(property.Name, property);
					}
				}
			}
			return properties;
		}

		static PropertyInfo IndexerOf(Type type)
		{
			foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				var index = property.GetIndexParameters();
				if (property.CanWrite && index.Length == 1 && index[0].ParameterType == typeof(string))
				{
					return property;
				}
			}
			return null;
		}
	}
}
