using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBUser represents a user account of the backend.
/// </summary>
[System.Serializable]
public class CBUser {
	long _id;
	string _username = string.Empty;
	string _sessionToken = string.Empty;
	string _countryCode = string.Empty;
	Hashtable _customData = new Hashtable();


	public CBUser() {}


	public CBUser( string jsonString ) {
		fromJson( jsonString );
	}


	public long id {
		get { return _id; }
	}


	public string username {
		get { return _username; }
	}


	public string sessionToken {
		get { return _sessionToken; }
	}


	public string countryCode {
		get { return _countryCode; }
	}


	public Hashtable customData {
		get { return _customData; }
	}


	#region CBBackendSerialization methods


	public virtual void fromJson( string jsonString ) {
		fromHashtable( jsonString.hashtableFromJson() );
	}


	public virtual void fromHashtable( Hashtable params2 ) {
		// Absent or null keys keep their current values, as in CBLeaderboard.
		if( params2 != null ) {
			if( params2.ContainsKey( "Id" ) && params2["Id"] != null ) {
				long.TryParse( params2["Id"].ToString(), out _id );
			}
			if( params2.ContainsKey( "Username" ) && params2["Username"] != null ) {
				_username = params2["Username"].ToString();
			}
			if( params2.ContainsKey( "GUID" ) && params2["GUID"] != null ) {
				_sessionToken = params2["GUID"].ToString();
			}
			if( params2.ContainsKey( "CountryCode" ) && params2["CountryCode"] != null ) {
				_countryCode = params2["CountryCode"].ToString();
			}
			if( params2.ContainsKey( "CustomData" ) && params2["CustomData"] != null ) {
				// The backend sends the custom data either as an object or as its JSON text.
				_customData = params2["CustomData"] as Hashtable ?? params2["CustomData"].ToString().hashtableFromJson() ?? _customData;
			}
		}
	}


	#endregion
}
