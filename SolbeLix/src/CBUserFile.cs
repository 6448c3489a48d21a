using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBUserFile is a file a user keeps on the backend.
/// </summary>
[System.Serializable]
public class CBUserFile {
	long _id;


	public CBUserFile() {}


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
