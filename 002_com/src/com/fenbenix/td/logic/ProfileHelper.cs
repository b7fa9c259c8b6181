/*
 * Static helpers that change a player profile: currency, experience and level, deck slots,
 * collecting cards, and building loot from random card groups. Card generation runs GenerateCards,
 * then RollCards, then GetCardsFromRandomItem, which can call RollCards again for a nested group.
 * A set of already rolled card keys is passed through that recursion so later rolls can skip or
 * avoid repeats. Methods taking ref ProfileParts add flags for the parts they changed and leave
 * saving to the caller. The Fix methods reconcile the profile's achievement and talent
 * dictionaries with the static data tables.
 */
using System;
using com.fenbenix.objectmodel;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.randomgroups;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.talents;
using com.fenbenix.td.achieve;

namespace com.fenbenix.td.logic
{
	public static class ProfileHelper
	{
		public static void AddMoney(int value, Currency currency, Profile targetProfile)
		{
			// Currencies without a case leave the profile unchanged. A negative value subtracts.
			switch (currency)
			{
				case Currency.Gold:
					targetProfile.Gold += value;
					break;

				case Currency.Silver:
					targetProfile.Silver += value;
					break;

				case Currency.Real:
					targetProfile.Real += value;
					break;
			}
		}

		public static Card CreateCard(Cards key)
		{
			Card card = Card.Create(key);
			card.Id = Guid.NewGuid().ToString();
			return card;
		}

		/// <summary>
		/// Попытка добавить карту в активную колоду. Если свободного слота нет - false.
		/// </summary>
		public static bool TryAddToDeck(Card card, Profile profile)
		{
			Deck deck = null;

			// Only Tower and Magic cards have a deck, so every other category returns false.
			if (card.Params.Category == CardCategories.Tower)
			{
				deck = profile.TowerDeck;
			} else if (card.Params.Category == CardCategories.Magic)
			{
				deck = profile.MagicDeck;
			}

			// Also refuses when a card with the same Key is already in the deck, so one key never
			// fills two slots.
			if (deck == null || profile.InDeck(card.Key)) return false;

			// The first slot in deck order whose Card is null receives the card's id.
			foreach(DeckSlot slot in deck.Order)
			{
				if (slot.Card == null)
				{
					slot.CardId = card.Id;
					return true;
				}
			}

			return false;
		}

