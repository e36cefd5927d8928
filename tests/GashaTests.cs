using System.Linq;
using Xunit;

// The gasha from the home screen: the list of gashas, a draw with its movie and the list of the
// cards drawn, the shortage path, the prize list and the box gasha's refill, against the
// stand-in server.
public class GashaTests
{
	static Game AtGasha(int stones, int medal)
	{
		var game = Game.AtHome();
		game.Session.Server.SetWallet(game.Session.Server.PlayerIds()[0], stones, medal);
		game.Do("tap OnTapGasha");
		game.WaitForScene("GashaScene");
		return game;
	}

	static int[] Wallet(Game game)
	{
		return game.Session.Server.Wallet(game.Session.Server.PlayerIds()[0]);
	}

	// Draws with the first draw button on screen and skips the movie to the list of cards drawn.
	static string Draw(Game game)
	{
		game.Do("tap Texture");
		game.WaitFor("button Button02");
		game.Do("tap Button02");
		game.WaitForScene("GashaMovieScene");
		var shown = game.WaitFor("label NameLabel");
		game.Do("tap OnTapSkip");
		game.WaitForScene("GashaGetCardListScene");
		return shown;
	}

	[Fact]
	public void DrawSpendsStonesAndAddsTheCard()
	{
		using (var game = AtGasha(50, 0))
		{
			var shown = game.WaitFor("label CostLabel: ×5");
			Assert.Contains("label CostLabel: ×50", shown);
			Assert.Contains("label CostName: 鬼呪石", shown);
			Assert.Contains("label TermLabel: 2015/1/1 0:00～2099/12/31 0:00", shown);

			game.Do("tap Texture");
			Assert.Contains("所持鬼呪石 50個", game.WaitFor("button Button02"));
			game.Do("tap Button02");
			game.WaitForScene("GashaMovieScene");
			Assert.Contains("label NameLabel: ", game.WaitFor("label NameLabel"));
			Assert.Equal(new[] { 45, 0, 4, 1 }, Wallet(game));
			game.Do("tap OnTapScreen");
			game.WaitForScene("GashaGetCardListScene");
			Assert.Contains("label LevelLabel: Lv.1", game.Do("show"));

			game.Do("tap BackButton");
			game.WaitForScene("GashaScene");
			shown = game.WaitFor("label StonesLabel: 45");
			Assert.DoesNotContain("error ", shown);

			// The drawn card is one of the player's cards: the member list holds four.
			game.Do("tap OnTapCharacter");
			game.WaitForScene("CharacterMenuScene");
			game.Do("tap OnTapEditParty");
			game.WaitForScene("PartyEditScene");
			game.Do("tap OnTapMember 4");
			game.WaitForScene("PartyMemberSelectScene");
			Assert.Equal(4, game.Do("show").Split('\n').Count(line => line == "label LevelLabel: Lv.1"));
		}
	}

	[Fact]
	public void TooFewStonesShowTheShortage()
	{
		using (var game = AtGasha(3, 0))
		{
			game.WaitFor("label CostLabel: ×5");
			game.Do("tap Texture");
			var shown = game.WaitFor("鬼呪石が足りません。");
			Assert.Contains("label Button02: 鬼呪石を購入する", shown);
			Assert.DoesNotContain("GashaMovieScene", game.Do("scenes"));
			Assert.Equal(3, Wallet(game)[0]);
		}
	}

	[Fact]
	public void ElevenDrawIntoAFullCardBoxGoesToThePresentBox()
	{
		using (var game = AtGasha(100, 0))
		{
			game.Session.Server.SetCardCapacity(game.Session.Server.PlayerIds()[0], 5);
			game.WaitFor("label CostLabel: ×50");
			game.Do("tap GashaButton_102.Texture");
			Assert.Contains("※キャラクターBOX所持上限を超えた場合、", game.WaitFor("button Button02"));
			game.Do("tap Button02");
			game.WaitForScene("GashaMovieScene");
			game.WaitFor("label NameLabel");
			game.Do("tap OnTapSkip");
			game.WaitForScene("GashaGetCardListScene");
			Assert.Equal(11, game.Do("show").Split('\n').Count(line => line == "label LevelLabel: Lv.1"));
			// Two cards fill the box; the other nine wait in the present box beside the login bonus.
			Assert.Equal(new[] { 50, 0, 5, 10 }, Wallet(game));
		}
	}

	[Fact]
	public void PrizeListAndTheBoxGashaRefill()
	{
		using (var game = AtGasha(0, 500))
		{
			game.WaitFor("label CostLabel: ×5");
			game.Do("tap CharaListButton");
			Assert.Contains("/Gasha/prize/1.html", game.WaitFor("webview "));
			game.Do("back");

			// The medal box holds five cards; each draw takes one out of it.
			game.Do("tap ArrowRight");
			game.WaitFor("label StockLabel: 5");
			// Of the five, the two cards the player did not own are shown as new.
			var news = 0;
			for (var i = 0; i < 5; i++)
			{
				if (Draw(game).Contains("label NewLabel: NEW")) news++;
				game.Do("tap BackButton");
				game.WaitForScene("GashaScene");
			}
			Assert.Equal(2, news);
			Assert.Equal(new[] { 0, 0, 8, 1 }, Wallet(game));
			// Shown again, the empty box is refilled and the player told so.
			var shown = game.WaitFor("リセットされました。");
			Assert.Contains("label CaptionLabel: メダル招集", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}
}
