using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;

/// <summary>
/// ParticleSystemComponent.
/// </summary>
public class ParticleSystemComponent : GameEntityComponent
{
    #region Fields
    /// <summary>
    /// Emitters are keyed by name. A duplicate name is logged and rejected, and the first emitter
    /// added under that name is kept.
    /// </summary>
    private Dictionary<string, ParticleSystem> _emitters;
    /// <summary>
    /// This holds the longest duration of any emitter that was added. It is not lowered when an
    /// emitter is removed.
    /// </summary>
    private float _maxTime;
    #endregion

    #region Properties
    /// <summary>
    /// Gets component's max lifeTime in seconds.
    /// </summary>
    public float MaxTime
    {
        get { return _maxTime; }
    }
    #endregion

    #region MonoBehaviour Life-Cycle
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public ParticleSystemComponent()
    {
        _emitters = new Dictionary<string, ParticleSystem>();
    }
    
    private void OnDestroy()
    {
        if (GameManager.Exists)
        {
            // The handler is unsubscribed here so that the GameManager does not keep calling into
            // a destroyed component.
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
        }
    }
    #endregion

    #region GameEntityComponent
    /// <summary>
    /// onAdd is called when the component is added to a GameEntity
    /// </summary>
    protected override void onAdd()
    {
        base.onAdd();
        if (Owner.info.particleSystems != null)
        {
            if (Owner.info.particleSystems.Length > 0)
            {
                AddParticleSystems(Owner.info.particleSystems);
            }
        }

        if (GameManager.Exists)
        {
            GameManager.Instance.onStateChanged += GameStateHasChanged;
        }
    }

    void GameStateHasChanged(object state, System.EventArgs e)
    {
        if (null != Owner)
        {
            if (null != Owner.info.gameObject)
            {
                // Inactive objects ignore state changes, so effects that were hidden while paused
                // are not resumed.
                if (!Owner.info.gameObject.active)
                {
                    return;
                }
            }
        }

        if ((GameStates)state == GameStates.Pause)
        {
            // Components that update during pause keep their particles running.
            if (!updateOnPauseState)
            {
                PauseAll();
            }
        }
        else if ((GameStates)state == GameStates.Play)
        {
            if (!updateOnPauseState && null != Owner && Owner.isActive)
            {
                if (Owner.info.gameObject.active)
                {
                    ResumeAll();
                }
            }
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns Emitter Count in list.
    /// </summary>
    /// <value>Count</value>
    public int Count
    {
        get { return _emitters.Count; }
    }
    
    /// <summary>
    /// Adds ParticleSystems to the emittersList.
    /// </summary>
    /// <param name="systems">Systems.</param>
    public void AddParticleSystems(ParticleSystem[] systems)
    {
        foreach (ParticleSystem system in systems)
        {
            AddEmitter(system, system.name);
        }
    }
    
    /// <summary>
    /// Adds emitter to the emittersList.
    /// </summary>
    /// <param name="emitter">Emitter.</param>
    public void AddEmitter(ParticleSystem emitter, string name)
    {
        if (!_emitters.ContainsKey(name))
        {
            _emitters.Add(name, emitter);
            if (_maxTime < emitter.duration)
            {
                _maxTime = emitter.duration;
            }
        }
        else
        {
            // Owner must already be set here, because the warning reads the owner's name.
            Logger.LogWarning("WARNING: Emitter with name " + name + " is already in the list on object " + Owner.info.transform.name);
        }
    }
    
    /// <summary>
    /// Gets the emitter by name from list.
    /// </summary>
    /// <returns>The emitter.</returns>
    /// <param name="name">Name.</param>
    public ParticleSystem GetEmitter(string name)
    {
        if (_emitters.ContainsKey(name))
        {
            return _emitters[name];
        }
        else
        {
            Logger.LogWarning("WARNING: No emitter with name " + name + "  in the list object " + Owner.info.transform.name);
            return null;
        }

    }
    
    /// <summary>
    /// Remove emitter from list by name.
    /// </summary>
    /// <param name="name">Name.</param>
    public void RemoveEmitter(string name)
    {
        if (_emitters.ContainsKey(name))
        {
            _emitters.Remove(name);
        }

    }
    
    /// <summary>
    /// Emit emitter by name.
    /// </summary>
    /// <param name="name">Name.</param>
    public ParticleSystem Emit(string name)
    {
        if (_emitters.ContainsKey(name))
        {
            _emitters[name].Play();
            
            return _emitters[name];
        }
        
        return null;
    }
    
    /// <summary>
    /// Stop emitter by name.
    /// </summary>
    /// <param name="name">Name.</param>
    public void Stop(string name)
    {
        if (_emitters.ContainsKey(name))
        {
            _emitters[name].Stop();
        }
    }
    
    /// <summary>
    /// Emit emitter by name and stop others in the emitters list.
    /// </summary>
    /// <param name="name">Name.</param>
    public ParticleSystem EmitAndStopOthers(string name)
    {
        ParticleSystem emittedPS = Emit(name);
        
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                // The comparison uses the dictionary key, which may differ from the
                // ParticleSystem object name when AddEmitter was given a custom name.
                if (emitter.Key != name)
                {
                    emitter.Value.Stop();
                }
            }
        }
        
        return emittedPS;
    }

