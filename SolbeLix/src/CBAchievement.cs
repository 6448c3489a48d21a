using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBAchievement is an achievement of the backend, with the user's progress.
/// </summary>
[System.Serializable]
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


	public virtual void fromHashtable( Hashtable params2 ) {
		if( params2 != null ) {
			if( params2.ContainsKey( "Id" ) && params2["Id"] != null ) {
				long.TryParse( params2["Id"].ToString(), out _id );
			}
		}
	}


	#endregion
}
