/*
 * Developer console: text typed into a UIInput, or picked from a popup list, is matched in Enter
 * against the names of Order values, an optional numeric argument is parsed, and the matching
 * cheat runs on the profile, game state, camera or waves. Show toggles the input together with its
 * popup, button and close image, and Start calls it once when an input is found. Update lets
 * Escape leave the free camera mode that the freecamera command turns on. Currency, experience and
 * achievement commands act only while TransactionManager reports offline, and then save the
 * profile.
 */
using System;

using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.utils;
using com.fenbenix.td.logic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.model;


public class ConsoleManager : BaseMediator
{	
	private UIInput _textField;
	
	public UIPopupList		popupList;
	public UIButtonMessage	doButton;
	public UISprite			closeImage;
	
	/// <summary>
	/// ActiveRecharge and freecamera are set by the commands of the same names; isActive mirrors
	/// whether the input field is shown.
	/// </summary>
	public bool isActive, ActiveRecharge = true, openAllPanel, freecamera;
	
	private GameObject _mouseCursorController;
	
	public override void Start()
	{
		base.Start();
		
		_textField = gameObject.GetComponentInChildren<UIInput>();

		if( null != _textField )
		{
			Show();
			
			_mouseCursorController = GameObject.Find( "MouseCursor" );
		}
	}
	
	public void Show()
	{
		// The popup, button and close image read the field's state before the field itself is
		// toggled, so all of them flip to the same new state, which isActive then records.
		popupList.gameObject.SetActiveRecursively( !_textField.gameObject.active );
		doButton.gameObject.SetActiveRecursively( !_textField.gameObject.active );
		closeImage.enabled = !_textField.gameObject.active;
		
		_textField.gameObject.SetActiveRecursively( !_textField.gameObject.active );
		
		isActive = _textField.gameObject.active;
	}

	public override void Update()
	{
		base.Update();
		
		// Escape undoes the freecamera command: it re-enables the mouse cursor object and the
		// system cursor and resets the camera.
		if( Input.GetKeyDown( KeyCode.Escape ) && freecamera )
		{
		    freecamera = false;
		    
		    CameraManager.Instance.FreeCamera.enabled = false;

		    if( null != _mouseCursorController )
		    {
			    _mouseCursorController.SetActiveRecursively( true );
		    }
			
			CameraManager.Instance.ResetToDefault();
			
			Screen.showCursor = true;
		}
	}

	public void OnSelectionChange( string selectedItemName )
	{
		if( null != _textField )
		{
			_textField.text = selectedItemName;
			
			// The text is written again after the popup is reset to "cheats", so the field ends up
			// holding the chosen item.
			popupList.selection = "cheats";
			
			_textField.text = selectedItemName;
		}
	}
	