    /// <summary>
    /// Pause all emitters in list.
    /// </summary>
    public void PauseAll()
    {
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                if (emitter.Value.isPlaying)
                {
                	emitter.Value.Pause(true);
                }
            }
        }
    }

    /// <summary>
    /// Resume all emitters in list.
    /// </summary>
    public void ResumeAll()
    {
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                // Only systems that still have live particles are resumed, so finished effects are
                // not restarted.
                if (emitter.Value.IsAlive())
                {
                	emitter.Value.Play(true);
                }
            }
        }
    }
    
    /// <summary>
    /// Emit the emitter by name then wait and stop it.
    /// </summary>
    /// <param name="name">name of the emitter</param>
    /// <param name="duration">duration before the stop</param>
    public IEnumerator EmitWithDuration(string name, float duration)
    {
        if (_emitters.ContainsKey(name))
        {
            _emitters[name].Play();
            // Stop is called by name after the wait. If the emitter is removed during the wait,
            // the dictionary lookup throws.
            yield return new WaitForSeconds(duration);
            _emitters[name].Stop();            
        }
        else
        {
            yield return null;
        }
    }


    /// <summary>
    /// Emit emitter by name and clear others in the emitters list.
    /// </summary>
    /// <param name="name">Name.</param>
    public void EmitAndKillOthers(string name)
    {
        Emit(name);

        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                if (emitter.Key != name)
                {
                    emitter.Value.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Emit all.
    /// </summary>
    public void EmitAll()
    {
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                emitter.Value.Play();
            }
        }
    }

    /// <summary>
    /// Stops all.
    /// </summary>
    public void StopAll()
    {
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                emitter.Value.Stop();
            }
        }
    }

    /// <summary>
    /// Kills emitters with other names.
    /// </summary>
    /// <param name="name"></param>
    public void Kill(string name)
    {
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                // Every emitter is stopped and cleared except the one whose object name matches,
                // together with its children.
                if (emitter.Value.name != name)
                {
                    emitter.Value.Stop(true);
                    emitter.Value.Clear(true);
                }
            }
        }
    }

    /// <summary>
    /// Kills all.
    /// </summary>
    public void KillAll()
    {
        if (_emitters.Count > 0)
        {
            foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
            {
                emitter.Value.Stop(true);
                emitter.Value.Clear(true);
            }
        }
    }

    /// <summary>
    /// If any emitter is playing this will return true
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            if (_emitters.Count > 0)
            {
                foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
                {
                    if (emitter.Value.isPlaying)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// If any emitter is a loop
    /// </summary>
    public bool IsLoop
    {
        get
        {
            if (_emitters.Count > 0)
            {
                foreach (KeyValuePair<string, ParticleSystem> emitter in _emitters)
                {
                    if (emitter.Value.loop)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    #endregion
}
