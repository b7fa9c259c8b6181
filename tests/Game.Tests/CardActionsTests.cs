using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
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
		static Profile P { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// Reads the answer of a request that must succeed.
		/// </summary>
		static string Done(ITransaction transaction)
		{
			Assert.True(transaction.IsDone);
			Assert.Null(transaction.Error);
			return ((ReturnActionResult)transaction.GetResult()).Return;
		}

		static int ErrorId(ITransaction transaction)
		{
			Assert.True(transaction.IsDone);
			return Assert.IsType<ServerActionException>(transaction.Error).Id;
		}

		static void Restart()
		{
			Engine.Reset();
			StartTests.Boot();
		}

		/// <summary>
		/// Puts a card straight into a collection, as a loot or a shop offer would.
		/// </summary>
		static Card Give(IDictionary<string, Card> collection, Cards key)
		{
			Card card = ProfileHelper.CreateCard(key);
			collection.Add(card.Id, card);
			return card;
		}

		[Fact]
		public void BuyCardTakesTheShopPriceAndAddsACopyToTheCollection()
		{
			StartTests.Boot();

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
			Assert.Equal("c3", P.TowerDeck[2].CardId);

			Done(ProfileManager.Instance.SellCard(P.CurrentCollection["c3"]));

			// Rarity: base price 60, less the sale percent 50, paid in the shop's currency (Gold).
			Assert.Equal(35, P.Gold);
			Assert.False(P.CurrentCollection.ContainsKey("c3"));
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
			Card forecast = ForgeHelper.GetFuseForecastCard(target, new List<Card> { source });
			int price = target.Params.GetFusePrice(1);

			string id = Done(ProfileManager.Instance.FuseCard(target, new[] { source }));

			// Rarity: power 2 fills the capacity 2 of level 1.
			Assert.Equal(2f, P.BufferCollection[id].FuseLevel);
			Assert.Equal(forecast.FuseLevel, P.BufferCollection[id].FuseLevel);
			Assert.Equal(20, price);
			Assert.Equal(300 - price, P.Silver);
			Assert.False(P.CurrentCollection.ContainsKey("c3") || P.CurrentCollection.ContainsKey(source.Id));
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
			first.CardId = "c3";
			third.CardId = "c1";

			Assert.Null(ErrorOf(ProfileManager.Instance.ChangedDeck(CardCategories.Tower, first, third)));

			Restart();
			Assert.Equal(new[] { "c3", "c2", "c1" }, P.TowerDeck.Order.Select(s => s.CardId));
			Assert.Equal(new[] { "c4", "c5" }, P.MagicDeck.Order.Select(s => s.CardId));
		}

		static System.Exception ErrorOf(ITransaction transaction)
		{
			Assert.True(transaction.IsDone);
			return transaction.Error;
		}

		[Fact]
		public void BuyTalentChargesItsPriceAndMarksItBought()
		{
			StartTests.Boot();

			Done(ProfileManager.Instance.BuyTalent(P.Talents["start_money"]));

			Assert.Equal(4, P.Gold);
			Assert.Equal(1, P.Talents["start_money"].Level);
			Restart();
			Assert.Equal(4, P.Gold);
			Assert.Equal(1, P.Talents["start_money"].Level);
			Assert.Equal(2, P.Talents["start_money"].Status);
		}
	}
}