	public void Enter()
	{
		string command = _textField.text;
		
		// Order.MAX stays selected when no name matches, and the switch has no case for it, so an
		// unknown command does nothing.
		Order order = Order.MAX;
		
		int cardIndex = 0;
		
		string cardName = string.Empty;
		
		// Each of the first 21 Order values is tested as a prefix of the command. There is no
		// break, so when several names match, the highest index wins.
		for ( int i = 0; i < 21; i++ )
		{
			Order value = (Order)i;
			
			if ( command.StartsWith( value.ToString() ) ) 
			{
				order = (Order)i;
				
				// Only commands outside this list take an argument, read after the name plus one
				// separator character: "addgold 500" gives cardName "500" and cardIndex 500.
				if ( order != Order.newname
					&& order != Order.winlevel 
					&& order != Order.loselevel
					&& order != Order.saveprofile 
					&& order != Order.killall
					&& order != Order.restart
					&& order != Order.standardset
					&& order != Order.connect
					&& order != Order.openallitemencyclopedia
					&& order != Order.updatespecialoffer )
				{
					// A bare command makes Substring throw, and a non-numeric argument makes
					// int.Parse throw. Either way the error is logged and cardIndex stays 0,
					// though cardName keeps text such as a card name.
					try 
					{
						cardName = command.Substring( ((Order)i).ToString().Length + 1 );
						cardIndex = int.Parse( command.Substring(((Order)i).ToString().Length + 1));
					} 
					catch (Exception ex) 
					{
						Logger.LogInfo("Trying to parse console command as a string "+ex.Message);
					}
				}
			}
		}
		
		switch( order )
		{
			case ( Order.resetachieves ):
			{
				if (TransactionManager.Instance.IsOffline)
				{
					// Notifications are locked while each achievement is reset, and unlocked after
					// the save.
					ProfileManager.Instance.Profile.LockNotification();
					foreach( Achieve tutorTask in ProfileManager.Instance.Profile.Achieves.Values )
					{
						tutorTask.Completed = false;
						tutorTask.Progress = 0;
					}
					
					ProfileStorage.Instance.SaveCurrentProfile( ProfileParts.Achieves );
					ProfileManager.Instance.Profile.UnlockNotification( true );
				}
			}
			break;
			
			case ( Order.addgold ):
			{
				if (TransactionManager.Instance.IsOffline)
				{
					ProfileHelper.AddMoney( cardIndex , Currency.Gold , ProfileManager.Instance.Profile );
					ProfileStorage.Instance.SaveCurrentProfile( ProfileParts.Main );
				}
			}
			break;
			
			case ( Order.standardset ):
			{
				if (TransactionManager.Instance.IsOffline)
				{
					ProfileParts profileParts = ProfileParts.Main;
					
					ProfileHelper.AddMoney( 1000 , Currency.Gold , ProfileManager.Instance.Profile );
					
					ProfileHelper.AddMoney( 10000 , Currency.Silver , ProfileManager.Instance.Profile );
					
					// profileParts starts as Main and is passed by ref, so whatever AddExp leaves
					// in it decides which parts are saved.
					ProfileHelper.AddExp( 28000 , ProfileManager.Instance.Profile , ref profileParts );
					
					ProfileManager.Instance.Profile.openAllPanels = true; 
					
					ProfileStorage.Instance.SaveCurrentProfile( profileParts );
				}
			}
			break;
			
			case ( Order.addsilver ):
			{
				if (TransactionManager.Instance.IsOffline)
				{
					ProfileHelper.AddMoney( cardIndex , Currency.Silver , ProfileManager.Instance.Profile );
					ProfileStorage.Instance.SaveCurrentProfile( ProfileParts.Main );
				}
			}
			break;
			
			case ( Order.collectionlimit ):
			{
				// Unlike the currency commands, this runs online too and is not saved here.
				ProfileManager.Instance.Profile.CardLimit = cardIndex ;
			}
			break;
			
			case ( Order.addprime ):
			{
				if ( GameManager.Exists )
				{
					
					// Builds a one-field modifier that adds cardIndex to Gold as a real value,
					// leaving the default value untouched, and applies it to the running game.
					Modifier m = new Modifier();
					
					ModifierField f = new ModifierField();
					
					f.isApplyToDefault = false;
					
					f.valueType.type = ModifierValueTypes.isRealValue;
					
					f.modType = ModifierFieldTypes.Gold;
					
					f.modValue = cardIndex;
					
					f.defaultValue = f.modValue;
					
					f.applyType = ModifierApplyTypes.Additive;
					
					m.AddField( f );
					
					GameManager.Instance.modifierComponent.ApplyModifier( m , false );
				}
			}
			break;
			
			case (Order.activerecharge):
			{
				// Any non-zero argument turns the flag on; zero, or a missing or non-numeric
				// argument, turns it off.
				ActiveRecharge = ( cardIndex == 0 ) ? false : true; 
			}
			break;
			
			case ( Order.openlevel ):
			{
				// Zero opens every locked story level, fetched by 1-based index; any other value
				// opens just that level, whatever its status.
				if ( cardIndex == 0 )
				{
					for ( int i = 0; i < ProfileManager.Instance.Profile.StoryLevels.Count ; ++i )
					{
						LevelStatistic curTestedLevelElement = ProfileManager.Instance.Profile.GetLevelByIndex( i + 1 );
						
						if ( curTestedLevelElement.Status == LevelStatus.Locked )
						{
							curTestedLevelElement.Status = LevelStatus.Open;
						}
					}
				}
				else
				{
					LevelStatistic curTestedLevelElement = ProfileManager.Instance.Profile.GetLevelByIndex( cardIndex );
					
					curTestedLevelElement.Status = LevelStatus.Open;
				}
			}
			break;
			
			case ( Order.addexpa ):
			{
				if (TransactionManager.Instance.IsOffline)
				{
					ProfileParts profileParts = ProfileParts.Main;
				
					ProfileHelper.AddExp( cardIndex , ProfileManager.Instance.Profile , ref profileParts );
					
					ProfileStorage.Instance.SaveCurrentProfile( profileParts );
				}
			}
			break;
			
			case ( Order.winlevel ):
			{
				if( GameManager.Exists )
				{
	                // Win passes through GameOver first, the UI camera is locked in between, and
	                // the play state is cleared last; loselevel follows the same order.
	                GameManager.Instance.SetState(GameStates.GameOver, EventArgs.Empty);
	                GUIUtils.LockUICamera(true);
	                GameManager.Instance.SetState(GameStates.Win, new GameStateEventArgs(GameStates.Win, GameManager.Instance.gameOverDelay));
					GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
				}
			}
			break;
			
			case ( Order.loselevel ):
			{
				if( GameManager.Exists )
				{
					GameManager.Instance.SetState(GameStates.GameOver, new GameStateEventArgs(GameStates.Lose, 0.0f));
					GUIUtils.LockUICamera(true);
					GameManager.Instance.SetState(GameStates.Lose, new GameStateEventArgs(GameStates.Lose, GameManager.Instance.gameOverDelay));
					GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
				}
			}
			break;
			
			case ( Order.openallpanel ):
			{
				ProfileManager.Instance.Profile.openAllPanels = ( cardIndex == 0 ) ? false : true; 
			}
			break;
			
			case ( Order.connect ):
			{
			}
			break;
			
			case ( Order.freecamera ):
			{
				// Enabling hides both cursors and calls Show, which toggles the console input;
				// disabling restores the cursors and the default camera, as Escape does in Update.
				freecamera = ( cardIndex == 0 ) ? false : true; 
				
				CameraManager.Instance.FreeCamera.enabled = freecamera;
				
				if(!freecamera)
				{
					if( null != _mouseCursorController )
					{
						_mouseCursorController.SetActiveRecursively( true );
					}
					CameraManager.Instance.ResetToDefault();
					
					Screen.showCursor = true;
				}
				else 
				{
					Screen.showCursor = false;
					
					if( null != _mouseCursorController )
					{
						_mouseCursorController.SetActiveRecursively( false );
					}
					Show();
				}
			}
			break;
			
			case ( Order.killall ):
			{
				if( null != WavesManager.Instance )
				{
					WavesManager.Instance.AffectAllWithMagic( Cards.Kill_All_magic );
				}
			}
			break;
			
			case ( Order.restart ):
			{
				if( GameManager.Exists )
				{
					GameManager.Instance.SetState( GameStates.Reset, EventArgs.Empty );
					GameManager.Instance.SetPlayState( GamePlayStates.None, EventArgs.Empty );
	   			}
			}
			break;
			
			case ( Order.saveprofile ):
			{
				// Writes the serialized current profile to a fixed text file path.
				FileUtils.WriteStringToFile( ProfileStorage.Instance.GetProfileString( ProfileManager.Instance.Profile ) , "Assets/Resources/TextResources/Profiles/temp_profile.txt" ) ;
			}
			break;
			
			case ( Order.addcard ):
			{
				int index;
				
				// cardName, not cardIndex, is parsed again here so that a name argument can still
				// match below.
				bool isStrNum = int.TryParse( cardName , out index );
				
				// "addcard 0" raises the card limit to 50 and collects every tower, magic and
				// enchant card.
				if( index == 0 && isStrNum )
				{
					ProfileManager.Instance.Profile.CardLimit = 50;
				}
				
				ProfileParts profileParts = ProfileParts.Main;
				
				// globalIndex counts only tower, magic and enchant cards, in Cards order, so
				// "addcard 3" collects the third such card; a name matches regardless of case.
				int globalIndex = 0;
				
				foreach( Cards value in Enum.GetValues( typeof( Cards ) ) )
				{
					// A card that fails to build is logged as a warning and skipped, so one bad
					// value does not stop the loop.
					try 
					{
						Card newCard = ProfileHelper.CreateCard( value );
						
						if( newCard.Params.Category == CardCategories.Tower || newCard.Params.Category == CardCategories.Magic || newCard.Params.Category == CardCategories.Enchant )
						{
							globalIndex++;
							
							if( value.ToString().ToUpper() == cardName.ToUpper() || ( index == globalIndex && isStrNum ) || ( index == 0 && isStrNum ) )
							{
								ProfileHelper.CollectCard( newCard , ProfileManager.Instance.Profile , ref profileParts ) ;
							}
						}
					}
					catch (Exception ex) 
					{
						Logger.LogWarning(ex.Message);
					}
				}
				
				ProfileStorage.Instance.SaveCurrentProfile( profileParts );
			}
			break;
			
			case ( Order.newname ):
			{
			}
			break;
			
			case ( Order.openallitemencyclopedia ):
			{
				GameObject encyclopediaGameObject = GameObject.Find( "EncyclopediaPanel" );
				
				if ( encyclopediaGameObject != null )
				{
					PanelEncyclopediaController encyclopediaCtrl = encyclopediaGameObject.GetComponent<PanelEncyclopediaController>();
					// Each use flips the encyclopedia's open-all flag; nothing happens if no
					// EncyclopediaPanel is found.
					encyclopediaCtrl.openAllItems = !encyclopediaCtrl.openAllItems;
				}
			}
			break;
			
			case ( Order.updatespecialoffer ):
			{
				// Only the PersonalShop part is saved.
				ProfileParts profileParts = ProfileParts.PersonalShop;
				
				// The personal shop is replaced by a single card under its id, then saved.
				ProfileManager.Instance.Profile.PersonalShop.Clear();
				
				Card offer = ProfileHelper.CreateCard( Cards.L_Air_tower );
				
				ProfileManager.Instance.Profile.PersonalShop.Add( offer.Id, offer );
				
				ProfileStorage.Instance.SaveCurrentProfile( profileParts );
			}
			break;
		}
	}
}
