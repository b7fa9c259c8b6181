using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PanelTests : EngineFixture
	{
		readonly List<string> events = new List<string>();

		UIPanelController Panel(string name, UIPanelManager manager)
		{
			var go = new GameObject(name);
			go.transform.parent = manager.transform;
			go.SetActive(false);
			var tweens = go.AddComponent<UITweenContainer>();
			tweens.vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3 { target = go, duration = 0.2f, type = UITweenContainer.TweenVector3Types.Position, from = Vector3.zero, to = new Vector3(100, 0, 0) } };
			var panel = go.AddComponent<UIPanelController>();
			panel.tweenContainer = tweens;
			go.SetActive(true);
			panel.EventStartActivating += (s, e) => events.Add(name + " activating");
			panel.EventActivated += (s, e) => events.Add(name + " activated");
			panel.EventStartDeactivating += (s, e) => events.Add(name + " deactivating");
			panel.EventDeactivated += (s, e) => events.Add(name + " deactivated");
			return panel;
		}

		[Fact]
		public void SwitchingPlaysThePanelsTweensAndRaisesTheirEventsInOrder()
		{
			var go = new GameObject("PanelManager");
			go.SetActive(false);
			var manager = go.AddComponent<UIPanelManager>();
			UIPanelController shop = Panel("ShopPanel", manager), forge = Panel("ForgePanel", manager);
			manager.panels = new[] { shop, forge };
			manager.initPanelIndex = 0;
			manager.StartChanging += (s, e) => events.Add("start changing");
			manager.CurrentPanelChanged += (s, e) => events.Add("changed");
			manager.StopChanging += (s, e) => events.Add("stop changing");
			go.SetActive(true);

			Assert.True(Engine.RunUntil(() => manager.CurrentPanel == shop && !manager.Changing, 50));
			Assert.Equal(new Vector3(100, 0, 0), shop.transform.localPosition);
			events.Clear();

			manager.StartSetCurrentPanel("ForgePanel", "ShopPanel");
			manager.StartSetCurrentPanel(0);
			Assert.True(manager.Changing);
			Assert.True(Engine.RunUntil(() => !manager.Changing, 50));
			Assert.Same(forge, manager.CurrentPanel);
			Assert.Same(shop, manager.PrevPanel);
			// The manager hears a panel's tweens finish before the panel itself does.
			Assert.Equal(new[] { "start changing", "ShopPanel deactivating", "changed", "ForgePanel activating", "ShopPanel deactivated", "stop changing", "ForgePanel activated" }, events);
			Assert.Equal(Vector3.zero, shop.transform.localPosition);

			forge.Back();
			Assert.True(Engine.RunUntil(() => !manager.Changing, 50));
			Assert.Same(shop, manager.CurrentPanel);
		}
	}
}
