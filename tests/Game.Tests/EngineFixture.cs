using System;
using System.Collections.Generic;
using System.IO;
using com.fenbenix.td.core;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Every test starts on an empty engine, with PlayerPrefs in a folder of its own.
	/// </summary>
	public abstract class EngineFixture : IDisposable
	{
		protected readonly string PrefsFolder = Path.Combine(Path.GetTempPath(), "td-tests-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Every error and exception logged while the test runs (handlers called by messages log
		/// their exceptions instead of throwing).
		/// </summary>
		protected readonly List<string> Errors = new List<string>();

		protected EngineFixture()
		{
			Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", PrefsFolder);
			Engine.Reset();
			UnityEngine.Random.InitState(1); // the same rolls on every run
			Debug.Logged += Logged;
		}

		void Logged(string text, LogType type)
		{
			if (type == LogType.Error || type == LogType.Exception) Errors.Add(text);
		}

		/// <summary>
		/// Adds a component to a new object with its fields set before Awake, as a scene gives them.
		/// </summary>
		protected static T SceneObject<T>(string name, Action<T> fields = null) where T : Component
		{
			var go = new GameObject(name);
			go.SetActive(false);
			T component = go.AddComponent<T>();
			fields?.Invoke(component);
			go.SetActive(true);
			return component;
		}

		/// <summary>
		/// The entity's current value of a modifier field.
		/// </summary>
		protected static float Field(GameEntity entity, ModifierFieldTypes type)
		{
			return entity.modifierComponent.currentModifier.GetFieldByType(type).modValue;
		}

		public void Dispose()
		{
			Debug.Logged -= Logged;
			Engine.Reset();
			if (Directory.Exists(PrefsFolder)) Directory.Delete(PrefsFolder, true);
		}
	}
}
