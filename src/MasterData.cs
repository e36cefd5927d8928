using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The master tables (the Data.Gen rows) that MasterDataManager.Init downloaded, looked up by the
/// row's Id. A table that was not loaded is empty.
/// </summary>
public static class MasterData
{
	class Table
	{
		public List<GenData> Rows = new List<GenData>();
		// The first row of each Id, for Get.
		public Dictionary<string, GenData> ById = new Dictionary<string, GenData>();
	}

	static Dictionary<Type, Table> tables = new Dictionary<Type, Table>();

	/// <summary>
	/// The row with this Id (the first one, in tables where an Id repeats), or null.
	/// </summary>
	public static T Get<T>(string id) where T : GenData
	{
		Table table;
		GenData row;
		if (id == null || !tables.TryGetValue(typeof(T), out table) || !table.ById.TryGetValue(id, out row))
		{
			return null;
		}
		return (T)row;
	}

	/// <summary>
	/// Every row of the table, in the order it was sent.
	/// </summary>
	public static IEnumerable<T> All<T>() where T : GenData
	{
		Table table;
		if (!tables.TryGetValue(typeof(T), out table))
		{
			return new T[0];
		}
		return table.Rows.Cast<T>().ToArray();
	}

	/// <summary>
	/// Every row whose Id is this one (some tables, e.g. MstCardExpPattern, hold several rows per
	/// Id).
	/// </summary>
	public static IEnumerable<T> All<T>(string id) where T : GenData
	{
		return All<T>().Where(x => x.Id == id).ToArray();
	}

	/// <summary>
	/// Replaces the loaded tables with these.
	/// </summary>
	internal static void Set(Dictionary<Type, List<GenData>> rowsByType)
	{
		var loaded = new Dictionary<Type, Table>();
		foreach (var pair in rowsByType)
		{
			var table = new Table();
			foreach (var row in pair.Value)
			{
				table.Rows.Add(row);
				if (!table.ById.ContainsKey(row.Id))
				{
					table.ById.Add(row.Id, row);
				}
			}
			loaded[pair.Key] = table;
		}
		tables = loaded;
	}
}
