/*
 * Holds a leaderboard's id, title and description, set from constructor arguments or parsed from a
 * JSON string, and exposes them read-only. The request methods forward the stored id, or the whole
 * object for Score, to the shared CBManager.instance, which makes the backend call. None of them
 * return results here.
 */
using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// A CBLeaderboard represents a leaderboard from the ChartBoost backend.
/// </summary>
[Serializable]
public class CBLeaderboard {
	/// <summary>
	/// Stays 0 when never set.
	/// </summary>
	long _id;
	/// <summary>
	/// Starts empty so title is non-null even when the JSON lacks "Title".
	/// </summary>
	string _title = string.Empty;
	string _description = string.Empty;


	/// <summary>
	/// Leaves id 0 and empty strings until fromJson or the fields are filled.
	/// </summary>
	public CBLeaderboard() {}


	public CBLeaderboard( long id, string title, string description ) {
		_id = id;
		_title = title;
		_description = description;
	}

	/// <summary>
	/// If the string does not parse to a table, the defaults remain.
	/// </summary>
	public CBLeaderboard( string jsonString ) {
		fromJson( jsonString );
	}


	public long id {
		get { return _id; }
	}


	public string title {
		get { return _title; }
	}


	public string description {
		get { return _description; }
	}


	#region public API calls


	/// <summary>
	/// Requests the high scores for the given leaderboard.
	/// </summary>
	/// <param name="timeInterval">Time interval.</param>
	/// <param name="pageNumber">Page number.</param>
	public virtual void Highscore( CBLeaderboardInterval timeInterval, int pageNumber ) {
		CBManager.instance.LeaderboardHighscore( _id, timeInterval, pageNumber );
	}


	/// <summary>
	/// Both flags are forwarded unchanged, and CBManager decides how they combine.
	/// </summary>
	public virtual void Highscore( CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer, int pageNumber ) {
		CBManager.instance.LeaderboardHighscore( _id, timeInterval, highestScorePerPlayer, sumScoresPerPlayer, pageNumber );
	}


	/// <summary>
	/// Highscores for the given account.
	/// </summary>
	/// <param name="user">User.</param>
	/// <param name="timeInterval">Time interval.</param>
	public virtual void HighscoreForAccount( CBUser user, CBLeaderboardInterval timeInterval ) {
		CBManager.instance.LeaderboardHighscoreForAccount( _id, timeInterval, user );
	}


	public virtual void HighscoreForAccount( CBUser user, CBLeaderboardInterval timeInterval, bool highestScorePerPlayer, bool sumScoresPerPlayer ) {
		CBManager.instance.LeaderboardHighscoreForAccount( _id, timeInterval, highestScorePerPlayer, sumScoresPerPlayer, user );
	}


	/// <summary>
	/// Adds the score to this leaderboard.
	/// </summary>
	/// <param name="score">Score.</param>
	public virtual void Score( string score ) {
		CBManager.instance.LeaderboardScore( this, score );
	}


	#endregion


	#region CBBackendSerialization methods


	public virtual void fromJson( string jsonString ) {
		Hashtable data = jsonString.hashtableFromJson();
		if( data != null ) {
			if( data.ContainsKey( "Id" ) && data["Id"] != null ) {
				// TryParse writes 0 to _id on failure, so an "Id" of "abc" replaces any earlier id
				// with 0.
				long.TryParse( data["Id"].ToString(), out _id );
			}
			// A missing or null key keeps the current value, so a partial JSON updates only the
			// fields it contains.
			if( data.ContainsKey( "Title" ) && data["Title"] != null ) {
				_title = data["Title"].ToString();
			}
			if( data.ContainsKey( "Description" ) && data["Description"] != null ) {
				_description = data["Description"].ToString();
			}
		}
	}


	#endregion
}
