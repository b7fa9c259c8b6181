using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The menu screens that change the profile through the ProfileManager: each built as its
	/// prefab would give it, reached by the click its code expects.
	/// </summary>
	public class MenuScreens2Tests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		internal static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		internal static void Boot()
		{
			StartTests.Boot();
			Assert.True(Engine.RunUntil(() => UILoadScreen.Instance.IsHiden, 200));
		}

		internal static UIPanelManager MainMenu { get { return GameObject.Find("01_MainMenu").GetComponent<UIPanelManager>(); } }

		internal static UIPanelManager SecondaryMenu { get { return GameObject.Find("SecondaryMenu").GetComponent<UIPanelManager>(); } }

		/// <summary>
		/// The first active object of the scene whose path ends with the given one
		/// ("PlayMenuPanel/PlayButton"), as the host's click finds it.
		/// </summary>
		internal static GameObject Find(string path)
		{
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
			{
				string full = t.name;
				for (Transform p = t.parent; p != null; p = p.parent) full = p.name + "/" + full;
				if (t.gameObject.activeInHierarchy && (full == path || full.EndsWith("/" + path))) return t.gameObject;
			}
			return null;
		}

		/// <summary>
		/// The mouse's click on the object at the path, as NGUI delivers it.
		/// </summary>
		internal static void Click(string path)
		{
			GameObject go = Find(path);
			Assert.True(go != null, "nothing to click at " + path);
			UICamera.Click(go);
		}

		/// <summary>
		/// Runs frames until the menu shows the named panel and has stopped changing.
		/// </summary>
		internal static void Shown(UIPanelManager menu, string panel)
		{
			Assert.True(Engine.RunUntil(() => !menu.Changing && menu.CurrentPanel != null && menu.CurrentPanel.name == panel, 200), panel + " was not shown");
		}

		/// <summary>
		/// Boots into the play menu, whose Play opens the map (the first play's comics seen before,
		/// the first start's daily bonus taken before), and waits until the map has settled with no
		/// panel over it.
		/// </summary>
		internal static void OpenMap()
		{
			Boot();
			LevelMapTests.Enter();
		}

		/// <summary>
		/// From the booted menu, the map's button opens its panel over the map.
		/// </summary>
		internal static void OpenOverMap(string button, string panel)
		{
			OpenMap();
			Click("LevelSelectPanel/Buttons/" + button);
			Shown(SecondaryMenu, panel);
		}

		/// <summary>
		/// The component on a new object, the caller's fields set, then every public object or
		/// widget field filled with a child named as the field, all before Awake.
		/// </summary>
		internal static T Build<T>(string name, Transform parent, Action<T> fields) where T : Component
		{
			var go = new GameObject(name);
			go.SetActive(false);
			if (parent != null)
			{
				go.transform.parent = parent;
			}
			T component = go.AddComponent<T>();
			fields?.Invoke(component);
			Fill(component);
			go.SetActive(true);
			return component;
		}

		internal static void Fill(Component component)
		{
			foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				Type type = field.FieldType;
				if (field.GetValue(component) as UnityEngine.Object != null || type.IsAbstract || type == typeof(Transform))
				{
					continue;
				}
				bool widget = type.Assembly == typeof(UISprite).Assembly || typeof(UIControl).IsAssignableFrom(type) || type == typeof(UITweenContainer);
				if (type == typeof(GameObject) || widget && typeof(Component).IsAssignableFrom(type))
				{
					var child = new GameObject(field.Name);
					child.transform.parent = component.transform;
					Component added = type == typeof(GameObject) ? null : child.AddComponent(type);
					field.SetValue(component, added == null ? (object)child : added);
					if (added is UIControl)
					{
						Fill(added);
					}
				}
			}
		}

		internal static GameObject Template(string name)
		{
			var holder = new GameObject(name + "Holder");
			holder.SetActive(false);
			var go = new GameObject(name);
			go.transform.parent = holder.transform;
			return go;
		}

		/// <summary>
		/// A medium card: the controller with its sprites and labels under the given object.
		/// </summary>
		internal static MediumCardController Card(GameObject card)
		{
			var face = new GameObject("Card");
			face.transform.parent = card.transform;
			face.AddComponent<UISprite>().atlas = face.AddComponent<UIAtlas>();
			MediumCardController controller = card.AddComponent<MediumCardController>();
			controller.cardSprite = face.AddComponent<AtlasArraySprite>();
			controller.cardSprite._atlasArray = new UIAtlas[0];
			Fill(controller);
			return controller;
		}

		internal static AtlasArraySprite Sprite(string name, Transform parent)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.AddComponent<UISprite>().atlas = go.AddComponent<UIAtlas>();
			AtlasArraySprite sprite = go.AddComponent<AtlasArraySprite>();
			sprite._atlasArray = new UIAtlas[0];
			return sprite;
		}

		/// <summary>
		/// The card popup, with its card and creep art.
		/// </summary>
		internal static InfoCardController InfoCard()
		{
			return Build<InfoCardController>("InfoCard", null, i =>
			{
				i.cardSprite = Sprite("CardSprite", i.transform);
				i.creepSprite = Sprite("CreepSprite", i.transform);
			});
		}

		internal static UIPanelManager Menu(params UIPanelController[] panels)
		{
			var go = new GameObject("01_MainMenu");
			go.SetActive(false);
			var manager = go.AddComponent<UIPanelManager>();
			foreach (UIPanelController panel in panels)
			{
				panel.transform.parent = go.transform;
			}
			manager.panels = panels;
			go.SetActive(true);
			Assert.True(Engine.RunUntil(() => manager.CurrentPanel != null && !manager.Changing, 50));
			return manager;
		}

		internal static UIPanelController Panel(string name, Action<GameObject> content = null)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			var tweens = go.AddComponent<UITweenContainer>();
			tweens.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = go, duration = 0.1f, type = UITweenContainer.TweenVector3Types.Position, to = Vector3.one } };
			var panel = go.AddComponent<UIPanelController>();
			panel.tweenContainer = tweens;
			content?.Invoke(go);
			go.SetActive(true);
			return panel;
		}

		internal static void Go(UIPanelManager manager, string panel)
		{
			manager.StartSetCurrentPanel(panel);
			Assert.True(Engine.RunUntil(() => !manager.Changing && manager.CurrentPanel.name == panel, 100));
		}

		internal static MessageBoxController OpenBox()
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>().Single(b => b.gameObject.activeInHierarchy && !(b is TradeDialogController));
		}

		[Fact]
		public void TheDailyBonusShowsFiveDaysAndItsButtonTakesTodaysCardWhichTheNextStartReads()
		{
			Boot();
			Profile.Daily = ProfileHelper.CreateLoot(2, LootTypes.Booster);
			string cardId = Profile.Daily.Cards.Values.First().Id;
			string[] buffer = Profile.BufferCollection.Keys.ToArray();
			// A day of the strip: the checkbox, fade and tween on the root, the card under it, its
			// effects and the day number.
			GameObject day = Template("DailyDay");
			day.AddComponent<UICheckbox>().checkSprite = Build<UISprite>("Check", day.transform, null);
			day.AddComponent<UIPanelAlpha>();
			day.AddComponent<UITweenContainer>();
			var face = new GameObject("MediumCard");
			face.transform.parent = day.transform;
			Card(face);
			Build<ParticleSystem>("fxSetGalochka", day.transform, null);
			Build<ParticleSystem>("fxBlockedTalentOpen", day.transform, null);
			Build<UILabel>("DescriptionLabel", day.transform, null);
			InfoCardController info = InfoCard();
			DailyBonusManager daily = null;
			UIPanelManager menu = Menu(Panel("PlayMenuPanel"), Panel("DailyBonusPanel", go =>
			{
				Build<UIGrid>("Grid", go.transform, null);
				daily = go.AddComponent<DailyBonusManager>();
				daily.infoCardController = info;
				daily.DailyBonusItemPrefab = day;
				Fill(daily);
			}));
			Profile.DailyProgress = 2;

			menu.StartSetCurrentPanel("DailyBonusPanel");
			Engine.RunUntil(() => !menu.Changing && menu.CurrentPanel.name == "DailyBonusPanel", 100);
			UIGrid grid = daily.GetComponentInChildren<UIGrid>();
			MediumCardController[] days = grid.GetComponentsInChildren<MediumCardController>();
			Assert.Equal(5, days.Length);
			Assert.Equal(cardId, days[2].Card.Id);
			Assert.False(days[2].lockSprite.enabled);
			Assert.True(days[3].lockSprite.enabled);

			Click(daily._button);
			Engine.Frame();
			// The taken card is a copy with an id of its own.
			string taken = Profile.BufferCollection.Keys.Except(buffer).Single();
			Assert.Null(Profile.Daily);
			Assert.Empty(Errors);

			Engine.Reset();
			StartTests.Boot();
			Assert.True(Profile.BufferCollection.ContainsKey(taken));
			Assert.Null(Profile.Daily);
			Assert.Empty(Errors);
		}
	}
}
