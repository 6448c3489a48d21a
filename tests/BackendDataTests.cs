/*
 * Checks how the backend data classes read server JSON: a leaderboard updated from a partial or
 * unreadable payload, a user built from the server's own key names, and the friend flag of a
 * leaderboard score. Each test builds an object directly and asserts its fields, with no session
 * or engine involved.
 */
using Xunit;

namespace SolbeLix.Tests
{
	public class BackendDataTests
	{
		[Fact]
		public void APartialPayloadKeepsTheOtherFieldsAndABadIdBecomesZero()
		{
			CBLeaderboard board = new CBLeaderboard(5L, "Title", "Description");
			board.fromJson("{\"Title\":\"New\"}");
			Assert.Equal(5L, board.id);
			Assert.Equal("New", board.title);
			Assert.Equal("Description", board.description);
			board.fromJson("{\"Id\":\"x\"}");
			Assert.Equal(0L, board.id);
			// Text that is not JSON changes nothing, so the title set two calls earlier remains.
			board.fromJson("not json");
			Assert.Equal("New", board.title);
		}

		[Fact]
		public void AUserReadsItsSessionAndCustomDataFromTheServersKeys()
		{
			CBUser user = new CBUser("{\"Id\":7,\"Username\":\"ana\",\"GUID\":\"t1\",\"CustomData\":{\"a\":1}}");
			Assert.Equal(7L, user.id);
			Assert.Equal("ana", user.username);
			Assert.Equal("t1", user.sessionToken);
			Assert.Equal("1", user.customData["a"].ToString());
			Assert.Equal(string.Empty, user.countryCode);
		}

		[Fact]
		public void OnlyAPositiveFlagMarksAFriend()
		{
			Assert.True(new CBLeaderboardScore("1", null, "10", "1", 2).isFriend);
			Assert.False(new CBLeaderboardScore("1", null, "10", "1", -1).isFriend);
			// A score built without the last argument is not a friend, just as a negative flag is
			// not.
			Assert.False(new CBLeaderboardScore("1", null, "10", "1").isFriend);
		}
	}
}
