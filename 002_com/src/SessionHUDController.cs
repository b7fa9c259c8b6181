/*
 * Switches the session HUD's panels in response to game and play state events, and places the
 * tower upgrade menu over a selected tower. Win, Exit, SessionSuccess and SessionFailed turn the
 * current SessionState into a SessionAction, clear it and submit it through ProfileManager. For
 * Win and SessionSuccess, the returned reward goes to the loot panel or the end-game panel once
 * the transaction is done. Most panels are addressed by fixed index; the empty and in-play panels
 * are looked up by name. Closing the tower menu hides the tower's area, drops the reference and
 * moves the menu off screen.
 */
using System;

using UnityEngine;

using com.fenbenix.td.transaction;
using com.fenbenix.td.core;

/// <summary>
/// Session scene controller
/// </summary>
public class SessionHUDController : Mediator {

#region private methods
#region Variables

	/// <summary>
	/// The panel manager.
	/// </summary>
	protected UIPanelManager _panelManager;

	private SessionTowerMenuUIPanelController _towerMenu;

	private string _keyReward;
	private Camera _gameCamera;
	private Camera _uiCamera;
	/// <summary>
	/// Follows the last panel switch made by ShowHUD, for the debug toggle in Update.
	/// </summary>
	private bool _isHUDVisible = true;

#endregion
	
#region MonoBehaviour Methods
			
	public override void Awake() {
		base.Awake();

		_panelManager = GetComponent<UIPanelManager>();

		GameManager.Instance.onStateChanged		+= GameStateHasChanged;
		GameManager.Instance.onPlayStateChanged	+= GamePlayStateHasChanged;

		if ( null != ScreenResolutionManager.Instance ) {
			ScreenResolutionManager.Instance.ChangedResolution += Handle_resolutionManagerChangedResolution;
		}// if

		// Expects a child named "TowerUpgradePanel" that carries the tower menu controller.
		_towerMenu = SearchForGameObject(info.transform, "TowerUpgradePanel").GetComponent<SessionTowerMenuUIPanelController>();

		// The UI camera is found from this object's layer. The game camera is found lazily in
		// PlaceTowerMenu from the tower's layer.
		_uiCamera = NGUITools.FindCameraForLayer (info.gameObject.layer);
	} // Awake

	public override void Update() {
		base.Update();
		// The H key toggles the HUD only on the StandaloneDebug platform.
		if (Platforms.platform == Platform.StandaloneDebug) {
			if(Input.GetKeyDown(KeyCode.H)) {
				ShowHUD(!_isHUDVisible);
			} // if 
		} // if 
	} // Update

	/// <summary>
	/// Closes any open tower menu: it hides the tower's range area, clears the tower and moves the
	/// menu up to twice the screen height.
	/// </summary>
	private void Handle_resolutionManagerChangedResolution (object sender, EventArgs e)
	{
		if (null != _towerMenu && null != _towerMenu.alteringTower) {
			_towerMenu.alteringTower.ShowArea( false );
			_towerMenu.alteringTower = null;
			_towerMenu.info.transform.position = new Vector3(0, Screen.height * 2, _towerMenu.startPosition.z);
		}// if
	}// Handle_resolutionManagerChangedResolution

