using System;
using Xunit;

public class FriendTests
{
	// The friend list: each friend with the leader's level and the last login, and the count out of
	// the limit; a release ends the friendship on both sides, and the list reloads without them. In
	// maintenance the list's request leads to the maintenance screen.
	[Fact]
	public void TheFriendListShowsTheFriendsAndAReleaseEndsAFriendshipOnBothSides()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			var alice = server.AddPlayer("Alice");
			var dave = server.AddPlayer("Dave");
			server.Befriend(me, alice, true);
			server.Befriend(me, dave, true);

			OpenFriendScreen(game, "OnTapFriendList");
			var shown = game.WaitFor("label PlayerName: Dave");
			Assert.Contains("label FriendNamberValue: 2/20", shown);
			Assert.Contains("label PlayerName: Alice\nlabel Level: Lv.1\nlabel PlayerGrade: 二等兵\nlabel LastLoginDate: 最終ログイン 1時間前\nlabel CardLevel: Lv.1\n", shown);
			Assert.Contains("label PlayerName: Dave\n", shown);

			game.Do("tap BannerPrefab(Clone).OnTapRelease");
			game.WaitForScene("FriendListScene");
			Assert.Contains("dialog FriendReleaseDialog", game.Do("scenes"));
			game.Do("tap OnTapOk");
			shown = game.WaitFor("label FriendNamberValue: 1/20");
			Assert.DoesNotContain("Alice", shown);
			Assert.Contains("label PlayerName: Dave\n", shown);
			Assert.DoesNotContain("error ", shown);
			Assert.Equal(new[] { dave }, server.Player(me).Friends.ToArray());
			Assert.Empty(server.Player(alice).Friends);

