/*
 * Tests the object model in two parts: applying difference trees of named nodes to game objects,
 * and an observer that calls its listeners by priority. The diff tests build trees with Node, pass
 * them to Updater.Update, and then check the object's members, its change events and its errors.
 */
using System.Collections.Generic;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using Xunit;

namespace Game.Tests
{
	public class ObjectModelTests : EngineFixture
	{
		/// <summary>
		/// Builds a tree node whose children are copied into a new list, so leaving out children
		/// gives an empty list rather than null.
		/// </summary>
		static DifferenceTreeNode Node(string name, string data, NodeActions action = NodeActions.Update, params DifferenceTreeNode[] children)
		{
			return new DifferenceTreeNode { Name = name, Data = data, Action = action, Children = new List<DifferenceTreeNode>(children) };
		}

		[Fact]
		public void ADiffUpdatesTheObjectAndRaisesOneChangeForWhatItChanged()
		{
			var player = new Player { Name = "Old" };
			var changed = new List<PropertiesChangedEventArgs>();
			player.PropertiesChanged += (sender, e) => changed.Add(e);

			// The child data is text, and "42" is parsed into the int Score.
			Updater.Update(Node("root", null, NodeActions.Update, Node("Name", "Ann"), Node("Score", "42")), player);

			Assert.Equal("Ann", player.Name);
			Assert.Equal(42, player.Score);
			Assert.Contains(changed, e => e.Contains("Name"));
			Assert.Contains(changed, e => e.Contains("Score"));

			// A Remove node puts Score back to 0, and Name, which the tree leaves out, keeps
			// "Ann".
			Updater.Update(Node("root", null, NodeActions.Update, Node("Score", null, NodeActions.Remove)), player);
			Assert.Equal(0, player.Score);
			Assert.Equal("Ann", player.Name);
		}

		[Fact]
		public void ASetNodeStartsAnObjectAfreshAndAMalformedNumberNamesItsNode()
		{
			var player = new Player { Name = "Old", Score = 7 };

			// Set starts the object again, so Score, which the tree leaves out, falls from 7 to 0.
			player = Updater.Update(Node("root", null, NodeActions.Set, Node("Name", "New")), player);
			Assert.Equal("New", player.Name);
			Assert.Equal(0, player.Score);

			var error = Assert.Throws<UpdaterException>(() => Updater.Update(Node("root", null, NodeActions.Update, Node("Score", "lots")), player));
			Assert.Contains("Score", error.Message);
		}

		[Fact]
		public void ADeckWithNoCollectionAnswersNoCardForItsSlotsCardId()
		{
			// The child named "0" is taken as the deck's slot at index 0.
			Deck deck = Updater.Update(Node("root", null, NodeActions.Update, Node("0", null, NodeActions.Update, Node("Index", "0"), Node("CardId", "c1"))), new Deck());

			Assert.Equal("c1", deck[0].CardId);
			Assert.Null(deck[0].Card);
		}

		class Listener : IListener
		{
			public List<int> heard;
			public bool answer = true;
			public object listenerObject { get; set; }
			public int priority { get; set; }
			public bool OnPropogateEvent(string MethodName, params object[] arguments) { heard.Add(priority); return answer; }
		}

		[Fact]
		public void TheHigherPriorityListenerHearsFirstAndItsFalseStopsTheLowerOnes()
		{
			var heard = new List<int>();
			var observer = new Observer();
			// Listeners are added in the order 1, 3, 2, but they are heard in the order 3, 2, 1.
			foreach (int priority in new[] { 1, 3, 2 })
				observer.AddListener(new Listener { heard = heard, priority = priority });

			Assert.True(observer.InvokeOnListeners("Event"));
			Assert.Equal(new[] { 3, 2, 1 }, heard);

			heard.Clear();
			// The priority 5 listener is heard first, and its false answer stops the listeners
			// after it.
			observer.AddListener(new Listener { heard = heard, priority = 5, answer = false });
			Assert.False(observer.InvokeOnListeners("Event"));
			Assert.Equal(new[] { 5 }, heard);
		}
	}
}
