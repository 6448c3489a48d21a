using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBUser represents a user account of the backend.
/// </summary>
[Serializable]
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


	public virtual void fromHashtable( Hashtable data ) {
		// Absent or null keys keep their current values, as in CBLeaderboard.
		if( data != null ) {
			if( data.ContainsKey( "Id" ) && data["Id"] != null ) {
				long.TryParse( data["Id"].ToString(), out _id );
			}
			if( data.ContainsKey( "Username" ) && data["Username"] != null ) {
				_username = data["Username"].ToString();
			}
			if( data.ContainsKey( "GUID" ) && data["GUID"] != null ) {
				_sessionToken = data["GUID"].ToString();
			}
			if( data.ContainsKey( "CountryCode" ) && data["CountryCode"] != null ) {
				_countryCode = data["CountryCode"].ToString();
			}
			if( data.ContainsKey( "CustomData" ) && data["CustomData"] != null ) {
				// The backend sends the custom data either as an object or as its JSON text.
				_customData = data["CustomData"] as Hashtable ?? data["CustomData"].ToString().hashtableFromJson() ?? _customData;
			}
		}
	}


	#endregion
}