			// In maintenance the list's error leads to the maintenance screen.
			game.Do("maintenance on");
			game.Do("tap onTapFriend");
			game.WaitForScene("MaintenanceScene");
		}
	}

	// The search: an empty field and an unknown id get the not-found message; a found player's
	// banner opens in the request dialog, whose OK sends the request.
	[Fact]
	public void ASearchedPlayerIsAskedAndAnUnknownIdOrAnEmptyFieldIsNotFound()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			var erin = server.AddPlayer("Erin");
			OpenFriendScreen(game, "OnTapFriendSearch");
			game.WaitFor("input InputField");

			game.Do("tap OnSearch");
			game.WaitFor("label MessageLabel: NotExistIdMessage");
			game.Do("tap Button01");
			game.Do("type InputField 99999");
			game.Do("tap OnSearch");
			game.WaitFor("label MessageLabel: NotExistIdMessage");
			game.Do("tap Button01");

			game.Do("type InputField " + erin);
			game.Do("tap OnSearch");
			var shown = game.WaitFor("label PlayerName: Erin");
			Assert.Contains("dialog FriendApplicationDialog", game.Do("scenes"));
			game.Do("tap OnTapOk");
			shown = game.WaitFor("label MessageLabel: ApplicationCompletionMessagge");
			Assert.DoesNotContain("error ", shown);
			Assert.Equal(new[] { erin }, server.Player(me).Applying.ToArray());
		}
	}

	// The requests sent: the list, and a withdrawal that takes one back.
	[Fact]
	public void ASentRequestIsWithdrawn()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			var fay = server.AddPlayer("Fay");
			var gil = server.AddPlayer("Gil");
			server.Befriend(me, fay, false);
			server.Befriend(me, gil, false);

			OpenFriendScreen(game, "OnFriendPending");
			var shown = game.WaitFor("label PlayerName: Gil");
			Assert.Contains("label PlayerName: Fay\n", shown);
			game.Do("tap BannerPrefab(Clone).OnTapRelease");
			Assert.Contains("dialog FriendWithdrawalDialog", game.Do("scenes"));
			game.Do("tap OnTapOk");
			shown = WaitUntilGone(game, "Fay");
			Assert.Contains("label PlayerName: Gil\n", shown);
			Assert.DoesNotContain("error ", shown);
			Assert.Equal(new[] { gil }, server.Player(me).Applying.ToArray());
		}
	}

	// The requests received: one denied and one approved, each reloading the list and counting the
	// footer's badge down; then the rest denied at once in the same visit, with no error. The
	// requests are made before the login, whose home screen counts them.
	[Fact]
	public void ReceivedRequestsAreDeniedOrApprovedOneByOneOrAllAtOnce()
	{
		string me = null, gin = null, hal = null, ivy = null, jo = null;
		using (var game = Game.AtHome((server, id) =>
			{
				me = id;
				gin = server.AddPlayer("Gin");
				hal = server.AddPlayer("Hal");
				ivy = server.AddPlayer("Ivy");
				jo = server.AddPlayer("Jo");
				foreach (var other in new[] { gin, hal, ivy, jo }) server.Befriend(other, me, false);
			}))
		{
			var server = game.Session.Server;
			OpenFriendScreen(game, "OnFriendApproval");
			game.WaitFor("label PlayerName: Jo");
			game.WaitFor("label FriendBadgeLabel: 4\n");
			Assert.DoesNotContain("error", game.Do("tap BannerPrefab(Clone).OnTapDenial"));
			game.Do("tap OnTapOk");
			var shown = game.WaitFor("label FriendBadgeLabel: 3\n");
			Assert.DoesNotContain("Gin", shown);
			Assert.DoesNotContain("error ", shown);
			Assert.Empty(server.Player(gin).Applying);
			Assert.Empty(server.Player(gin).Friends);

			game.Do("tap BannerPrefab(Clone).OnTapApproval");
			game.Do("tap OnTapOk");
			shown = game.WaitFor("label FriendBadgeLabel: 2\n");
			Assert.DoesNotContain("Hal", shown);
			Assert.Contains("label FriendNamberValue: 1/20", shown);
			Assert.Equal(new[] { hal }, server.Player(me).Friends.ToArray());
			Assert.Equal(new[] { me }, server.Player(hal).Friends.ToArray());

			game.Do("tap OnTapCollectiveDenial");
			game.Do("tap Button02");
			shown = WaitUntilGone(game, "Ivy");
			Assert.DoesNotContain("Jo", shown);
			Assert.DoesNotContain("StatusErrorMessage", shown);
			Assert.DoesNotContain("FriendBadgeLabel", shown);
			Assert.DoesNotContain("error ", shown);
			Assert.Empty(server.Player(ivy).Applying);
			Assert.Empty(server.Player(jo).Applying);
		}
	}

	// The invite screen: the player's id, the players invited out of the most, and the message
	// copied to the clipboard.
	[Fact]
	public void TheInviteScreenShowsTheIdAndCountAndCopiesTheMessage()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			server.AddPlayer("Kit", me);
			game.Do("tap OnTapOthersMenu");
			game.WaitForScene("MenuScene");
			game.Do("tap friendInviteMenu");
			var shown = game.WaitFor("label inviteNumLabel: [F9F16D]1[-]/10");
			Assert.Contains("label idLabel: " + me + "\n", shown);
			Assert.Contains("label messageLabel: 一緒に遊ぼう！\\n招待ID：" + me + "\\nhttps://example.com/invite\n", shown);

			game.Do("tap OnMessageCopy");
			game.WaitFor("label MessageLabel: コピーしました。");
			Assert.Equal("一緒に遊ぼう！\n招待ID：" + me + "\nhttps://example.com/invite", Clipboard(game));
		}
	}

	// The server's rules for a request, with the code's own messages: not to oneself, not to a
	// friend, and not to a player who has asked already.
	[Fact]
	public void ARequestToOneselfToAFriendOrToOneWhoAskedIsRefused()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			var lee = server.AddPlayer("Lee");
			var max = server.AddPlayer("Max");
			server.Befriend(me, lee, true);
			server.Befriend(max, me, false);
			OpenFriendScreen(game, "OnTapFriendSearch");
			game.WaitFor("input InputField");

			game.Do("type InputField " + me);
			game.Do("tap OnSearch");
			game.WaitFor("label MessageLabel: SameIdMessage");
			game.Do("tap Button01");
			foreach (var pair in new[] { Tuple.Create(lee, "FriendFellowMessage"), Tuple.Create(max, "FriendPendingMessage") })
			{
				game.Do("type InputField " + pair.Item1);
				game.Do("tap OnSearch");
				game.WaitFor("label PlayerName: ");
				game.Do("tap OnTapOk");
				game.WaitFor("label MessageLabel: " + pair.Item2);
				game.Do("tap Button01");
			}
			Assert.Empty(server.Player(me).Applying);
			Assert.Equal(new[] { me }, server.Player(max).Applying.ToArray());
		}
	}

	// The friend screen from the footer, then one of its screens.
	static void OpenFriendScreen(Game game, string screen)
	{
		game.Do("tap onTapFriend");
		game.WaitForScene("FriendScene");
		game.Do("tap " + screen);
	}

	static string WaitUntilGone(Game game, string text)
	{
		string shown;
		for (var i = 0; (shown = game.Do("show")).Contains(text); i++)
		{
			Assert.True(i < 100, "waited for '" + text + "' to go; the screen shows:\n" + shown);
			game.Session.Run(0.2);
		}
		return shown;
	}

	// What the game's clipboard holds, read in the game's application domain.
	static string Clipboard(Game game)
	{
		return (string)game.InGame(() => AppDomain.CurrentDomain.SetData("clipboard", ClipboardPlugin.Text), "clipboard");
	}
}
