/*
 * Builds an automatic five-slot team from all of the player's cards under a total team-cost limit,
 * preferring cards whose attribute matches the requested one. Solve forwards to SolveByRate, which
 * ranks cards by rank score per unit of team cost and then tries to swap in higher-scoring cards.
 * SolveByCardScore is a simpler greedy pass by raw score. Both skip a card whose CardId is already
 * in the team, and both return exactly five entries, padded with null.
 */
using System;
using System.Collections.Generic;
using Data.Player;
using UniLinq;

public static class PartyEditoAutoSelectSolver
{
    public static List<Card> Solve(int attribute, int limitCost)
    {
        return SolveByRate(attribute, limitCost);
    }

    public static List<Card> SolveByCardScore(int attribute, int limitCost)
    {
        var scoreTable = PlayerData.Card.Values.ToDictionary(card => card, card => card.GetRankScore());
        var cardList = PlayerData.Card.Values.ToList();
        // Sort order, shared by every comparer here: cards matching attribute come first (yAttr -
        // xAttr is negative when only x matches), then higher rank score, then higher rarity, then
        // lower Id.
        cardList.Sort((x, y) =>
        {
            var xInfo = x.GetInfo();
            var yInfo = y.GetInfo();
            var xAttr = xInfo.mci_attribute_id == attribute ? 1 : 0;
            var yAttr = yInfo.mci_attribute_id == attribute ? 1 : 0;
            if (xAttr != yAttr)
            {
                return yAttr - xAttr;
            }
            if (scoreTable[x] != scoreTable[y])
            {
                return scoreTable[y] > scoreTable[x] ? 1 : -1;
            }
            if (xInfo.mci_rarity != yInfo.mci_rarity)
            {
                return (int)(yInfo.mci_rarity - xInfo.mci_rarity);
            }
            return x.Id - y.Id;
        });

        // Capacity 5 is the team size, and the loops below read it back through selected.Capacity.
        var selected = new List<Card>(5);
        var cost = 0;
        foreach (var card in cardList)
        {
            var info = card.GetInfo();
            // A card that would push the running cost past limitCost is passed over, but later
            // cheaper cards may still fit.
            if (cost + card.GetInfo().mci_teamcost > limitCost)
            {
                continue;
            }
            // Two cards sharing a CardId are never placed together.
            if (selected.Where(x => x != null).Select(x => x.CardId).Contains(card.CardId))
            {
                continue;
            }
            selected.Add(card);
            cost += (int)info.mci_teamcost;
            if (selected.Count >= selected.Capacity)
            {
                break;
            }
        }

        // Pads empty slots with null, so fewer fitting cards still yield five entries.
        while (selected.Count < selected.Capacity)
        {
            selected.Add(null);
        }
        return selected;
    }

    public static List<Card> SolveByRate(int attribute, int limitCost)
    {
        var scoreTable = PlayerData.Card.Values.ToDictionary(card => card, card => card.GetRankScore());
        // Rate is rank score per team cost; for example score 120 at cost 4 rates 30 and sorts
        // ahead of score 150 at cost 6, which rates 25.
        var rateTable = PlayerData.Card.Values.ToDictionary(card => card, card => (float)scoreTable[card] / card.GetInfo().mci_teamcost);
        var cardList = PlayerData.Card.Values.ToList();
        cardList.Sort((x, y) =>
        {
            var xInfo = x.GetInfo();
            var yInfo = y.GetInfo();
            var xAttr = xInfo.mci_attribute_id == attribute ? 1 : 0;
            var yAttr = yInfo.mci_attribute_id == attribute ? 1 : 0;
            if (xAttr != yAttr)
            {
                return yAttr - xAttr;
            }
            if (rateTable[x] != rateTable[y])
            {
                return rateTable[y] > rateTable[x] ? 1 : -1;
            }
            if (xInfo.mci_rarity != yInfo.mci_rarity)
            {
                return (int)(yInfo.mci_rarity - xInfo.mci_rarity);
            }
            return x.Id - y.Id;
        });

        var selected = new List<Card>(5);
        var cost = 0;
        foreach (var card in cardList)
        {
            var info = card.GetInfo();
            // A card is added directly only while a slot is free, it fits the remaining cost and
            // its CardId is new; otherwise it is tried as a replacement.
            if (!(selected.Count >= selected.Capacity || cost + info.mci_teamcost > limitCost) &&
                !selected.Where(x => x != null).Any(x => x.CardId == card.CardId))
            {
                selected.Add(card);
                cost += (int)info.mci_teamcost;
            }
            else
            {
                // Re-sorts the current team by raw score, not rate, so its weakest members sit at
                // the end.
                selected.Sort((x, y) =>
                {
                    var xInfo = x.GetInfo();
                    var yInfo = y.GetInfo();
                    var xAttr = xInfo.mci_attribute_id == attribute ? 1 : 0;
                    var yAttr = yInfo.mci_attribute_id == attribute ? 1 : 0;
                    if (xAttr != yAttr)
                    {
                        return yAttr - xAttr;
                    }
                    if (scoreTable[x] != scoreTable[y])
                    {
                        return scoreTable[y] > scoreTable[x] ? 1 : -1;
                    }
                    if (xInfo.mci_rarity != yInfo.mci_rarity)
                    {
                        return (int)(yInfo.mci_rarity - xInfo.mci_rarity);
                    }
                    return x.Id - y.Id;
                });

                Card target = null;
                // Walks from the weakest member upward and stops at the first one scoring at least
                // as much as the candidate, so only lower-scoring members can be replaced. The
                // first whose removal keeps cost within limitCost and leaves no other copy of the
                // candidate's CardId is chosen. Example: cost 9, limit 10, candidate cost 3 and
                // score 50, last member cost 2 and score 40 gives 9 + 3 - 2 = 10, so they are
                // swapped.
                foreach (var member in selected.AsEnumerable().Reverse().TakeWhile(x => scoreTable[x] < scoreTable[card]))
                {
                    if (cost + info.mci_teamcost - member.GetInfo().mci_teamcost <= limitCost &&
                        !selected.Where(x => x != null && x != member).Any(x => x.CardId == card.CardId))
                    {
                        target = member;
                        break;
                    }
                }

                // With a nonzero attribute only a candidate of that attribute may displace a
                // member; attribute 0 lets any candidate in.
                if (target != null && (attribute == 0 || info.mci_attribute_id == attribute))
                {
                    selected.Remove(target);
                    selected.Add(card);
                    cost -= (int)target.GetInfo().mci_teamcost;
                    cost += (int)info.mci_teamcost;
                }
            }
        }

        // Final order puts the best-ranked card first, ahead of the null padding.
        selected.Sort((x, y) =>
        {
            var xInfo = x.GetInfo();
            var yInfo = y.GetInfo();
            var xAttr = xInfo.mci_attribute_id == attribute ? 1 : 0;
            var yAttr = yInfo.mci_attribute_id == attribute ? 1 : 0;
            if (xAttr != yAttr)
            {
                return yAttr - xAttr;
            }
            if (scoreTable[x] != scoreTable[y])
            {
                return scoreTable[y] > scoreTable[x] ? 1 : -1;
            }
            if (xInfo.mci_rarity != yInfo.mci_rarity)
            {
                return (int)(yInfo.mci_rarity - xInfo.mci_rarity);
            }
            return x.Id - y.Id;
        });
        while (selected.Count < selected.Capacity)
        {
            selected.Add(null);
        }
        return selected;
    }
}
