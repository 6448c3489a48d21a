using UnityEngine;


/// <summary>
/// Represents an individual score. Includes user information and ranking.
/// </summary>
public class CBLeaderboardScore {
	string _rank;
	CBUser _user;
	string _score;
	string _level;
	bool _isFriend;


	/// <summary>
	/// Every string and the user stay null until Initialize runs.
	/// </summary>
	public CBLeaderboardScore() {}


	public CBLeaderboardScore( string rank, CBUser user, string score, string level, int isFriend = 0 ) {
		Initialize( rank, user, score, level, isFriend );
	}


	/// <summary>
	/// Gets the rank for this score.
	/// </summary>
	/// <value>The rank.</value>
	public string rank {
		get { return _rank; }
	}


	/// <summary>
	/// Gets the user for this score.
	/// </summary>
	/// <value>The user.</value>
	public CBUser user {
		get { return _user; }
	}


	/// <summary>
	/// Gets the score.
	/// </summary>
	/// <value>The score.</value>
	public string score {
		get { return _score; }
	}


	/// <summary>
	/// Gets the level, if set.
	/// </summary>
	/// <value>The level.</value>
	public string level {
		get { return _level; }
	}


	/// <summary>
	/// Gets a value indicating whether this <see cref="CBLeaderboardScore"/> is friend.
	/// </summary>
	/// <value><c>true</c> if is friend; otherwise, <c>false</c>.</value>
	public bool isFriend {
		get { return _isFriend; }
	}


	/// <summary>
	/// Overwrites every field, nulls included, so an existing instance can be refilled for another
	/// entry.
	/// </summary>
	public void Initialize( string rank, CBUser user, string score, string level, int isFriend = 0 ) {
		_rank = rank;
		_user = user;
		_score = score;
		_level = level;
		// Any positive value counts as a friend, while zero (the default) and negatives do not.
		_isFriend = isFriend > 0;
	}
}
