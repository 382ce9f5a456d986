/*
 * Holds the scene's table of item uids and display names, which the collectors use to name events.
 * Instance lookups search the list and return an empty string when nothing matches. The static
 * helpers use the first ItemsClass found in the scene and return an empty string when there is
 * none. GetObject instead creates one on a new _Items object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemsClass : MonoBehaviour
{
	[Serializable]
	public class ItemClass
	{
		public string Uid;
		public string Name;
	};

	public List<ItemClass> Items;

	#region Public interface

	/// <summary>
	/// Query item names for GUI interface.
	/// </summary>
	public string[] GetItemNames()
	{
		string[] names = new string[Items.Count];
		for (int i = 0; i < names.Length; ++i)
		{
			names[i] = Items[i].Name;
		}
		return names;
	}

	/// <summary>
	/// Query item names for GUI interface including [none] item
	/// </summary>
	public string[] GetItemNamesWithNone()
	{
		// Index 0 is the [none] entry, so each item's index here is one more than its index in
		// Items.
		var names = new string[Items.Count + 1];
		names[0] = "[none]";
		for (int i = 0; i < Items.Count; ++i)
		{
			names[i + 1] = Items[i].Name;
		}
		return names;
	}

	public string ItemName(string itemUid)
	{
		string name = string.Empty;

		// If uids repeat, the first match wins.
		ItemClass item = Items.Find(itemClass => itemClass.Uid == itemUid);
		if (item != null)
		{
			name = item.Name;
		}

		return name;
	}

	public string ItemUid(string itemName)
	{
		string uid = string.Empty;

		ItemClass item = Items.Find(itemClass => itemClass.Name == itemName);
		if (item != null)
		{
			uid = item.Uid;
		}

		return uid;
	}
	#endregion Public interface

	#region Static interface

	/// <summary>
	/// Unlike the lookups below, creates the table when it is absent, so the caller always receives
	/// an ItemsClass.
	/// </summary>
	static public ItemsClass GetObject()
	{
		ItemsClass obj = FindObjectOfType(typeof(ItemsClass)) as ItemsClass;
		if (obj == null)
		{
			var newObj = new GameObject("_Items");
			obj = newObj.AddComponent<ItemsClass>();
			obj.Items = new List<ItemClass>();
		}
		return obj;
	}

	static public string GetItemName(string itemUid)
	{
		ItemsClass obj = FindObjectOfType(typeof(ItemsClass)) as ItemsClass;
		return (obj == null) ? string.Empty : obj.ItemName(itemUid);
	}

	static public string GetItemUid(string itemName)
	{
		ItemsClass obj = FindObjectOfType(typeof(ItemsClass)) as ItemsClass;
		return (obj == null) ? string.Empty : obj.ItemUid(itemName);
	}
	#endregion Static interface
}
