/*
 * An enemy that ties its life to a set of totem enemies. When the game state becomes Initialized,
 * it collects pooled enemies of type Totems whose OnDie event text is DEMON_TOTEM_DIE. Once its
 * spawn animation ends, it draws one line effect from itself to each collected totem. A
 * DEMON_TOTEM_DIE event releases the beam of the sending totem, and ALL_DEMON_TOTEM_DEAD makes the
 * portal die. The global handlers are added in Awake and removed on Reset or in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

public class PortalEnemyEntity : BaseEnemyEntity
{
	/// <summary>
	/// Filled in GameStateHasChanged when the state becomes Initialized.
	/// </summary>
	private List<BaseEnemyEntity> _demonTotemsList;
	/// <summary>
	/// Maps each linked totem to the line renderer of its beam; an entry is removed when that
	/// totem's die event arrives.
	/// </summary>
	private Dictionary<BaseEnemyEntity, LineRenderer> _lineRenderers;
	private GameEntity _fx;

	public override void Awake()
	{
		base.Awake();
		GlobalEventManager.Instance.AddEventHandler(GameEntityEvents.ALL_DEMON_TOTEM_DEAD, OnAllDemonTotemDead);
		GlobalEventManager.Instance.AddEventHandler(GameEntityEvents.DEMON_TOTEM_DIE, OnDemonTotemDead);
		GameManager.Instance.onStateChanged += new EventHandler(GameStateHasChanged);
		_demonTotemsList = new List<BaseEnemyEntity>();
		_lineRenderers = new Dictionary<BaseEnemyEntity, LineRenderer>();
	}

	protected override void SpawnAnimAnimationEnded()
	{
		base.SpawnAnimAnimationEnded();

		// The Count check keeps beams from being built a second time while any still exist; with
		// no totems collected, nothing is drawn.
		if(_lineRenderers.Count == 0)
		{
			foreach(BaseEnemyEntity enemy in _demonTotemsList)
			{
				// Each totem gets its own session effect, and _fx ends up holding the last one
				// fetched.
				_fx = Library.instance.GetSessionFXObjectByName("demon_totem_fx");
				_fx.info.transform.position = new Vector3(0, 0, 0);

				LineRenderer lRenderer = _fx.GetComponent<LineRenderer>();
				// Point 0 is the portal's position plus its mesh offset and point 1 is the
				// totem's, so the beam joins the two meshes rather than their pivots.
				Vector3 pos = info.transform.position;
				pos += moveComponent.meshOffsetVector;
				lRenderer.SetPosition(0, pos);
				pos = enemy.info.transform.position;
				pos += enemy.moveComponent.meshOffsetVector;
				lRenderer.SetPosition(1, pos);
				// Dictionary.Add throws if the same totem appears twice in the list.
				_lineRenderers.Add(enemy, lRenderer);
			}
		}
	}

	private void GameStateHasChanged(object state, EventArgs e)
	{
		if((GameStates)state == GameStates.Initialized)
		{
			foreach(BaseEnemyEntity enemy in WavesManager.Instance.EnemyPool.AllObjects)
			{
				// Only totems whose OnDie event carries the DEMON_TOTEM_DIE text are linked, so
				// other totem kinds get no beam.
				if(enemy.entitySL.type != null && enemy.entitySL.type == GameEntityTypes.Totems && enemy.entitySL.entityEvents != null
					&& enemy.entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDie) != null &&
					enemy.entitySL.entityEvents.GetEventByName(GameEntityEventNames.OnDie).text == GameEntityEvents.DEMON_TOTEM_DIE)
				{
					_demonTotemsList.Add(enemy);
				}
			}
		}
		if((GameStates)state == GameStates.Reset)
		{
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.ALL_DEMON_TOTEM_DEAD, OnAllDemonTotemDead);
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.DEMON_TOTEM_DIE, OnDemonTotemDead);
		}
	}

	public void OnDemonTotemDead(object sender, EventArgs e)
	{
		// Senders that are not enemies, or that have no beam in the map, are ignored.
		if(sender is BaseEnemyEntity)
		{
			LineRenderer lRenderer;
			if(_lineRenderers.TryGetValue((BaseEnemyEntity)sender, out lRenderer))
			{
				_lineRenderers.Remove((BaseEnemyEntity)sender);
				// Releases only the effect that carries this totem's beam.
				lRenderer.GetComponent<GameEntity>().Release();
			}
		}
	}

	public void OnAllDemonTotemDead(object sender, EventArgs e)
	{
		Die();
	}

	void OnDestroy()
	{
		// The null check lets teardown pass when the event manager singleton no longer exists.
		if(GlobalEventManager.Instance != null)
		{
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.ALL_DEMON_TOTEM_DEAD, OnAllDemonTotemDead);
			GlobalEventManager.Instance.RemoveEventHandler(GameEntityEvents.DEMON_TOTEM_DIE, OnDemonTotemDead);
		}
	}
}
