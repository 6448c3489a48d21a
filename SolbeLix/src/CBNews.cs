/*
 * Holds a news item's backend id: fromJson parses the JSON into a Hashtable for fromHashtable,
 * which sets the id only from a present, non-null Id, and to 0 if it does not parse.
 */
using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBNews is a news item of the backend.
/// </summary>
[Serializable]
public class CBNews {
	long _id;


	public CBNews() {}


	public long id {
		get { return _id; }
	}


	#region CBBackendSerialization methods


	public virtual void fromJson( string jsonString ) {
		fromHashtable( jsonString.hashtableFromJson() );
	}


	public virtual void fromHashtable( Hashtable data ) {
		if( data != null ) {
			if( data.ContainsKey( "Id" ) && data["Id"] != null ) {
				long.TryParse( data["Id"].ToString(), out _id );
			}
		}
	}


	#endregion
}
