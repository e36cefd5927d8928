using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class CharacterTests
{
	const int Kimizuki = 101003101, Mitsuba = 101002201, Yuichiro = 101001102, Yoichi = 101004101;

	// A player whose tutorial is all done, given cards (and card exp, items) by prepare before it
	// logs in, on the home screen. The starter cards 1 (Kimizuki), 2 (Yoichi) and 3 (Shinoa) are
	// the first party's; given cards follow from id 4.
	static Game Start(Action<GameServer.Server, string> prepare = null, string data = null)
	{
		data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Game.NewPlayer(data, GameServer.PlayerState.TutorialFlagCount, prepare);
		// The first login of the day shows the login bonus.
		var game = LogIn(data);
		game.WaitFor("label DayLabel");
		game.Do("tap OnTapCloseButton");
		WaitUntil(game, "show", x => !x.Contains("DayLabel"));
		return game;
	}

	static Game LogIn(string data)
	{
		var game = new Game(data: data);
		game.WaitFor("button GameStart");
		game.Do("tap GameStart");
		game.WaitForScene("MypageScene");
		game.WaitFor("button CharacterButton");
		return game;
	}

	static string Cards(Game game)
	{
		var server = game.Session.Server;
		return server.CharacterCardSummary(server.PlayerIds()[0]);
	}

	// Taps and waits for the scene and a text of it.
	static string Enter(Game game, string tap, string scene, string text)
	{
		game.Do("tap " + tap);
		game.WaitForScene(scene);
		return game.WaitFor(text);
	}

	// Runs frames until what the command (show, scenes) answers passes the check; fails after 30 s with it.
	static string WaitUntil(Game game, string command, Func<string, bool> check)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		string shown;
		while (!check(shown = game.Do(command)))
		{
			Assert.True(clock.Elapsed.TotalSeconds < 30, "the screen shows:\n" + shown);
			game.Session.Run(0.2);
		}
		return shown;
	}

	static int Count(string shown, string line)
	{
		return Regex.Matches(shown, Regex.Escape(line) + "\n").Count;
	}

	// The footer's character button opens the character menu; each of its buttons opens its
	// screen, whose back comes to the menu, and the menu's back goes home.
	[Fact]
	public void TheMenuOpensEachCharacterScreenAndGoesBackHome()
	{
		using (var game = Start())
		{
			var shown = Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
			foreach (var button in new[] { "PartyEditButton", "GrowthButton", "LimitBreakButton", "SellButton" }) Assert.Contains("button " + button + "\n", shown);
			Enter(game, "OnTapList", "CharacterListScene", "label SortButtonLabel");
			Enter(game, "OnTapBack", "CharacterMenuScene", "button ListButton");
			Enter(game, "OnTapGrow", "CharacterGrowSelectScene", "label CardExpLabel");
			Enter(game, "OnTapBack", "CharacterMenuScene", "button ListButton");
			Enter(game, "OnTapSell", "CharacterSellScene", "label SelectionLabel: 0/10");
			Enter(game, "OnTapBack", "CharacterMenuScene", "button ListButton");
			Enter(game, "OnTapLimitBreak", "LimitBreakSelectBaseScene", "label SortLabel");
			Enter(game, "OnTapBack", "CharacterMenuScene", "button ListButton");
			game.Do("tap OnTapBack");
			game.WaitForScene("MypageScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The list shows every card with its markers; the sort dialog orders it by rarity, which is
	// kept for the next start; the detail dialog of a card locks it on the server and shows its
	// spec and skill tabs.
	[Fact]
	public void TheListSortsAndKeepsItsOrderAndTheDetailLocksACard()
	{
		var data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		try
		{
			using (var game = Start((server, id) =>
			{
				server.GiveCharacterCard(id, Kimizuki);
				server.GiveCharacterCard(id, Mitsuba);
				server.GiveCharacterCard(id, Yuichiro, locked: true);
			}, data))
			{
				Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
				var shown = Enter(game, "OnTapList", "CharacterListScene", "label SortButtonLabel: 入手順");
				Assert.Equal(6, Count(shown, "label LevelLabel: Lv.1"));
				Assert.Equal(3, Count(shown, "sprite PartyIcon: party_icon"));
				Assert.Equal(6, Count(shown, "sprite NewIcon: new_icon"));
				Assert.Equal(1, Count(shown, "sprite LockIcon: lock_icon"));

				// The party comes first, then the order of getting: card 4.
				game.Do("tap \"Card 0003.OnClick\"");
				shown = game.WaitFor("label NameLabel: Kimizuki");
				Assert.Contains("button UnlockButton\n", shown);
				game.Do("tap UnlockButton");
				shown = game.WaitFor("button LockButton\n");
				Assert.Contains("4:101003101:1/30:0:1:locked", Cards(game));

				game.Do("tap SkillButton");
				shown = game.WaitFor("label Skill0Text: 敵1体に大ダメージ");
				Assert.DoesNotContain("HPLabel", shown);
				game.Do("tap SpecButton");
				shown = game.WaitFor("label HPLabel: 1200");
				Assert.Contains("label AttackLabel: 120\n", shown);
				Assert.DoesNotContain("Skill0Text", shown);
				Assert.DoesNotContain("error ", shown);
				// The description tab puts the card's SD figure on its stand.
				game.Do("tap DescriptionButton");
				game.WaitFor("label Profile: 年齢　　16歳");
				game.Do("wait 1");
				shown = game.Do("show");
				Assert.DoesNotContain("エラーが発生しました", shown);
				Assert.DoesNotContain("error ", shown);
				game.Do("back");
				WaitUntil(game, "show", x => Count(x, "sprite LockIcon: lock_icon") == 2);

				game.Do("tap OnTapSortButton");
				game.Do("tap OnTapSortButton Rarity");
				game.WaitFor("label SortButtonLabel: レアリティ");
				game.Do("tap \"Card 0003.OnClick\"");
				game.WaitFor("label NameLabel: Yuichiro");
			}
			using (var game = LogIn(data))
			{
				Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
				Enter(game, "OnTapList", "CharacterListScene", "label SortButtonLabel: レアリティ");
				game.Do("tap \"Card 0004.OnClick\"");
				var shown = game.WaitFor("label NameLabel: Mitsuba");
				Assert.DoesNotContain("error ", shown);
			}
		}
		finally
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}

	// Holding the growth meter raises the card's level as far as the player's card exp goes; the
	// release sends CardGrowth, and the card and the player's card exp change on the server and
	// on the screen, with the level-up dialog (and no error dialog over the screen).
	[Fact]
	public void HoldingTheMeterGrowsACard()
	{
		using (var game = Start((server, id) => server.GiveCharacterExpAndItem(id, 300, 501001, 0)))
		{
			Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
			Enter(game, "OnTapGrow", "CharacterGrowSelectScene", "label CardExpLabel: 300");
			Enter(game, "\"Card 0000.OnClick\"", "CharacterGrowScene", "label cardLevel: 1/30");
			game.Do("press meterButton");
			game.Do("wait 4");
			game.Do("release meterButton");
			// 300 exp reach level 3 (250 exp) of the card's exp pattern.
			var shown = game.WaitFor("label newLevel: [FFF000]3[-]\n");
			Assert.Contains("label cardLevel: 3/30\n", shown);
			Assert.Contains("label cardExp: 50\n", shown);
			Assert.Contains("dialog levelupDialog\n", game.Do("scenes"));
			Assert.Contains("1:101003101:3/30:250:1", Cards(game));
			Assert.Contains("card_exp 50", Cards(game));
			Assert.DoesNotContain("error ", shown);
			Assert.DoesNotContain("エラーが発生しました", shown);
		}
	}

	// Growth's limits: a card at its max level is refused in the selection; growing a card to its
	// max level stops the meter, sends CardGrowth and shows the max-level dialog, whose close goes
	// back to the selection.
	[Fact]
	public void AMaxLevelCardIsRefusedAndGrowingToTheMaxShowsTheMaxLevelDialog()
	{
		using (var game = Start((server, id) =>
		{
			server.GiveCharacterCard(id, Yoichi, 29);
			server.GiveCharacterCard(id, Kimizuki, 30);
			server.GiveCharacterExpAndItem(id, 2000, 501001, 0);
		}))
		{
			Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
			var shown = Enter(game, "OnTapGrow", "CharacterGrowSelectScene", "label CardExpLabel: 2000");
			Assert.Equal(1, Count(shown, "sprite Overlay: levelmax_icon"));
			game.Do("tap \"Card 0004.OnClick\"");
			game.Do("wait 2");
			Assert.Contains("scene CharacterGrowSelectScene\n", game.Do("scenes"));

			Enter(game, "\"Card 0003.OnClick\"", "CharacterGrowScene", "label cardLevel: 29/30");
			game.Do("press meterButton");
			WaitUntil(game, "scenes", x => x.Contains("dialog maxLevelDialog\n"));
			game.Do("release meterButton");
			shown = game.WaitFor("label cardLevel: 30/30");
			Assert.Contains("label newLevel: [FFF000]30[-]\n", shown);
			Assert.Contains("4:101004101:30/30:23200:1", Cards(game));
			Assert.Contains("card_exp 500", Cards(game));

			game.Do("tap OnYes");
			game.WaitForScene("CharacterGrowSelectScene");
			shown = WaitUntil(game, "show", x => Count(x, "sprite Overlay: levelmax_icon") == 2);
			Assert.Contains("label CardExpLabel: 500\n", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// Sale: nothing chosen gets the code's message; party members and locked cards can't be
	// chosen; a rare card asks again; the sale removes the cards, pays their price and shows them.
	[Fact]
	public void SellingCardsPaysGoldAndShowsWhatWasSold()
	{
		using (var game = Start((server, id) =>
		{
			server.GiveCharacterCard(id, Kimizuki, 3);
			server.GiveCharacterCard(id, Yuichiro);
			server.GiveCharacterCard(id, Mitsuba, locked: true);
		}))
		{
			Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
			Enter(game, "OnTapSell", "CharacterSellScene", "label SelectionLabel: 0/10");
			game.Do("tap OnTapOK");
			game.WaitFor("label MessageLabel: キャラクターが選択されていません。");
			game.Do("tap Button01");

			// Party member (card 1) and the locked card 6 stay unchosen.
			foreach (var card in new[] { "Card 0000", "Card 0005", "Card 0003", "Card 0004" }) game.Do("tap \"" + card + ".OnClick\"");
			// Kimizuki at level 3: 100 + 10 * 2; Yuichiro: 300.
			var shown = game.WaitFor("label SelectionLabel: 2/10");
			Assert.Contains("label GoldLabel: 420\n", shown);
			game.Do("tap OnTapOK");
			game.WaitFor("除隊金    [fff948]420[-]ゴールド");
			game.Do("tap Button02");
			WaitUntil(game, "scenes", x => x.Contains("dialog RareSellDialogPrefab\n"));
			game.Do("tap OnTapYes");
			game.WaitForScene("CharacterSellResultScene");
			shown = game.WaitFor("label GoldLabel: 10420");
			Assert.Contains("label GoldLabel: 420\n", shown);
			Assert.Contains("sprite Rarity: thumbnail_sr_hi\n", shown);
			Assert.Contains("sprite Rarity: thumbnail_n_hi\n", shown);
			var cards = Cards(game);
			Assert.DoesNotContain("4:", cards);
			Assert.DoesNotContain("5:", cards);
			Assert.Contains("6:101002201", cards);
			Assert.Contains("gold 10420", cards);

			shown = Enter(game, "OnTapOK", "CharacterSellScene", "label SelectionLabel: 0/10");
			Assert.Equal(4, Count(shown, "label LevelLabel: Lv.1"));
			Assert.DoesNotContain("error ", shown);
		}
	}

	// Limit break: a base card and a material of the same card cost the master table's gold; the
	// movie shows the raised max level, and the way back leads to the base selection, where the
	// card is at its limit.
	[Fact]
	public void ALimitBreakRaisesTheMaxLevelAndUsesTheMaterial()
	{
		using (var game = Start((server, id) => server.GiveCharacterCard(id, Kimizuki)))
		{
			Enter(game, "OnTapCharacter", "CharacterMenuScene", "button ListButton");
			Enter(game, "OnTapLimitBreak", "LimitBreakSelectBaseScene", "label SortLabel");
			Enter(game, "\"Card 0000.OnClick\"", "LimitBreakScene", "label NameLabel: Kimizuki");
			Enter(game, "OnTapAdd", "LimitBreakSelectFeedScene", "label SelectionCountLabel: 0/5");
			game.Do("tap \"Card 0003.OnClick\"");
			game.WaitFor("label SelectionCountLabel: 1/5");
			var shown = Enter(game, "OnTapOK", "LimitBreakScene", "label GoldLabel: 5,000");
			game.Do("tap OnTapOK");
			game.WaitForScene("LimitBreakMovieScene");
			shown = game.WaitFor("label AfterLevel: 1/40");
			Assert.Contains("label BeforeLevel: 最大Lv.1/30\n", shown);
			Assert.Contains("1:101003101:1/40", Cards(game));
			Assert.DoesNotContain("4:", Cards(game));
			Assert.Contains("gold 5000", Cards(game));

			game.Do("tap OnTapScreen");
			game.Do("wait 1");
			game.Do("tap OnTapScreen");
			game.WaitForScene("LimitBreakScene");
			shown = Enter(game, "OnTapBack", "LimitBreakSelectBaseScene", "sprite Overlay: max_icon");
			Assert.Contains("label GoldLabel: 5000\n", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The records: the collection counts the cards held and opens an owned one's detail; the grade
	// table and the player's grade; the player's items.
	[Fact]
	public void TheRecordsShowTheCollectionTheGradesAndTheItems()
	{
		using (var game = Start((server, id) => server.GiveCharacterExpAndItem(id, 0, 501002, 3)))
		{
			game.Do("tap OnTapRecordMenu");
			game.WaitForScene("RecordMenuScene");
			var shown = Enter(game, "OnTapCollection", "CollectionScene", "label countLabel: 3/5");
			Assert.Contains("label collectionId: 0005\n", shown);
			// Entry 1 (Yuichiro) is missing; entry 3 (Kimizuki) is held.
			game.Do("tap \"Card 0000.OnClick\"");
			game.Do("tap \"Card 0002.OnClick\"");
			shown = game.WaitFor("label NameLabel: Kimizuki");
			Assert.DoesNotContain("Yuichiro", shown);
			game.Do("back");
			game.Do("wait 1");
			game.Do("back");
			game.WaitForScene("RecordMenuScene");

			shown = Enter(game, "OnTapGrade", "GradeScene", "label nextLabel: 100");
			Assert.Contains("label gradeLabel: 上等兵\nlabel point: 300\nlabel bonus: 部隊コスト[FFFF62]10[-]アップ\n", shown);
			Assert.Contains("label pointLabel: 0\n", shown);
			game.Do("tap OnTapBack");
			game.WaitForScene("RecordMenuScene");

			shown = Enter(game, "OnTapItem", "ItemListScene", "label Name: 強化薬\nlabel Count: ×3\n");
			Assert.Contains("label Name: 回復薬\nlabel Count: ×0\n", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}
}
