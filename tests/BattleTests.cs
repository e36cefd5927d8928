using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class BattleTests
{
	// BeginBattle: the server answers with the stage of the quest and its enemies and takes the
	// quest's AP; the scene is set up from what the context built, and its menu shows the stage's
	// win condition (way and enemy count from the server) and the quest's AP.
	[Fact]
	public void BeginBattleSetsUpTheStageFromTheServer()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game, 2);
			Assert.Equal(1010101, Battle(game)[0]);
			var shown = RunUntil(game, "label MaxLabel: 100\n");
			Assert.Contains("button MenuButton\n", shown);
			Assert.DoesNotContain("error ", shown);

			game.Do("tap OnClickBattleStartTap");
			shown = RunUntil(game, "label NameLabel: 吸血鬼兵");
			game.Do("tap OnClickMenuButton");
			shown = RunUntil(game, "label VictoryNecessary: ");
			Assert.Contains("label VictoryNecessary: 60m進行される前に、敵を1体倒せ！\n", shown);
			Assert.Contains("label ApCost: 5\n", shown);
			Assert.Contains("label QuestName: 渋谷 1\n", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// The menu pauses the battle and its back button resumes it; retire asks first, then sends
	// RetireBattle (the server ends the battle and takes the stage's grade points) and goes back
	// to the quest screen.
	[Fact]
	public void TheMenuPausesAndRetireEndsTheBattle()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game, 1);
			game.WaitFor("button MenuButton");
			game.Do("tap OnClickBattleStartTap");
			RunUntil(game, "label NameLabel: 吸血鬼兵");

			game.Do("tap OnClickMenuButton");
			RunUntil(game, "label QuestName: 渋谷 2");
			game.Do("tap OnClickBackToBattleButton");
			Run(game, 1);
			Assert.DoesNotContain("QuestName", game.Do("show"));

			game.Do("tap OnClickMenuButton");
			RunUntil(game, "label QuestName: 渋谷 2");
			game.Do("tap OnClickRetirementButton");
			var shown = RunUntil(game, "label CaptionLabel: リタイアしますか？");
			Assert.Contains("階級ポイント[ff0000]10[-]", shown);
			Assert.Equal(1010102, Battle(game)[0]);

			game.Do("tap Button02");
			shown = RunUntil(game, "階級ポイント　[FF0000]10pt[-]");
			Assert.Equal(0, Battle(game)[0]);
			game.Do("tap Button01");
			game.WaitForScene("QuestScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The speed button cycles the play speed (normal, fast, very fast, normal), showing the button
	// of the speed; the speed chosen is kept and read back when the next battle starts.
	[Fact]
	public void TheChosenSpeedIsReadBackInTheNextBattle()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game, 2);
			Assert.Contains("button SpeedButton1\n", RunUntil(game, "label MaxLabel: 100\n"));
			game.Do("tap OnClickChangeSpeedButton");
			var shown = game.Do("show");
			Assert.Contains("button SpeedButton2\n", shown);
			game.Do("tap OnClickChangeSpeedButton");
			game.Do("tap OnClickChangeSpeedButton");
			game.Do("tap OnClickChangeSpeedButton");
			shown = game.Do("show");
			Assert.Contains("button SpeedButton2\n", shown);
			Assert.DoesNotContain("button SpeedButton1\n", shown);

			game.Do("tap OnClickBattleStartTap");
			RunUntil(game, "label NameLabel: 吸血鬼兵");
			game.Do("tap OnClickMenuButton");
			RunUntil(game, "label QuestName: 渋谷 1");
			game.Do("tap OnClickRetirementButton");
			RunUntil(game, "label CaptionLabel: リタイアしますか？");
			game.Do("tap Button02");
			game.WaitForScene("QuestScene");

			ToBattle(game, 1);
			shown = RunUntil(game, "label MaxLabel: 100\n");
			Assert.Contains("button SpeedButton2\n", shown);
			Assert.DoesNotContain("button SpeedButton1\n", shown);
		}
	}

	// A win: two characters sent onto the field beat the stage's two enemies, the second coming on
	// once the first is beaten; the battle ends on the server through EndBattle (the quest cleared,
	// the enemies' gold, the stage's exp, grade points and drops given) and the result flow shows
	// the player's rank before the battle, fills the exp gauge past the next rank up to the total,
	// then counts the gold up to the server's total beside the dropped card (an SR) and items (2);
	// the supporter, no friend, is offered a friend request, which reaches that player; its OK
	// leads back to the quest screen. The card is in the card box, the items in the item list and
	// the grade points in the grade table.
	[Fact]
	public void SendingCharactersWinsTheBattle()
	{
		using (var game = Game.AtHome((server, id) => { server.AddPlayer("グレン"); server.SetExp(id, 80); }))
		{
			ToBattle(game, 1, "グレン");
			RunUntil(game, "button MenuButton");
			game.Do("tap OnClickBattleStartTap");
			Run(game, 8);
			Sortie(game, 0, 3);
			Sortie(game, 1, 2);
			var shown = RunUntil(game, "label PlayerLevel1: Rank.1\n");
			Assert.Contains("label PartyCost1: 30\n", shown);
			Assert.Contains("label Ap1: 20\n", shown);
			Assert.Equal(0, Battle(game)[0]);
			// The gauge, untouched, passes rank 2 (100) and stops at the total, 80 + 50 = 130.
			RunUntil(game, "label PlayerLevel2: Rank.2\n");
			Run(game, 3);
			Assert.Contains("label PlayerToNextLevelLabel: 170\n", game.Do("show"));

			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!(shown = game.Do("show")).Contains("label TotalGoldLabel: 10200\n"))
			{
				Assert.True(clock.Elapsed.TotalSeconds < 60, "the screen shows:\n" + shown);
				game.Do("tap OnClickOkButton");
				Run(game, 1);
			}
			Assert.Contains("label GradeNameLabel: 二等兵\n", shown);
			Assert.Contains("sprite GradeIconSprite: rank_icon_01\n", shown);
			Assert.Contains("sprite Rarity: thumbnail_sr_hi\n", shown);
			Assert.Contains("label NumLabel(Clone): 2\n", shown);
			Assert.DoesNotContain("error ", shown);
			game.Do("tap OnClickOkButton");
			shown = RunUntil(game, "label SuppoterName: グレン\n");
			Assert.Contains("label SuppoterLevel: Lv.1\n", shown);
			Assert.Contains("label SpecialSkillName: 斬撃\n", shown);
			game.Do("tap OnClickInviteButton");
			RunUntil(game, "label CaptionLabel: ApplicationCompletionCaption\n");
			game.Do("tap Button01");
			RunUntilScene(game, "QuestScene");
			Assert.Contains("label GoldLabel: 10200\n", game.Do("show"));
			var server = game.Session.Server;
			var players = server.PlayerIds().OrderBy(x => int.Parse(x)).ToArray();
			Assert.Equal(new[] { players[1] }, server.Player(players[0]).Applying);

			game.Do("tap OnTapCharacter");
			game.WaitFor("button ListButton");
			game.Do("tap OnTapList");
			shown = game.WaitFor("label SortButtonLabel");
			Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(shown, "label LevelLabel: Lv.1\n").Count);
			game.Do("tap OnTapMypage");
			game.WaitForScene("MypageScene");
			game.Do("tap OnTapRecordMenu");
			game.WaitForScene("RecordMenuScene");
			game.Do("tap OnTapItem");
			game.WaitFor("label Name: 回復薬\nlabel Count: ×2\n");
			game.Do("tap OnTapBack");
			game.WaitForScene("RecordMenuScene");
			game.Do("tap OnTapGrade");
			shown = game.WaitFor("label pointLabel: ");
			Assert.Contains("label pointLabel: 20\n", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// A loss: with no character sent, the enemy walks the whole way; the battle is lost and the
	// continue screen opens, and giving up there retires the battle.
	[Fact]
	public void TheEnemyAtTheGoalLosesTheBattle()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game, 2);
			RunUntil(game, "button MenuButton");
			game.Do("tap OnClickBattleStartTap");
			var shown = RunUntil(game, "button ContinueButton", 120);
			Assert.Contains("button EliminatedBattleButton\n", shown);
			Assert.Contains("label QuestName: 渋谷 1\n", shown);
			Assert.Equal(1010101, Battle(game)[0]);

			game.Do("tap EliminatedBattleButton");
			RunUntil(game, "label CaptionLabel: リタイアしますか？");
			game.Do("tap Button02");
			RunUntilScene(game, "QuestScene");
			Assert.Equal(0, Battle(game)[0]);
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The play on the field, read from the HUD: a character sent out shows its strengthening cost
	// (MstCardInfo's sortie costs) and back off the field its sortie cost; the summon power goes up
	// a level for its cost, raising the summon points' maximum; taps on a field character's panel
	// raise its strength level by level, and at level 5 fire its special skill, which spends the
	// points and starts it over; the skill chain spends the full unison gauge and its attack ends;
	// the field turns a place on.
	[Fact]
	public void ThePlayOnTheFieldFollowsTheRules()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game, 0);
			RunUntil(game, "label MaxLabel: 100\n");
			game.Do("tap OnClickBattleStartTap");
			Run(game, 8);
			Sortie(game, 0, 3);
			Sortie(game, 1, 2);
			Run(game, 1);
			var shown = game.Do("show");
			Assert.Contains("label 0_CostLabel: 12\n", shown);
			Assert.Contains("label 1_CostLabel: 12\n", shown);
			Assert.Contains("label 2_CostLabel: 10\n", shown);

			game.Do("tap 1_CharacterInfoPanel.OnDragStart");
			game.Do("tap 1_CharacterInfoPanel.OnDrag 0,200");
			game.Do("tap 1_CharacterInfoPanel.OnDragEnd");
			Run(game, 1);
			Assert.Contains("label 1_CostLabel: 10\n", game.Do("show"));

			game.Do("tap OnClickSummonPowerButton");
			shown = game.Do("show");
			Assert.Contains("label MaxLabel: 200\n", shown);
			Assert.Contains("label LvLabel: 2\nlabel CostLabel: 20\n", shown);

			game.Do("tap 0_CharacterInfoPanel");
			Assert.Contains("label 0_CostLabel: 14\n", game.Do("show"));
			for (int i = 0; i < 4; i++) game.Do("tap 0_CharacterInfoPanel");
			Assert.Contains("label 0_CostLabel: 20\n", game.Do("show"));
			game.Do("tap 0_CharacterInfoPanel");
			Run(game, 2);
			Assert.Contains("label 0_CostLabel: 12\n", game.Do("show"));

			game.Do("tap SkillChainButton");
			Run(game, 1);
			shown = game.Do("show");
			var unison = int.Parse(System.Text.RegularExpressions.Regex.Match(shown, "button SkillChainButton\nlabel CurrentLabel: (\\d+)\nlabel MaxLabel: 100\n").Groups[1].Value);
			Assert.InRange(unison, 0, 20);
			Assert.DoesNotContain("error ", shown);

			// The chain's attack ends and the field turns a place on (a flick on it): the character's
			// place (3, unless the enemy's shuffle attack moved it), where panel 2 can't go, is free
			// after it.
			Run(game, 1);
			var place = FirstCharactersPlace(game);
			Sortie(game, 2, place);
			Assert.Contains("label 2_CostLabel: 10\n", game.Do("show"));
			game.Do("tap RotateFieldInfo 1");
			Run(game, 1);
			Sortie(game, 2, place);
			Run(game, 1);
			shown = game.Do("show");
			Assert.Contains("label 2_CostLabel: 12\n", shown);
			Assert.DoesNotContain("error ", shown);
		}
	}

	// Continuing a lost battle spends a stone (ExchangeStone) and sends the enemy back to the start
	// of the way: the continue screen closes and the battle goes on, with the whole way left.
	[Fact]
	public void ContinuingALostBattleSpendsAStone()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game, 2);
			RunUntil(game, "button MenuButton");
			game.Do("tap OnClickBattleStartTap");
			RunUntil(game, "button ContinueButton", 120);
			Assert.Equal(50, Battle(game)[2]);

			game.Do("tap ContinueButton");
			Run(game, 3);
			var shown = game.Do("show");
			Assert.DoesNotContain("button ContinueButton", shown);
			var rest = int.Parse(System.Text.RegularExpressions.Regex.Match(shown, "label RestDistanceLabel: (\\d+)\n").Groups[1].Value);
			Assert.InRange(rest, 55, 60);
			Assert.Equal(new[] { 1010101, 0, 49 }, Battle(game));
			Assert.DoesNotContain("error ", shown);
		}
	}

	// A loss without stones: the continue finds too few (ExchangeStone's shortage error), and the
	// shortage dialog shows the stones held and leads to the stone purchase; nothing is spent and
	// the battle stays on the server.
	[Fact]
	public void ContinuingWithoutStonesLeadsToTheStonePurchase()
	{
		using (var game = Game.AtHome((server, id) => server.SetStonesAndAp(id, 0, 20)))
		{
			ToBattle(game, 2);
			RunUntil(game, "label MaxLabel: 100\n");
			game.Do("tap OnClickBattleStartTap");
			RunUntil(game, "button ContinueButton", 120);

			game.Do("tap ContinueButton");
			var shown = RunUntil(game, "鬼呪石が不足しています。");
			Assert.Contains("所持鬼呪石　[ff0000]0[-]個", shown);
			Assert.Contains("dialog ShortagePrefab\n", game.Do("scenes"));
			Assert.Equal(new[] { 1010101, 0, 0 }, Battle(game));
			game.Do("tap OnClickStonePurchase");
			game.WaitForScene("StonePurchaseScene");
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	// The supporter's skill: a friend chosen as supporter, its button spends the skill's cost (shown
	// on the button) from the summon points, and the supporter comes onto the field and hits the
	// enemy; the skill is used once a battle. The win offers the friend no friend request.
	[Fact]
	public void TheSupportersSkillHitsTheEnemyOnce()
	{
		using (var game = Game.AtHome((server, id) => server.Befriend(id, server.AddPlayer("ミカ"), true)))
		{
			ToBattle(game, 2, "ミカ");
			RunUntil(game, "label CostLabel: 20\n");
			game.Do("tap OnClickBattleStartTap");
			Run(game, 8);
			var shown = game.Do("show");
			Assert.Contains("label CurrentLabel: 100\nlabel MaxLabel: 100\nbutton SkillChainButton\n", shown);
			Assert.DoesNotContain("DamageRelLabel", shown);

			game.Do("tap OnClickSupporterButton");
			Run(game, 0.1);
			Assert.Contains("label CurrentLabel: 80\nlabel MaxLabel: 100\nbutton SkillChainButton\n", game.Do("show"));
			RunUntil(game, "sprite DamageRelLabel: ", 10);
			RunUntil(game, "label CurrentLabel: 100\nlabel MaxLabel: 100\nbutton SkillChainButton\n", 10);
			Run(game, 1);
			game.Do("tap OnClickSupporterButton");
			Run(game, 0.1);
			shown = game.Do("show");
			Assert.Contains("label CurrentLabel: 100\nlabel MaxLabel: 100\nbutton SkillChainButton\n", shown);
			Assert.DoesNotContain("error ", shown);

			Sortie(game, 0, 3);
			RunUntil(game, "label PlayerLevel1: ");
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!game.Do("scenes").Contains("scene QuestScene\n"))
			{
				Assert.True(clock.Elapsed.TotalSeconds < 60, "the screen shows:\n" + game.Do("scenes") + game.Do("show"));
				Assert.DoesNotContain("InviteFriendDialog", game.Do("scenes"));
				game.Do("tap OnClickOkButton");
				Run(game, 1);
			}
		}
	}

	// Runs frames as fast as they come for the given game seconds.
	internal static void Run(Game game, double seconds)
	{
		for (int i = 0; i < seconds * 30; i++) game.Session.RunFrame();
	}

	// Runs frames as fast as they come until `show` holds the text.
	internal static string RunUntil(Game game, string text, double seconds = 60)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		string shown;
		while (!(shown = game.Do("show")).Contains(text))
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "waited for '" + text + "'; the screen shows:\n" + shown);
			Run(game, 1);
		}
		return shown;
	}

	// Drags a character's panel onto a standing position, as a finger does: the panel's drag
	// starts, passes over the position and ends there.
	internal static void Sortie(Game game, int panel, int position)
	{
		game.Do("tap " + panel + "_CharacterInfoPanel.OnDragStart");
		game.Do("tap " + new[] { "0_Behind", "1_Side", "2_Front", "3_Front", "4_Side", "5_Behind" }[position] + ".OnDragOver " + panel + "_CharacterInfoPanel");
		game.Do("tap " + panel + "_CharacterInfoPanel.OnDragEnd");
	}

	static void RunUntilScene(Game game, string scene, double seconds = 60)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!game.Do("scenes").Contains("scene " + scene + "\n"))
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "waited for " + scene + "; the screen shows:\n" + game.Do("scenes") + game.Do("show"));
			Run(game, 1);
		}
	}

	// The place where the party's first character stands, read in the game's domain.
	static int FirstCharactersPlace(Game game)
	{
		return (int)game.InGame(() => AppDomain.CurrentDomain.SetData("place", BattleMainScene.Instance.PlayerStatusList[0].PositionId), "place");
	}

	// The server's battle under way: its quest (0 for none), the player's grade points and stones.
	static int[] Battle(Game game)
	{
		return game.Session.Server.QuestBattleOf(game.Session.Server.PlayerIds()[0]);
	}

	// Picks a stage of the first area as a player does (the quest screen, the area, the stage, no
	// supporter or the one of that name, sortie with the selected party): banner 2 is the area's
	// first quest, banner 1 its second.
	internal static void ToBattle(Game game, int banner, string supporter = null)
	{
		game.Do("tap OnTapQuest");
		game.WaitFor("button InitActiveBanner");
		// A newly listed area's notice holds the screen for five seconds.
		Run(game, 6);
		game.Do("tap InitActiveBanner");
		game.WaitFor("button QuestBanner" + banner);
		game.Do("tap QuestBanner" + banner);
		game.WaitForScene("SupportSelectionScene");
		if (supporter == null) game.Do("tap OnTapSupportUnnecessary");
		else
		{
			game.WaitFor("label PlayerName: " + supporter + "\n");
			game.Do("tap SupportSelectionBanner.OnTap");
		}
		game.WaitFor("label ConsumptionStaminaNumber: ");
		game.Do("tap OnClickSortie");
		game.WaitForScene("BattleMainScene");
	}
}