		public static bool TryRemoveCardFromDeck(Card card, Profile profile)
		{
			DeckSlot slot = profile.GetDeckWithCard(card);
			if (slot != null)
			{
				// A slot is emptied by setting its CardId to an empty string. The method returns
				// false when no slot holds the card.
				slot.CardId = string.Empty;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Получить лист кодов карт, указанной редкости.
		/// </summary>
		private static List<Cards> GetCardKeyListByRarity(CardRarity rarity)
		{
			return
				ResourceManager.Instance.Cards.items.Where(cSL => cSL.rarity == rarity)
					.Select(cSL => cSL.key)
					.ToList();
		}

		/// <summary>
		/// Получаем лист карт (1 или 2) из одного RandomItemSL-а.
		/// </summary>
		private static List<Card> GetCardsFromRandomItem(RandomItemSL randomItem, HashSet<Cards> rolledCards, Random random)
		{
			List<Card> answer = new List<Card>();


			// The three sources are independent. One item can add a fixed card, all cards from a
			// nested group roll, and one card of the given rarity, all together.
			if (randomItem.card_key != Cards.None)
			{
				answer.Add(CreateCard(randomItem.card_key));
			}

			if (randomItem.rg_id > 0)
			{
				// The same rolledCards set is passed into the nested roll, so nested groups see
				// the same exclusions.
				answer.AddRange(RollCards(randomItem.rg_id, rolledCards, random));
			}

			if (randomItem.rarity != CardRarity.None)
			{
				List<Cards> listByRarity = GetCardKeyListByRarity(randomItem.rarity);
				if (rolledCards != null && rolledCards.Count > 0)
				{
					// The index advances only when nothing was removed, because RemoveAt shifts
					// the later elements down into position i.
					for (int i = 0; i < listByRarity.Count;)
					{
						if (rolledCards.Contains(listByRarity[i]))
						{
							listByRarity.RemoveAt(i);
						} 
						else
						{
							i++;
						}
					}

					// If every card of that rarity was already rolled, the full list is restored,
					// which allows a repeat instead of leaving no candidates.
					if (listByRarity.Count == 0)
					{
						listByRarity = GetCardKeyListByRarity(randomItem.rarity);
					}
				}

				Cards key = listByRarity[random.Next(listByRarity.Count)];

				answer.Add(CreateCard(key));
			}

			// если в лист попали дубли с разных RG или из-за генерации по редкости добавился уже выпавший элемент, то
			// не будем пытаться удалить дубликаты, т.к. они нам нужны для соблюдения вероятности. вместо этого проверяем при выборе

			return answer;
		}

		/// <summary>
		/// Ролл карт рандомной группы.
		/// </summary>
		private static List<Card> RollCards(int randomGroupId, HashSet<Cards> rolledCards, Random random)
		{
			List<Card> answer = new List<Card>();

			RandomGroupSL rg = ResourceManager.Instance.RandomGroups.GetGroup(randomGroupId);

			// RG1 rolls each item independently. The roll runs from 1 to 100 and the item fires
			// when the roll is at most chance, so chance 30 fires on 30 of the 100 outcomes. Any
			// number of items can fire.
			if (rg.type == "RG1")
			{
				foreach (RandomItemSL item in rg.random_items)
				{
					int roll = random.Next(100) + 1;
					if (roll <= item.chance)
					{
						List<Card> tmpCards = GetCardsFromRandomItem(item, rolledCards, random);
						answer.AddRange(tmpCards);
						foreach(Card card in tmpCards)
						{
							// Recording keys right away lets later items in the same group, and
							// their nested rolls, avoid these cards.
							rolledCards.Add(card.Key);
						}
					}
				}
			}
			else if (rg.type == "RG2")
			{
				// RG2 picks exactly one item, weighted by chance, and skips items whose fixed card
				// was already rolled.
				float roll_from = 0;
				float current_roll = 0;

				foreach (RandomItemSL item in rg.random_items)
				{
					if(item.card_key != Cards.None && rolledCards.Contains(item.card_key))
					{
						continue;
					}
					// Total weight of the eligible items. For example, chances 50, 30 and 20, with
					// the 30-item's card already rolled, give a total of 70.
					current_roll += item.chance;
				}


				// The roll runs from 1 to the total. The cast truncates a fractional total, but
				// the cumulative sums below keep the fractions.
				int roll = random.Next((int)current_roll) + 1;
				

				foreach (RandomItemSL item in rg.random_items)
				{
					// Items without a positive weight are never chosen.
					if (item.chance <= 0 )
					{
						continue;
					}

					if (item.card_key != Cards.None && rolledCards.Contains(item.card_key))
					{
						continue;
					}

					// Cumulative walk over the items. With eligible chances 50 and 20, a roll of 1
					// to 50 picks the first item and 51 to 70 picks the second.
					roll_from += item.chance;

					if (roll_from >= roll)
					{
						// Попали в группу!
						
						List<Card> tmpCards = GetCardsFromRandomItem(item, rolledCards, random);
						answer.AddRange(tmpCards);
						foreach(Card card in tmpCards)
						{
							rolledCards.Add(card.Key);
						}
						// Returns on the first match, so an RG2 group contributes cards from a
						// single item.
						return answer;
					} 
				}

			}

			// A group type other than RG1 or RG2 yields an empty list.
			return answer;
		}

		/// <summary>
		/// Конвертер RandomGroup в карты.
		/// </summary>
		public static Card[] GenerateCards(int randomGroupId)
		{
			// Each call uses a fresh key set and a new Random, so repeat avoidance applies only
			// within one generated set.
			return RollCards(randomGroupId, new HashSet<Cards>(), new Random()).ToArray();
		}

		public static int GetLevelForExp(int exp)
		{
			// Counts upward while the threshold for the current level has been reached, and
			// returns the first level whose threshold is above exp. With Multiplier 1, A1 10 and D
			// 10, the thresholds are 10, 30 and 60, so exp 35 gives level 3 and exp 5 gives level
			// 1.
			int level = 1;
			while (GetExpForLevel(level) <= exp)
			{
				level++;
			}
			return level;
		}

		public static int GetExpForLevel(int level)
		{
			if (level <= 0)
				level = 1;

			// K = Multiplier * Lvl * (2 * A1 + (Lvl – 1) * D) / 2
			int multiplier = GlobalPreferences.Instance.GetValue("Multiplier").ToInt();
			int A1 = GlobalPreferences.Instance.GetValue("A1").ToInt();
			int D = GlobalPreferences.Instance.GetValue("D").ToInt();

			// Integer arithmetic-series sum scaled by Multiplier. Level 3 with Multiplier 1, A1 10
			// and D 10 gives 3 * 1 * (20 + 2 * 10) / 2 = 60.
			return level * multiplier * (2 * A1 + (level - 1) * D) / 2;
		}

		/// <summary>
		/// Добавляет опыт. Возвращает True, если был получен следующий уровень прокачки.
		/// </summary>
		public static bool AddExp(int exp, Profile profile, ref ProfileParts parts)
		{
			parts |= ProfileParts.Main;

			// The argument is a gain, added to the stored total before the level is recomputed.
			exp += profile.Exp;
			
			int level = ProfileHelper.GetLevelForExp(exp);
			int oldLevel = profile.Level;
			profile.Exp = exp;

			if (oldLevel < level)
			{
				profile.Level = level;
				profile.Set("LevelUp", true);
				// One gold per level gained, so going from level 2 to level 5 adds 3 gold.
				profile.Gold += level - oldLevel;

				//Проверяем новые доступные таланты
				bool addNewTalents = false;
				foreach (var talent in profile.Talents.Values)
				{
					// A talent unlocks as New once the new level reaches its minPlayerLevel.
					if (talent.Status == Talent.States.NotAvailable && talent.TalentSL.minPlayerLevel <= level)
					{
						talent.Status = Talent.States.New;
						addNewTalents = true;
					}
				}
				if (addNewTalents)
				{
					profile.Set("NewTalents", true);
					parts |= ProfileParts.Talents;
				}

				//Выполнение достижения левелапнуть N раз

				AchieveHelper helper = new AchieveHelper(profile);
				helper.CheckLevelUpAchieves(oldLevel, level, ref parts);
				return true;
			}

			return false;
		}
		
		public static Card CollectCard(Card card, Profile profile, ref ProfileParts parts)
		{
			switch (card.Params.Category)
			{
				case CardCategories.Tower:
				case CardCategories.Enchant:
				case CardCategories.Magic:

					// Collectible categories keep a clone with a new id and the current UTC time
					// in milliseconds. That clone is both added and returned.
					Card answer = card.Clone() as Card;
					answer.Id = Guid.NewGuid().ToString();
					answer.Date = DateTime.UtcNow.ToUnixTimeMiliseonds();

					profile.CurrentCollection.Add(answer.Id, answer);
					
					if (answer.Status == Card.States.New)
					{
						profile.Set("NewCollection", true);
						parts |= ProfileParts.Main;
					}

					// Enchant cards also reach this call but always get false, so only Tower or
					// Magic cards add a deck flag.
					if (ProfileHelper.TryAddToDeck(answer, profile))
					{
						parts |= (card.Params.Category == CardCategories.Tower)?ProfileParts.TowerDeck: ProfileParts.MagicDeck;
					}
					parts |= ProfileParts.CurrentCollection;
					return answer;

				case CardCategories.Gold:
					// The Gold, Silver and Exp branches change ProfileManager's current profile,
					// not the profile argument.
					ProfileManager.Instance.Profile.Gold += (int)card.Params.Param;
					ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id);
					parts |= ProfileParts.Main;
					break;

				case CardCategories.Silver:
					ProfileManager.Instance.Profile.Silver += (int)card.Params.Param;
					ProfileManager.Instance.Profile.BufferCollection.Remove(card.Id);
					parts |= ProfileParts.Main;
					break;

				case CardCategories.Exp:
					AddExp((int)card.Params.Param, ProfileManager.Instance.Profile, ref parts);
					break;

				case CardCategories.Chest:
					// Chest and Booster replace profile.Loot with a freshly generated loot of the
					// matching type.
					profile.Loot = CreateLoot((int)card.Params.Param, LootTypes.LootGame);

					parts |= ProfileParts.Main;
					break;

				case CardCategories.Booster:
					profile.Loot = CreateLoot((int)card.Params.Param, LootTypes.Booster);

					parts |= ProfileParts.Main;
					break;
			}

			// Returned for every non-collectible category, including categories without a case.
			return null;
		}

		public static Loot CreateLoot(int randomGroupId, LootTypes type)
		{
			// The description is built from the type name, for example Booster gives
			// "#BOOSTER_DESC".
			Loot loot = new Loot {
				Description = "#" + type.ToString().ToUpper() + "_DESC",
				Type = type,
				Kind = ResourceManager.Instance.RandomGroups.GetKind(randomGroupId),
				State = LootStates.BeforeMix
			};

			loot.Cards = new UpdatableDictionary<string, Card>();
			foreach (Card card in GenerateCards(randomGroupId))
			{
				// Cards are keyed by their generated Guid ids, so two cards with the same Key
				// still get separate entries.
				loot.Cards.Add(card.Id, card);
			}
			return loot;
		}

		#region Fix Objects

		/// <summary>
		/// Проверка соответствия таблиц достижений в SL и профиле.
		/// </summary>
		public static void FixAchieves(Profile profile, AchievesSL achievesSL)
		{
			UpdatableDictionary<string, Achieve> achieves = profile.Achieves;

			// 1. Удаление отсутствующих в SL
			List<Achieve> needRemove = new List<Achieve>();

			// Removals are collected first and applied after the loop rather than during
			// enumeration.
			foreach (Achieve achieve_profile in achieves.Values)
			{
				if (achievesSL.GetAchieveOrNull(achieve_profile.Key) == null)
				{
					needRemove.Add(achieve_profile);
				}
			}

			if (needRemove.Count > 0)
			{
				foreach (Achieve remAchive in needRemove)
				{
					achieves.Remove(remAchive.Key);
				}
			}

			// 2. Добавление из SL
			foreach (AchieveSL achieveSL in achievesSL.achieves)
			{
				// Missing achievements are added with only Key set.
				if (!achieves.ContainsKey(achieveSL.key))
				{
					achieves.Add(achieveSL.key, new Achieve
					{
						Key = achieveSL.key
					});
				}
			}
		}

		/// <summary>
		/// Проверка на наличие новых талантов и пополнение словаря
		/// </summary>
		public static void FixTalents(Profile profile, TalentsSL talentsSL)
		{
			UpdatableDictionary<string, Talent> achieves = profile.Talents;
			List<Talent> tempList = new List<Talent>();

			// 1. Удаление отсутствующих в SL
			foreach (Talent talent_profile in achieves.Values)
			{
				if (talentsSL.GetTalentWithName(talent_profile.Key) == null)
				{
					tempList.Add(talent_profile);
				}
			}

			if (tempList.Count > 0)
			{
				foreach (Talent remAchive in tempList)
				{
					achieves.Remove(remAchive.Key);
				}
				// The list is cleared so it can be reused for collecting additions.
				tempList.Clear();
			}

			// 2. Добавление из SL
			foreach (TalentSL talentSL in talentsSL.talents)
			{
				if (!achieves.ContainsKey(talentSL.uniqueName))
				{
					tempList.Add(new Talent { Key = talentSL.uniqueName });
				}
			}

			if (tempList.Count > 0)
			{
				bool addNewTalents = false;
				int level = profile.Level;

				foreach (Talent talent in tempList)
				{
					// Only talents already within the player's level are added. Higher-level ones
					// are not added here and come up again on the next call.
					if (talent.TalentSL.minPlayerLevel <= level)
					{
						talent.Status = Talent.States.New;
						addNewTalents = true;
						achieves.Add(talent.Key, talent);
					}
				}

				if (addNewTalents)
				{
					profile.Set("NewTalents", true);
				}
			}
		}

		#endregion
	}
}