	private void GameStateHasChanged(object state, EventArgs e)
	{
		// start
		if (GameStates.Start == (GameStates)state) {
			if( null != _panelManager ) {
				_panelManager.StartSetCurrentPanel(0);
			} // if
		} // if
		
		// win
		else if (GameStates.Win == (GameStates)state) {
			// SessionState is cleared right after being turned into an action, so this null check
			// keeps a repeated Win from submitting twice.
			if ( null != GameManager.Instance.SessionState ) {
				SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
				GameManager.Instance.SessionState = null;
				
				// The reward panel opens only when the transaction is done; see
				// SessionWinTransaction_Done.
				ProfileManager.Instance.SessionOver( action ).Done += SessionWinTransaction_Done;
			} // if
			if ( null != _panelManager ) {
				_panelManager.StartSetCurrentPanel(0);
			} // if

		}// if
		
		// lose
		else if (GameStates.Lose == (GameStates)state) {
			if ( null != _panelManager ) {
				_panelManager.StartSetCurrentPanel(1);
			} // if 
		} // if
				
		// exit
		else if (GameStates.Exit == (GameStates)state) {
			if ( null != GameManager.Instance.SessionState ) {
				SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
				GameManager.Instance.SessionState = null;
				
				// Exit submits the session without waiting for a result, then drops the resolution
				// subscription.
				ProfileManager.Instance.SessionOver( action );
			} // if

			if ( null != ScreenResolutionManager.Instance ) {
				ScreenResolutionManager.Instance.ChangedResolution -= Handle_resolutionManagerChangedResolution;
			} // if
			
		} // if
		// Reset ends the audio, goes back to the start panel and, further down, closes any open
		// tower menu.
		if (GameStates.Reset == (GameStates)state) {
			AudioManager.Instance.EndAudio(true, true, false, false);
			// The level starts again from its start panel.
			_panelManager.StartSetCurrentPanel(_panelManager.initPanelIndex);
		} // if
		if (GameStates.SessionSuccess == (GameStates)state) {
			// SessionSuccess submits and waits for the reward as Win does. SessionFailed submits
			// and shows panel 6 at once.
			SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
			GameManager.Instance.SessionState = null;
			
			ProfileManager.Instance.SessionOver(action).Done += SessionWinTransaction_Done;
		} // if
		if (GameStates.SessionFailed == (GameStates)state) {
			SessionAction action = GameManager.Instance.SessionState.CreateSessionAction();
			GameManager.Instance.SessionState = null;

			ProfileManager.Instance.SessionOver(action);
			_panelManager.StartSetCurrentPanel(6);

		} // if
		if (GameStates.Reset == (GameStates)state && null != _towerMenu && null != _towerMenu.alteringTower) {
			_towerMenu.alteringTower.ShowArea( false );
			_towerMenu.alteringTower = null;
			_towerMenu.info.transform.position = new Vector3(0, Screen.height * 2, _towerMenu.startPosition.z);
		} // if
	} // GameStateHasChanged

	/// <summary>
	/// The handler unsubscribes itself first, so it runs once per transaction. On error no panel is
	/// shown. Random modes pass the reward to the loot panel at index 5; every other mode passes it
	/// to the end-game panel at index 2.
	/// </summary>
	private void SessionWinTransaction_Done(ITransaction sender) {
		sender.Done -= SessionWinTransaction_Done;
		if (null == sender.Error) {
			var reward = (sender.GetResult() as SessionActionResult).Return;
			
			if (GameModesExpansions.IsRandom(LevelManager.Instance.CurrentMode)) {
				((LootMiniGameManager)_panelManager.panels[5].GetComponent<LootMiniGameManager>()).SessionReward = reward;
				_panelManager.StartSetCurrentPanel(5);
			} else {
				((EndGamePanelController)_panelManager.panels[2].GetComponent<EndGamePanelController>()).SessionReward = reward;
				_panelManager.StartSetCurrentPanel(2);
			}
		} // if
	} // SessionWinTransaction_Done

