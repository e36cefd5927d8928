using System.Linq;
using Xunit;

public class PresentTests
{
	// The present box from the home screen: the day's login bonus and the presents given, one
	// received and then all, each with the received dialog listing what came in, the header and the
	// server's player changed; the history lists them.
	[Fact]
	public void PresentsAreReceivedOneByOneOrAllAtOnce()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			server.GivePresent(me, 1, 0, 30);
			server.GivePresent(me, 4, 501001, 2);
			server.GivePresent(me, 3, 101001102, 1);
			game.Do("tap OnTapPresentBox");
			var shown = game.WaitFor("label itemNum: Yuichiro  Ｘ1");
			Assert.Contains("label title: ログインボーナス\nlabel itemNum: ゴールド  Ｘ1000\n", shown);
			Assert.Contains("label itemNum: 鬼呪石  Ｘ30\n", shown);
			Assert.Contains("label itemNum: 回復薬  Ｘ2\n", shown);

			game.Do("tap columnPrefab(Clone).OnClickReceive");
			shown = game.WaitFor("label num: 1000G");
			Assert.Contains("label label: ゴールド\n", shown);
			Assert.Contains("label GoldLabel: 11000\n", shown);
			Assert.DoesNotContain("ゴールド  Ｘ1000", shown);
			Assert.Equal(11000, server.Player(me).Gold);

			game.Do("tap receivedDialogPrefab.OnClose");
			game.Do("tap OnTapReceiveAll");
			shown = game.WaitFor("label num: 30個");
			Assert.Contains("label label: カード\nlabel num: 1体\nlabel label: 鬼呪石\nlabel num: 30個\nlabel label: 回復薬\nlabel num: 2個\n", shown);
			Assert.Contains("label StonesLabel: 80\n", shown);
			Assert.DoesNotContain("label limit:", shown);
			Assert.DoesNotContain("error ", shown);
			var player = server.Player(me);
			Assert.Equal(80, player.Stones);
			Assert.Equal(2, player.Items[501001]);
			Assert.Equal(4, player.Cards.Count);
			Assert.Equal(101001102, player.Cards.Values.Last().MasterCardId);

			game.Do("tap receivedDialogPrefab.OnClose");
			game.Do("tap OnTapHistoryTab");
			shown = game.Do("show");
			Assert.Equal(4, shown.Split('\n').Count(line => line == "label buttonLabel: 確認"));
		}
	}

	// Cards past the card box's room: receiving the present alone opens the card box dialog with
	// the number over, and receiving all leaves it in the box with the dialog's notice.
	[Fact]
	public void CardsPastTheCardBoxStayInTheBox()
	{
		using (var game = Game.AtHome())
		{
			var server = game.Session.Server;
			var me = server.PlayerIds()[0];
			server.GivePresent(me, 3, 101001102, 99);
			game.Do("tap OnTapPresentBox");
			game.WaitFor("label itemNum: Yuichiro  Ｘ99");

			// All: the login bonus's gold comes in, the cards stay.
			game.Do("tap OnTapReceiveAll");
			var shown = game.WaitFor("label num: 1000G");
			Assert.Contains("label messagePrefab(Clone): \t所持上限を超えたため、\\n一部受け取れませんでした。\n", shown);
			Assert.Contains("label itemNum: Yuichiro  Ｘ99\n", shown);
			game.Do("tap receivedDialogPrefab.OnClose");

			game.Do("tap columnPrefab(Clone).OnClickReceive");
			Assert.Contains("dialog characterOverDialogPrefab", game.Do("scenes"));
			Assert.Contains("label text: 2\n", game.Do("show"));
			var player = server.Player(me);
			Assert.Equal(3, player.Cards.Count);
			Assert.Null(player.Presents.Single(present => present.Category == 3).ReceiveDate);
		}
	}
}
