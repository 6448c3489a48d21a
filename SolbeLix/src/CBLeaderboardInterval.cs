/// <summary>
/// The time span a leaderboard query covers; sent as its number.
/// </summary>
public enum CBLeaderboardInterval {
	Total
}
