/*
 * Holds one inventory item read from backend data: fromJson parses the text into a Hashtable and
 * passes it to fromHashtable, which copies Id, Name, Quantity and CustomData, each only when its
 * key is present and not null, so the other fields keep their current or default values.
 */
using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBInventory is one item a user holds in a game's inventory on the backend.
/// </summary>
[Serializable]
public class CBInventory {
	long _id;
	string _name = string.Empty;
	int _quantity;
	Hashtable _customData = new Hashtable();


	public CBInventory() {}


	public long id {
		get { return _id; }
	}


	public string name {
		get { return _name; }
		set { _name = value; }
	}


	public int quantity {
		get { return _quantity; }
		set { _quantity = value; }
	}


	public Hashtable customData {
		get { return _customData; }
	}


	#region CBBackendSerialization methods


	public virtual void fromJson( string jsonString ) {
		fromHashtable( jsonString.hashtableFromJson() );
	}


	public virtual void fromHashtable( Hashtable data ) {
		if( data != null ) {
			if( data.ContainsKey( "Id" ) && data["Id"] != null ) {
				// A value that does not parse sets _id to 0, because TryParse writes its out
				// argument even when it fails.
				long.TryParse( data["Id"].ToString(), out _id );
			}
			if( data.ContainsKey( "Name" ) && data["Name"] != null ) {
				_name = data["Name"].ToString();
			}
			if( data.ContainsKey( "Quantity" ) && data["Quantity"] != null ) {
				int.TryParse( data["Quantity"].ToString(), out _quantity );
			}
			if( data.ContainsKey( "CustomData" ) && data["CustomData"] != null ) {
				// Takes a nested table as it is, else parses the value's text as JSON, and keeps
				// the old table if that yields null.
				_customData = data["CustomData"] as Hashtable ?? data["CustomData"].ToString().hashtableFromJson() ?? _customData;
			}
		}
	}


	#endregion
}
