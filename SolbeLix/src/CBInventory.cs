using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBInventory is one item a user holds in a game's inventory on the backend.
/// </summary>
[System.Serializable]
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


	public virtual void fromHashtable( Hashtable params2 ) {
		if( params2 != null ) {
			if( params2.ContainsKey( "Id" ) && params2["Id"] != null ) {
				long.TryParse( params2["Id"].ToString(), out _id );
			}
			if( params2.ContainsKey( "Name" ) && params2["Name"] != null ) {
				_name = params2["Name"].ToString();
			}
			if( params2.ContainsKey( "Quantity" ) && params2["Quantity"] != null ) {
				int.TryParse( params2["Quantity"].ToString(), out _quantity );
			}
			if( params2.ContainsKey( "CustomData" ) && params2["CustomData"] != null ) {
				_customData = params2["CustomData"] as Hashtable ?? params2["CustomData"].ToString().hashtableFromJson() ?? _customData;
			}
		}
	}


	#endregion
}
