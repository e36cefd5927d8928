using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Xunit;

public class BattleTests
{
	[Fact]
	public void Explore()
	{
		using (var game = Game.AtHome())
		{
			ToBattle(game);
			for (int i = 0; i < 20; i++)
			{
				Run(game, 1);
				Console.WriteLine("---- " + i + "\n" + game.Do("scenes") + game.Do("show"));
			}
		}
	}

	// Runs frames as fast as they come for the given game seconds.
	static void Run(Game game, double seconds)
	{
		for (int i = 0; i < seconds * 30; i++) game.Session.RunFrame();
	}

	static void ToBattle(Game game)
	{
		var domain = (AppDomain)typeof(Game).GetField("domain", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game);
		domain.DoCallBack(StartBattle);
		game.WaitForScene("BattleMainScene");
	}

	static void StartBattle()
	{
		var party = PlayerData.Party.Values.First(p => p.SelectFlag == 1);
		SceneManager.ChangeScene<BattleMainSceneContext>("BattleMainScene", new BattleMainSceneContext(
			new Battle.Main.QuestInfo(1010101, 101, 0, 0, 1, 5, 1, "渋谷", "渋谷 1", false), party.Id, 0, new Dictionary<int, int>()));
	}
}