	private void GamePlayStateHasChanged(object state, EventArgs e)
	{
		// InPlay
		if (GamePlayStates.SwitchToTowerMenu == (GamePlayStates)state) {
			if ( null != _towerMenu ) {
				// Only a tower selection opens the menu. Any other selection clears the tower and
				// moves the menu to twice the screen width.
				if ( (e is EntitySelectedEventArgs) && ((EntitySelectedEventArgs)e).selectedEntity is BaseTowerEntity) {
					_towerMenu.alteringTower = (BaseTowerEntity)((EntitySelectedEventArgs)e).selectedEntity;

					PlaceTowerMenu();
					_towerMenu.InitPanel();
				}// if
				else {
					_towerMenu.alteringTower = null;
					_towerMenu.info.transform.position = new Vector3(Screen.width * 2, 0, 0);
				} // if else
			} // if 
		} // if
		// InPlay
		else if (GamePlayStates.StageNotification == (GamePlayStates)state || GamePlayStates.ApplyMagic == (GamePlayStates)state || GamePlayStates.StageSelection == (GamePlayStates)state || GamePlayStates.Shop == (GamePlayStates)state) {

			// Stage notifications, spell casting, stage selection and the shop all close an open
			// tower menu.
			if ( null != _towerMenu && null != _towerMenu.alteringTower ) {
					_towerMenu.alteringTower.ShowArea( false );
					_towerMenu.alteringTower = null;
					_towerMenu.info.transform.position = new Vector3(0, Screen.height * 2, _towerMenu.startPosition.z);
			}// if
		}
		else if (GamePlayStates.TalkNotification == (GamePlayStates)state) {
			if (null != _towerMenu && null != _towerMenu.alteringTower) {
				_towerMenu.alteringTower.ShowArea( false );
				_towerMenu.alteringTower = null;
				_towerMenu.info.transform.position = new Vector3(0, Screen.height * 2, _towerMenu.startPosition.z);
			}// if
		}
		else if (GamePlayStates.MiniGame == (GamePlayStates)state) {
			ShowHUD(false);
		}
		else if (GamePlayStates.None == (GamePlayStates)state && GameStates.Ready != GameManager.Instance.currentGameState) {
			// Before the level starts the start panel stays.
			ShowHUD(true);
		}
	} // GamePlayStateHasChanged
			
#endregion


	/// <summary>
	/// Maps the tower's world position to a viewport point through the game camera, then to a UI
	/// world point through the UI camera, keeping the menu's own z. Example: a tower at the centre
	/// of the game view gives viewport (0.5, 0.5), which lands at the centre of the UI camera's
	/// view.
	/// </summary>
	private void PlaceTowerMenu() {
		if ( null == _towerMenu ) {
			return;
		}
	
		if( null == _gameCamera ) {
			_gameCamera = NGUITools.FindCameraForLayer(_towerMenu.alteringTower.info.gameObject.layer);
		}

		Vector3 towerDropPosition	= _gameCamera.WorldToViewportPoint(_towerMenu.alteringTower.info.transform.position);
		towerDropPosition			= _uiCamera.ViewportToWorldPoint(towerDropPosition);
		towerDropPosition.z			= _towerMenu.startPosition.z;
		
		_towerMenu.info.transform.position = towerDropPosition;
		
		// sound
		AudioManager.Instance.PlayGUISound( "Click_Back" );
	} // PlaceTowerMenu
		
#endregion

#region public methods
		
	// Start button handler 
	public void StartGameButtonHandler() {
		GameManager.Instance.SetState(GameStates.Start, EventArgs.Empty);
	} // StartGameButtonHandler
	
#endregion

	/// <summary>
	/// Returns early when the target panel is already current, so it is not activated again and
	/// _isHUDVisible stays as it was.
	/// </summary>
	public void ShowHUD(bool show) {
		if ( null == _panelManager ) {
			return;
		}

		if ( false == show ) {
			if(_panelManager.CurrentPanelIndex == _panelManager.GetPanelIndexByName("PANEL_Empty")) return;
			_panelManager.StartSetCurrentPanel(_panelManager.GetPanelIndexByName("PANEL_Empty"));
			_isHUDVisible = false;
		} else {
			if(_panelManager.CurrentPanelIndex == _panelManager.GetPanelIndexByName("PANEL_InPlay")) return;
			_panelManager.StartSetCurrentPanel(_panelManager.GetPanelIndexByName("PANEL_InPlay"));
			_isHUDVisible = true;
		}
	} // ShowHUD

	void OnDestroy() {
		if ( null != ScreenResolutionManager.Instance ) {
			ScreenResolutionManager.Instance.ChangedResolution -= Handle_resolutionManagerChangedResolution;
		} // if

		// GameManager.Exists is checked before Instance is touched during teardown.
		if ( GameManager.Exists ) {
			GameManager.Instance.onStateChanged		-= GameStateHasChanged;
			GameManager.Instance.onPlayStateChanged	-= GamePlayStateHasChanged;
		} // if
		
		_panelManager = null;
	} // OnDestroy

} // SessionHUDController
