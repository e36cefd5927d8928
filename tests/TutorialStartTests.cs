using System.Diagnostics;
using Xunit;

public class TutorialStartTests
{
	// The initial download after a new game: every listed bundle comes from the storage server with
	// the progress and the count shown; OK marks the download step done on the server and shows the
	// key visual, whose tap starts the prologue talk.
	[Fact]
	public void TheInitialDownloadLeadsToTheKeyVisualAndThePrologue()
	{
		using (var game = new Game())
		{
			StartNewGame(game);
			var shown = game.WaitFor("label CountLabel: ");
			Assert.Contains("/575\n", shown);
			Assert.Contains("label ProgressLabel: ", shown);

			shown = RunUntil(game, "button OKButton");
			Assert.Contains("label ProgressLabel: 100.00％", shown);
			Assert.Contains("データのダウンロードが完了しました。", shown);
			Assert.DoesNotContain("CountLabel", shown);
			Assert.DoesNotContain("error ", shown);

			game.Do("tap OKButton");
			game.WaitForScene("KeyvisualTitleScene");
			Assert.Equal("1" + new string('0', 28), Player(game)[0]);

			game.Do("tap Keyvisual");
			shown = game.WaitFor("Placeholder line 1.");
			Assert.Contains("scene TalkScene", game.Do("scenes"));
			Assert.Contains("label NameLabel: Speaker A", shown);
		}
	}

	// The prologue: a tap advances the text, skip goes on to the name input, and a good name is
	// registered on the server and in the text; the end of the talk goes on to the quest scene,
	// which shows the new player's one open story area and starts the quest tutorial's navi.
	[Fact]
	public void ThePrologueTakesTheNameAndGoesOnToTheQuestScene()
	{
		using (var game = new Game())
		{
			StartPrologue(game);
			TapUntil(game, "Placeholder line 2.");
			game.Do("tap OnTapSkip");
			game.WaitFor("input InputNameField");
			Assert.DoesNotContain("Placeholder line 4", game.Do("show"));

			game.Do("type InputNameField \" Tester \"");
			game.Do("tap OKButton");
			game.WaitFor("Placeholder line 4: welcome, Tester.");
			Assert.Equal("Tester", Player(game)[1]);
			Assert.Equal("11" + new string('0', 27), Player(game)[0]);

			TapUntil(game, "Placeholder line 5: the prologue ends.");
			// The end of the talk marks the prologue done and changes to the quest scene: the talk
			// scene gives the header back, which shows the new name.
			TapUntil(game, "label NameLabel: Tester");
			Assert.Equal("111" + new string('0', 26), Player(game)[0]);

			var shown = game.WaitFor("label Text: Placeholder navi: choose the first area.");
			Assert.Contains("scene QuestScene", game.Do("scenes"));
			Assert.Contains("label Title: 第1章　渋谷\nlabel Area: 東京都\nlabel QuestNumber: 3\n", shown);
			Assert.DoesNotContain("原宿", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The name rules: one character is refused by the dialog itself, and a name of symbols by the
	// server (90101) with the code's own message; neither reaches the player's name.
	[Fact]
	public void ANameOfOneCharacterOrOfSymbolsIsRefused()
	{
		using (var game = new Game())
		{
			StartPrologue(game);
			game.Do("tap OnTapSkip");
			game.WaitFor("input InputNameField");

			game.Do("type InputNameField A");
			game.Do("tap OKButton");
			game.WaitFor("2文字以上で入力してください。");
			Assert.Contains("input InputNameField: A\n", game.Do("show"));

			game.Do("type InputNameField !!??");
			game.Do("tap OKButton");
			game.WaitFor("不正な文字が含まれています。");
			game.Do("tap Button01");
			game.WaitFor("input InputNameField: \n");
			Assert.Equal(string.Empty, Player(game)[1]);
			Assert.Equal("1" + new string('0', 28), Player(game)[0]);
		}
	}

	static void StartNewGame(Game game)
	{
		game.WaitFor("一部端末では");
		game.Do("tap Button01");
		game.WaitFor("利用規約");
		game.Do("tap Button02");
		game.WaitFor("button NewGameButton");
		game.Do("tap NewGameButton");
		game.WaitForScene("InitialDownloadScene");
	}

	internal static void StartPrologue(Game game)
	{
		StartNewGame(game);
		RunUntil(game, "button OKButton");
		game.Do("tap OKButton");
		game.WaitForScene("KeyvisualTitleScene");
		game.Do("tap Keyvisual");
		game.WaitFor("Placeholder line 1.");
	}

	// Taps the message area as a reader does until `show` holds the text: a tap while a line is
	// still being typed only completes it, the next one goes on.
	internal static void TapUntil(Game game, string text)
	{
		for (int i = 0; i < 10 && !game.Do("show").Contains(text); i++)
		{
			game.Do("tap OnTapMessageArea");
			game.Session.Run(0.3);
		}
		game.WaitFor(text);
	}

	// Runs frames as fast as they come until `show` holds the text: the download waits half a
	// second of game time a bundle, which would take over a minute at the host's frame rate.
	internal static string RunUntil(Game game, string text, double seconds = 60)
	{
		var clock = Stopwatch.StartNew();
		string shown;
		while (!(shown = game.Do("show")).Contains(text))
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "waited for '" + text + "'; the screen shows:\n" + shown);
			Assert.DoesNotContain("error ", shown);
			for (int i = 0; i < 30; i++) game.Session.RunFrame();
		}
		return shown;
	}

	// The server's view of the only player: tutorial status, name, card count, device id.
	static string[] Player(Game game)
	{
		return game.Session.Server.PlayerSummary(game.Session.Server.PlayerIds()[0]);
	}
}
