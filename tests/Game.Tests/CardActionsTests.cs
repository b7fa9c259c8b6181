/*
 * Sends each card, deck and talent request through ProfileManager and reads the finished
 * transaction: Done takes the returned id, and ErrorId takes the ServerActionException number.
 * Most tests then call Restart and check the same profile fields again, so a change counts only if
 * it was stored and not just held in memory. Give puts cards straight into a collection dictionary
 * without any request. The buffer tests save that part with ProfileStorage before sending the
 * request.
 */
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.xml;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The card, deck and talent requests, run through ProfileManager after the real start on the
	/// default profile (Silver 300, Gold 5, c1..c3 towers and c4 magic, c5 enchant; decks c1..c3, c4..c5).
	/// </summary>
	public class CardActionsTests : EngineFixture
	{
		/// <summary>
		/// Being a property, P reads ProfileManager.Instance on each use, so after Restart it gives
		/// the new profile and not the one loaded before the reset.
		/// </summary>
		static Profile P { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// Reads the answer of a request that must succeed.
		/// </summary>
		static string Done(ITransaction transaction)
		{
			// The request is expected to have finished already, with no waiting. The cast below
			// throws if the result is some other action result type. Return is most often the id
			// of the new card.
			Assert.True(transaction.IsDone);
			Assert.Null(transaction.Error);
			return ((ReturnActionResult)transaction.GetResult()).Return;
		}

		static int ErrorId(ITransaction transaction)
		{
			Assert.True(transaction.IsDone);
			// IsType checks the exact exception type and gives it back cast. Id is the number the
			// tests compare: 401 for buying a card that is not an offer, 201 for selling, 301 for
			// taking and 666 for fusing or evolving an unknown card.
			return Assert.IsType<ServerActionException>(transaction.Error).Id;
		}

		static void Restart()
		{
			// The order matters: the engine is cleared first, then the normal start runs again and
			// loads the stored profile.
			Engine.Reset();
			StartTests.Boot();
		}

		/// <summary>
		/// Puts a card straight into a collection, as a loot or a shop offer would.
		/// </summary>
		static Card Give(IDictionary<string, Card> collection, Cards key)
		{
			// CreateCard makes a new id for each card, so Add does not collide with c1..c5. Add
			// would throw on a repeated key. Giving a card costs nothing and changes no deck slot.
			Card card = ProfileHelper.CreateCard(key);
			collection.Add(card.Id, card);
			return card;
		}

		[Fact]
		public void BuyCardTakesTheShopPriceAndAddsACopyToTheCollection()
		{
			StartTests.Boot();

			// 300 Silver less the Stone_tower price of 150 leaves 150. The general shop keeps the
			// offer after the sale.
			string id = Done(ProfileManager.Instance.BuyCard(P.GeneralShop["Stone_tower"]));

			Assert.Equal(150, P.Silver);
			Assert.Equal(Cards.Stone_tower, P.CurrentCollection[id].Key);
			Assert.True(P.GeneralShop.ContainsKey("Stone_tower"));
			Restart();
			Assert.Equal(150, P.Silver);
			Assert.Equal(Cards.Stone_tower, P.CurrentCollection[id].Key);
		}

		[Fact]
		public void BuyCardFromThePersonalShopPaysItsCurrencyAndRemovesTheOffer()
		{
			StartTests.Boot();
			// A Frost_tower offer is priced in Gold, so 5 Gold falls to 0 while the 300 Silver
			// stays unchanged.
			Card offer = Give(P.PersonalShop, Cards.Frost_tower);

			string id = Done(ProfileManager.Instance.BuyCard(offer));

			Assert.Equal(0, P.Gold);
			Assert.Equal(300, P.Silver);
			Assert.Empty(P.PersonalShop);
			Restart();
			Assert.Equal(0, P.Gold);
			Assert.Equal(Cards.Frost_tower, P.CurrentCollection[id].Key);
		}

		[Fact]
		public void SellCardPaysTheSellPriceAndRefillsItsDeckSlotWithAnotherCopy()
		{
			StartTests.Boot();
			Card copy = Give(P.CurrentCollection, Cards.Frost_tower);
			// Slot 2 holds c3, the Frost_tower. The extra Frost_tower copy given above is what
			// should refill that slot once c3 is sold.
			Assert.Equal("c3", P.TowerDeck[2].CardId);

			Done(ProfileManager.Instance.SellCard(P.CurrentCollection["c3"]));

			// Rarity: base price 60, less the sale percent 50, paid in the shop's currency (Gold).
			Assert.Equal(35, P.Gold);
			Assert.False(P.CurrentCollection.ContainsKey("c3"));
			// The sale brings 30 Gold (half of 60), and 5 + 30 = 35.
			Assert.Equal(copy.Id, P.TowerDeck[2].CardId);
			Restart();
			Assert.Equal(35, P.Gold);
			Assert.False(P.CurrentCollection.ContainsKey("c3"));
			Assert.Equal(copy.Id, P.TowerDeck[2].CardId);
		}

		[Fact]
		public void SellCardOfTheBufferSellsFromTheBuffer()
		{
			StartTests.Boot();
			Card card = Give(P.BufferCollection, Cards.Frost_tower);
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.BufferCollection);

			Done(ProfileManager.Instance.SellCard(card));

			Assert.Equal(35, P.Gold);
			Assert.Empty(P.BufferCollection);
			// The count is still 5, the default c1..c5, so the buffer sale took nothing from the
			// collection.
			Assert.Equal(5, P.CurrentCollection.Count);
			Restart();
			Assert.Equal(35, P.Gold);
			Assert.Empty(P.BufferCollection);
		}

		[Fact]
		public void TakeCardMovesTheCardFromTheBufferIntoTheCollection()
		{
			StartTests.Boot();
			Card card = Give(P.BufferCollection, Cards.AOE_magic);
			ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.BufferCollection);

			// The returned id is looked up in CurrentCollection, and the buffer must be empty
			// afterwards.
			string id = Done(ProfileManager.Instance.TakeCard(card));

			Assert.Empty(P.BufferCollection);
			Assert.Equal(Cards.AOE_magic, P.CurrentCollection[id].Key);
			Restart();
			Assert.Empty(P.BufferCollection);
			Assert.Equal(Cards.AOE_magic, P.CurrentCollection[id].Key);
		}

		[Fact]
		public void FuseCardPutsTheFusedCardIntoTheBufferAndTakesTheSources()
		{
			StartTests.Boot();
			Card source = Give(P.CurrentCollection, Cards.Frost_tower);
			Card target = P.CurrentCollection["c3"];
			// The forecast and the price are worked out before the request, because the request
			// takes the target and the source out of the collection.
			Card forecast = ForgeHelper.GetFuseForecastCard(target, new List<Card> { source });
			int price = target.Params.GetFusePrice(1);

			string id = Done(ProfileManager.Instance.FuseCard(target, new[] { source }));

			// Rarity: power 2 fills the capacity 2 of level 1.
			Assert.Equal(2f, P.BufferCollection[id].FuseLevel);
			Assert.Equal(forecast.FuseLevel, P.BufferCollection[id].FuseLevel);
			Assert.Equal(20, price);
			// The fuse price for level 1 is 20, so 300 - 20 = 280 Silver is left.
			Assert.Equal(300 - price, P.Silver);
			Assert.False(P.CurrentCollection.ContainsKey("c3") || P.CurrentCollection.ContainsKey(source.Id));
			// The slot is left empty rather than refilled, because both Frost_tower copies, c3 and
			// the source, were used up by the fuse.
			Assert.Equal(string.Empty, P.TowerDeck[2].CardId);
			Restart();
			Assert.Equal(2f, P.BufferCollection[id].FuseLevel);
			Assert.Equal(300 - price, P.Silver);
			Assert.False(P.CurrentCollection.ContainsKey("c3"));
			Assert.Equal(string.Empty, P.TowerDeck[2].CardId);
		}

		[Fact]
		public void EvolutionCardMergesTwoCopiesIntoTheNextEvolution()
		{
			StartTests.Boot();
			Card second = Give(P.CurrentCollection, Cards.Shoot_tower);
			// c1 is a Shoot_tower, and it can evolve only once a second copy is in the collection.
			Assert.True(P.CanEvolution(P.CurrentCollection["c1"]));

			string id = Done(ProfileManager.Instance.EvolutionCard(P.CurrentCollection["c1"], second));

			Card evolved = P.BufferCollection[id];
			Assert.Equal(2, evolved.EvolLevel);
			// The price is that of the result's evolution level: 150 at level 2, Normal rarity.
			Assert.Equal(150, P.Silver);
			Assert.False(P.CurrentCollection.ContainsKey("c1") || P.CurrentCollection.ContainsKey(second.Id));
			Restart();
			Assert.Equal(2, P.BufferCollection[id].EvolLevel);
			Assert.Equal(150, P.Silver);
		}

		[Fact]
		public void CardShownSavesTheSeenStatusOfTheCollection()
		{
			StartTests.Boot();
			string id = Done(ProfileManager.Instance.BuyCard(P.GeneralShop["AOE_magic"]));
			Assert.Equal(Card.States.New, P.CurrentCollection[id].Status);
			// The status is changed in memory only. Reading 1 back after Restart shows that
			// CardShown stored the in-memory status of the card.
			P.CurrentCollection[id].Status = 1;

			Done(ProfileManager.Instance.CardShown(P.CurrentCollection[id]));

			Restart();
			Assert.Equal(1, P.CurrentCollection[id].Status);
		}

		[Fact]
		public void FixCardIsOpenAndEncyclopediaOpenCardMarkTheCardOpenOnce()
		{
			StartTests.Boot();
			var sent = new List<ServerActionTypes>();
			// The test records the type of every request sent from here on. Only two
			// FixTutorialStep requests are expected: one from FixCardIsOpen and one from the first
			// encyclopedia open of n_base_creep. The repeated open of that card and the tower open
			// send nothing.
			ProfileManager.Instance.TransactionCreated += t => sent.Add(t.Action.Type);

			Done(ProfileManager.Instance.FixCardIsOpen(Cards.n_small_creep));
			ProfileManager.Instance.EncyclopediaOpenCard(ProfileHelper.CreateCard(Cards.n_base_creep));
			ProfileManager.Instance.EncyclopediaOpenCard(ProfileHelper.CreateCard(Cards.n_base_creep));
			// Towers are not opened through the encyclopedia.
			ProfileManager.Instance.EncyclopediaOpenCard(ProfileHelper.CreateCard(Cards.Frost_tower));

			Assert.Equal(new[] { ServerActionTypes.FixTutorialStep, ServerActionTypes.FixTutorialStep }, sent);
			Restart();
			Assert.True(P.IsOpenCard(Cards.n_small_creep));
			Assert.True(P.IsOpenCard(Cards.n_base_creep));
			Assert.False(P.IsComletedTutorial(Cards.Frost_tower.ToString()));
		}

		[Fact]
		public void ChangedDeckSavesTheSlotsTheScreenChanged()
		{
			StartTests.Boot();
			DeckSlot first = P.GetDeckSlot(CardCategories.Tower, 0);
			DeckSlot third = P.GetDeckSlot(CardCategories.Tower, 2);
			// c1 and c3 are swapped on the slot objects first; ChangedDeck then receives only the
			// two changed slots, and the magic deck must come back unchanged.
			first.CardId = "c3";
			third.CardId = "c1";

			Done(ProfileManager.Instance.ChangedDeck(CardCategories.Tower, first, third));

			Restart();
			Assert.Equal(new[] { "c3", "c2", "c1" }, P.TowerDeck.Order.Select(s => s.CardId));
			Assert.Equal(new[] { "c4", "c5" }, P.MagicDeck.Order.Select(s => s.CardId));
		}

		[Fact]
		public void BuyTalentChargesItsPriceAndMarksItBought()
		{
			StartTests.Boot();

			// Talent 1 costs 1 Gold (5 becomes 4). After Restart it reads back at level 1 and
			// status 2.
			Done(ProfileManager.Instance.BuyTalent(P.Talents["1"]));

			Assert.Equal(4, P.Gold);
			Assert.Equal(1, P.Talents["1"].Level);
			Restart();
			Assert.Equal(4, P.Gold);
			Assert.Equal(1, P.Talents["1"].Level);
			Assert.Equal(2, P.Talents["1"].Status);
		}

		[Fact]
		public void MoneyChecksFollowTheShopCardsCurrencyAndUnknownCardsAnswerErrors()
		{
			StartTests.Boot();
			Card stone = P.GeneralShop["Stone_tower"];
			Card frost = Give(P.PersonalShop, Cards.Frost_tower);
			Assert.Equal(Currency.Silver, stone.Params.CurrencyInShop);
			Assert.Equal(Currency.Gold, frost.Params.CurrencyInShop);
			Assert.True(P.EnoughtMoneyToBuy(stone) && P.EnoughtMoneyToBuy(frost));
			// Each currency is set one short of its price: 149 against a Stone_tower at 150
			// Silver, and 4 against a Frost_tower at 5 Gold.
			P.Silver = 149;
			P.Gold = 4;
			Assert.False(P.EnoughtMoneyToBuy(stone) || P.EnoughtMoneyToBuy(frost));
			// A Normal card sells for nothing.
			Assert.Equal(0, P.CurrentCollection["c1"].Params.SellPriceInShop);

			Card unknown = ProfileHelper.CreateCard(Cards.Frost_tower);
			// c3 sits in the collection and is not a shop offer, which gives error 401.
			Assert.Equal(401, ErrorId(ProfileManager.Instance.BuyCard(P.CurrentCollection["c3"])));
			Assert.Equal(201, ErrorId(ProfileManager.Instance.SellCard(unknown)));
			Assert.Equal(301, ErrorId(ProfileManager.Instance.TakeCard(unknown)));
			Assert.Equal(666, ErrorId(ProfileManager.Instance.FuseCard(unknown, new[] { P.CurrentCollection["c3"] })));
			Assert.Equal(666, ErrorId(ProfileManager.Instance.EvolutionCard(P.CurrentCollection["c1"], unknown)));
			// The failed requests changed neither the money nor either collection.
			Assert.Equal(149, P.Silver);
			Assert.Equal(4, P.Gold);
			Assert.Equal(5, P.CurrentCollection.Count);
			Assert.Empty(P.BufferCollection);
		}

		[Fact]
		public void FuseStopsAtTheRarityLevelLimitAndKeepsTheSourcesLeftOver()
		{
			StartTests.Boot();
			Card target = P.CurrentCollection["c3"];
			// At 9.9, a single source is enough to reach the rarity's limit of 10, which is why
			// the forecast with both sources also stops at 10.
			target.FuseLevel = 9.9f;
			Card first = Give(P.CurrentCollection, Cards.Frost_tower);
			Card second = Give(P.CurrentCollection, Cards.Frost_tower);
			Assert.True(target.Params.CanBeFused);
			Assert.False(P.CurrentCollection["c1"].Params.CanBeFused);
			Assert.Equal(10f, ForgeHelper.GetFuseForecastCard(target, new List<Card> { first, second }).FuseLevel);

			string id = Done(ProfileManager.Instance.FuseCard(target, new[] { first, second }));

			Card fused = P.BufferCollection[id];
			Assert.Equal(10f, fused.FuseLevel);
			Assert.True(fused.Params.IsMaxFuse && !fused.Params.CanBeFused);
			// One source used at level 9: 10 * 2 * (8 * 0.5 + 1).
			Assert.Equal(200, P.Silver);
			// The fuse used only the first source, so the second stays in the collection. The
			// price at level 9 works out to 100, and 300 - 100 = 200 Silver.
			Assert.False(P.CurrentCollection.ContainsKey(first.Id));
			Assert.True(P.CurrentCollection.ContainsKey(second.Id));
		}

		[Fact]
		public void EvolutionOfTwoSecondLevelsStopsAtTheThirdWithTheBonus()
		{
			StartTests.Boot();
			Card first = Give(P.CurrentCollection, Cards.Shoot_tower);
			Card second = Give(P.CurrentCollection, Cards.Shoot_tower);
			// Both copies are at level 2, and only the first carries FuseLevel 3. c2 and c4 have
			// no second copy, so neither can evolve. The forecast is taken before the request
			// consumes both cards.
			first.EvolLevel = second.EvolLevel = 2;
			first.FuseLevel = 3;
			Card forecast = ForgeHelper.GetEvolForecastCard(first, second);
			Assert.False(P.CanEvolution(P.CurrentCollection["c2"]));
			Assert.False(P.CanEvolution(P.CurrentCollection["c4"]));

			string id = Done(ProfileManager.Instance.EvolutionCard(first, second));

			Card evolved = P.BufferCollection[id];
			Assert.Equal(3, evolved.EvolLevel);
			Assert.Equal(1f, evolved.EvolBonus);
			Assert.Equal(3f, evolved.FuseLevel);
			Assert.Equal((forecast.EvolLevel, forecast.EvolBonus, forecast.FuseLevel), (evolved.EvolLevel, evolved.EvolBonus, evolved.FuseLevel));
			Assert.True(evolved.Params.IsMaxEvol && !evolved.Params.CanBeEvol);
			// The third level's evolution price is 0.
			Assert.Equal(300, P.Silver);
		}

		[Fact]
		public void ABoughtTowerTakesTheFirstFreeSlotOnlyWhenNoCopyIsInTheDeck()
		{
			StartTests.Boot();
			// Slot 0 held c1, the only Shoot_tower in the deck. Emptying it leaves Shoot_tower
			// without a copy in the deck.
			P.TowerDeck[0].CardId = string.Empty;

			string stone = Done(ProfileManager.Instance.BuyCard(P.GeneralShop["Stone_tower"]));
			// The new Stone_tower is not put into the free slot 0. Per the test's name, that is
			// because a copy of it is already in the deck.
			Assert.Equal(string.Empty, P.TowerDeck[0].CardId);

			string shoot = Done(ProfileManager.Instance.BuyCard(Give(P.PersonalShop, Cards.Shoot_tower)));
			Assert.Equal(shoot, P.TowerDeck[0].CardId);
			Assert.Equal(new[] { shoot, "c2", "c3" }, P.TowerDeck.Order.Select(s => s.CardId));
			// Slot 1 still holds c2 and not the Stone_tower that was just bought.
			Assert.NotEqual(stone, P.TowerDeck[1].CardId);
			Restart();
			Assert.Equal(shoot, P.TowerDeck[0].CardId);
		}

		[Fact]
		public void TheCardLimitTalentRaisesTheLimitOfTheCollection()
		{
			StartTests.Boot();
			Assert.Equal(40, P.CardLimit);
			// Space is the limit less the cards held: 40 - 5 = 35, and after the talent 50 - 5 =
			// 45.
			Assert.Equal(35, P.GetCardCollectionSpace());
			Assert.Equal(Talent.States.NotAvailable, P.Talents["2"].Status);

			// Talent 3 is paid in Silver: 300 - 100 = 200, with the Gold left at 5.
			Done(ProfileManager.Instance.BuyTalent(P.Talents["3"]));

			Assert.Equal(50, P.CardLimit);
			Assert.Equal(45, P.GetCardCollectionSpace());
			Assert.Equal(200, P.Silver);
			Assert.Equal(5, P.Gold);
			Restart();
			Assert.Equal(50, P.CardLimit);
		}

		[Fact]
		public void FuseAndEvolutionRequestsSentAsJsonAreReadAsTheirActions()
		{
			StartTests.Boot();
			Card frost = Give(P.CurrentCollection, Cards.Frost_tower);
			Card shoot = Give(P.CurrentCollection, Cards.Shoot_tower);
			var answers = new List<ReturnActionResult>();
			// An answer is added each time Done is raised. The answers are indexed right after
			// each StartProcessing call, so the test expects each request to be answered before
			// the call returns.
			MockServer.Instance.Done += (id, response, error) => answers.Add((ReturnActionResult)response);

			MockServer.Instance.StartProcessing("1", ServerActionTypes.FuseCard, SerializeUtility.Obj2JsonStr(new FuseAction("c3", new[] { frost.Id })));
			MockServer.Instance.StartProcessing("2", ServerActionTypes.EvolCard, SerializeUtility.Obj2JsonStr(new EvolutionAction("c1", shoot.Id)));

			Assert.Equal(2f, P.BufferCollection[answers[0].Return].FuseLevel);
			Assert.Equal(2, P.BufferCollection[answers[1].Return].EvolLevel);

			// A source id given alone, not in an array, is a source too.
			Card target = Give(P.CurrentCollection, Cards.Frost_tower);
			// This FuseAction gets a single source id instead of an array, and the result must
			// still be fused to level 2.
			MockServer.Instance.StartProcessing("3", ServerActionTypes.FuseCard, SerializeUtility.Obj2JsonStr(new FuseAction(target.Id, Give(P.CurrentCollection, Cards.Frost_tower).Id)));
			Assert.Equal(2f, P.BufferCollection[answers[2].Return].FuseLevel);
		}
	}
}
