using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBAchievement is an achievement of the backend, with the user's progress.
/// </summary>
[Serializable]
public class CBAchievement {
	long _id;


	public CBAchievement() {}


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
