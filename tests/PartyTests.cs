using System.Linq;
using Xunit;

// The party editor from the home screen: the parties with their members and cost, renaming,
// choosing the main party, auto-select, and the member and band screens, against the stand-in
// server's parties.
public class PartyTests
{
	static Game AtPartyEdit()
	{
		var game = Game.AtHome();
		game.Do("tap OnTapCharacter");
		game.WaitForScene("CharacterMenuScene");
		game.Do("tap OnTapEditParty");
		game.WaitForScene("PartyEditScene");
		return game;
	}

	static string[] Party(Game game, int id)
	{
		return game.Session.Server.PartySummary(game.Session.Server.PlayerIds()[0], id);
	}

	[Fact]
	public void PartyEditRenamesChoosesTheMainPartyAndAutoSelects()
	{
		using (var game = AtPartyEdit())
		{
			var shown = game.WaitFor("label PartyNameLabel: パーティ1");
			Assert.Contains("label PageLabel: 1/5", shown);
			Assert.Contains("label TotalCostLabel: 18/30", shown);

			// An empty name gets the code's message and is not sent.
			game.Do("tap OnTapEditName");
			game.Do("type NameInput \"\"");
			game.Do("tap OnTapEditNameOK NameInput");
			Assert.Contains("部隊名が入力されていません。", game.Do("show"));
			game.Do("tap Button01");

			// Twelve full-width letters are too wide for the server.
			game.Do("tap OnTapEditName");
			game.Do("type NameInput 第一部隊第一部隊第一部隊");
			game.Do("tap OnTapEditNameOK NameInput");
			game.WaitFor("20文字以内で入力してください。");
			game.Do("tap Button01");
			Assert.Equal("パーティ1", Party(game, 1)[0]);

			// A name longer than 12 is cut to 12 before it is sent.
			game.Do("tap OnTapEditName");
			game.Do("type NameInput \"Alpha Team Sixteen\"");
			game.Do("tap OnTapEditNameOK NameInput");
			game.WaitFor("label PartyNameLabel: Alpha Team S");
			Assert.Equal("Alpha Team S", Party(game, 1)[0]);

			// The second party, filled by auto-select and left as the shown one, becomes the main party.
			game.Do("tap OnTapRight");
			game.WaitFor("label PageLabel: 2/5");
			game.Do("tap OnTapAutoSelect");
			game.Do("tap OnTapBest");
			shown = game.WaitFor("label TotalCostLabel: 18/30");
			Assert.Contains("label PageLabel: 2/5", shown);
			Assert.Equal(Party(game, 1)[2].Split(',').OrderBy(x => x), Party(game, 2)[2].Split(',').OrderBy(x => x));
			game.Do("tap OnTapBack");
			game.WaitForScene("CharacterMenuScene");
			Assert.Equal("main", Party(game, 2)[1]);
			Assert.Equal("", Party(game, 1)[1]);
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	[Fact]
	public void MemberSelectTakesOutAndPutsInACard()
	{
		using (var game = AtPartyEdit())
		{
			var slots = Party(game, 1)[2].Split(',');
			game.Do("tap OnTapMember 2");
			game.WaitForScene("PartyMemberSelectScene");
			Assert.Contains("label CostLabel: 12/30", game.Do("show"));
			game.Do("tap OnTapRemove");
			game.WaitFor("label TotalCostLabel: 12/30");
			Assert.Equal(string.Join(",", slots[0], slots[1], "0", "0", "0"), Party(game, 1)[2]);

			// The taken-out card, last in the list behind the party's members, goes into slot 4.
			game.Do("tap OnTapMember 4");
			game.WaitForScene("PartyMemberSelectScene");
			game.Do("tap \"Card 0002.OnClick\"");
			game.WaitFor("label TotalCostLabel: 18/30");
			Assert.Equal(string.Join(",", slots[0], slots[1], "0", "0", slots[2]), Party(game, 1)[2]);

			// A member chosen for the leader's slot changes places with the leader.
			game.Do("tap OnTapMember 0");
			game.WaitForScene("PartyMemberSelectScene");
			game.Do("tap \"Card 0001.OnClick\"");
			game.WaitForScene("PartyEditScene");
			var after = Party(game, 1)[2].Split(',');
			Assert.NotEqual(slots[0], after[0]);
			Assert.Equal(slots[0], after[System.Array.IndexOf(new[] { slots[0], slots[1], "0", "0", slots[2] }, after[0])]);
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}

	[Fact]
	public void BandSelectSendsTheChosenCards()
	{
		using (var game = AtPartyEdit())
		{
			game.Do("tap OnTapSelectBand");
			game.WaitForScene("PartyBandSelectScene");
			Assert.Contains("label CostLabel: 18/30", game.Do("show"));

			// With no leader the party is not sent.
			game.Do("tap OnTapReset");
			game.Do("tap OnTapOK");
			Assert.Contains("部隊長が設定されていません。", game.Do("show"));
			game.Do("tap Button01");

			game.Do("tap \"Card 0001.OnClick\"");
			Assert.Contains("label CostLabel: 6/30", game.Do("show"));
			game.Do("tap OnTapOK");
			game.WaitForScene("PartyEditScene");
			Assert.Contains("label TotalCostLabel: 6/30", game.WaitFor("TotalCostLabel"));
			var slots = Party(game, 1)[2].Split(',');
			Assert.NotEqual("0", slots[0]);
			Assert.Equal(new[] { "0", "0", "0", "0" }, slots.Skip(1));
			Assert.DoesNotContain("error ", game.Do("show"));
		}
	}
}
