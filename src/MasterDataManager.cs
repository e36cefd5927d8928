using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UniRx;
using WebAPI;

/// <summary>
/// Loads the master data into MasterData. Each table of Data.Gen is a file on the storage server,
/// {StorageServerPath}/Master/{class name}.json: a JSON array of rows, each an object whose keys
/// are the class's property names.
/// </summary>
public static class MasterDataManager
{
	const string DateFormat = "yyyy-MM-dd HH:mm:ss";

	/// <summary>
	/// Downloads every table, one after another, and puts them into MasterData when all have
	/// arrived; a failed download or a malformed file fails the stream and leaves the loaded
	/// tables as they were.
	/// </summary>
	public static IObservable<Unit> Init()
	{
		return Observable.Defer(() =>
		{
			var rowsByType = new Dictionary<Type, List<GenData>>();
			return GetTableTypes()
				.Select(type => ObservableWWW.Get(GetURL(type))
					.Select(text =>
					{
						rowsByType[type] = Parse(type, text);
						return Unit.Default;
					}))
				.Concat()
				.Last()
				.Do(_ => MasterData.Set(rowsByType));
		});
	}

	static IEnumerable<Type> GetTableTypes()
	{
		return typeof(GenData).Assembly.GetTypes()
			.Where(x => x.Namespace == "Data.Gen" && x.IsSubclassOf(typeof(GenData)) && !x.IsAbstract)
			.OrderBy(x => x.Name)
			.ToArray();
	}

	static string GetURL(Type type)
	{
		return WebAPIConf.StorageServerPath + "/Master/" + type.Name + ".json";
	}

	static List<GenData> Parse(Type type, string text)
	{
		var rows = MiniJSON.Json.Deserialize(text) as List<object>;
		if (rows == null)
		{
			throw new FormatException(string.Format("Master/{0}.json is not a JSON array.", type.Name));
		}

		var result = new List<GenData>();
		foreach (var row in rows.Cast<Dictionary<string, object>>())
		{
			var data = (GenData)Activator.CreateInstance(type);
			foreach (var pair in row)
			{
				var property = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
				// Keys that the class has no settable property for are ignored.
				if (property == null || !property.CanWrite)
				{
					continue;
				}
				property.SetValue(data, ConvertValue(pair.Value, property.PropertyType), null);
			}
			result.Add(data);
		}
		return result;
	}

	/// <summary>
	/// JSON numbers come as long or double, so they are converted to the property's type; numbers
	/// also fill string properties, and a date is a "yyyy-MM-dd HH:mm:ss" string.
	/// </summary>
	static object ConvertValue(object value, Type type)
	{
		if (value == null)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}
		if (type == typeof(string))
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		if (type == typeof(DateTime))
		{
			return DateTime.ParseExact((string)value, DateFormat, CultureInfo.InvariantCulture);
		}
		return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
	}
}
