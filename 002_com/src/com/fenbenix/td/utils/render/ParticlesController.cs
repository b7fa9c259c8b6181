using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.utils.render
{
	/// <summary>
	/// The legacy particle emitters of an object, by name: emitting, stopping and clearing them
	/// one by one or all together (the ParticleEmitter twin of ParticleSystemComponent).
	/// </summary>
	public class ParticlesController
	{
		/// <summary>
		/// A duplicate name is rejected with a warning; the first emitter stays.
		/// </summary>
		private readonly Dictionary<string, ParticleEmitter> _emitters = new Dictionary<string, ParticleEmitter>();
		private float _maxTime;

		/// <summary>
		/// The longest particle life (maxEnergy) of the emitters added, in seconds.
		/// </summary>
		public float MaxTime
		{
			get { return _maxTime; }
		}

		public int Count
		{
			get { return _emitters.Count; }
		}

		public void AddEmitter(ParticleEmitter emitter, string name)
		{
			if (_emitters.ContainsKey(name))
			{
				Logger.LogWarning("WARNING: Emitter with name " + name + " is already in the list");
				return;
			}

			_emitters.Add(name, emitter);
			if (_maxTime < emitter.maxEnergy)
				_maxTime = emitter.maxEnergy;
		}

		/// <summary>
		/// Null with a warning when there is no emitter of that name.
		/// </summary>
		public ParticleEmitter GetEmitter(string name)
		{
			ParticleEmitter emitter;
			if (_emitters.TryGetValue(name, out emitter))
				return emitter;

			Logger.LogWarning("WARNING: No emitter with name " + name + " in the list");
			return null;
		}

		public ParticleEmitter Emit(string name)
		{
			ParticleEmitter emitter;
			if (!_emitters.TryGetValue(name, out emitter))
				return null;

			emitter.emit = true;
			return emitter;
		}

		public void Stop(string name)
		{
			ParticleEmitter emitter;
			if (_emitters.TryGetValue(name, out emitter))
				emitter.emit = false;
		}

		/// <summary>
		/// Emits the named emitter and stops the others.
		/// </summary>
		public ParticleEmitter EmitAndStopOthers(string name)
		{
			ParticleEmitter emitted = Emit(name);
			foreach (KeyValuePair<string, ParticleEmitter> emitter in _emitters)
			{
				if (emitter.Key != name)
					emitter.Value.emit = false;
			}
			return emitted;
		}

		public void EmitAll()
		{
			foreach (ParticleEmitter emitter in _emitters.Values)
				emitter.emit = true;
		}

		public void StopAll()
		{
			foreach (ParticleEmitter emitter in _emitters.Values)
				emitter.emit = false;
		}

		/// <summary>
		/// Stops every emitter and clears the particles already out.
		/// </summary>
		public void KillAll()
		{
			foreach (ParticleEmitter emitter in _emitters.Values)
			{
				emitter.emit = false;
				emitter.ClearParticles();
			}
		}
	}
}
