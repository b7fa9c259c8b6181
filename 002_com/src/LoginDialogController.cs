/*
 * Runs a nickname entry dialog. OnGUI turns key presses into inputText through MakeValidLogin.
 * Update notices each change, redraws the label and calls Validating, which rejects bad input
 * locally or starts ServerValidating to ask ProfileManager after a delay. SetValid shows the
 * outcome on the accept button, light and hint. Accepting sends the name through SetLoginName, and
 * a successful save raises Confirm and destroys the dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Linq;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;

public class LoginDialogController : MonoBehaviour {
	
	public event EventHandler Confirm;
	public UIButtonController acceptButton;
	public UISprite lightbulbSprite;
	public UILabel hintLabel;
	public UILabel inputLabel;
	public float requestDelay = 1f;
	
	private int _minLength = 4;
	private int _maxLength = 30;
	/// <summary>
	/// Holds the union of all allowed sets, built in Awake. Checks lowercase each character first,
	/// so an uppercase letter passes when its lowercase form is listed.
	/// </summary>
	private string _validChars = string.Empty;
	private string _specialChars = " _-";
	private string _otherChars = "1234567890";
	private string _latinChars = "abcdefgijklmnopqrstuvwxyz";
	private string _cyrillicChars = "абвгдеёжзийклмнопрстуфхцчшщьъэюя";
	
	private string _hintText = string.Empty;
	private string inputText = string.Empty;
	
	/// <summary>
	/// Becomes true when a server check coroutine is started, so the next Validating call stops
	/// that coroutine before deciding again.
	/// </summary>
	private bool _severValidating = false;
	/// <summary>
	/// Starts as null so the first Update differs from the empty inputText and shows the
	/// empty-login hint.
	/// </summary>
	private string _prevText = null;
	/// <summary>
	/// Set while the name is being saved; OnGUI ignores every key until the save reports back.
	/// </summary>
	private bool _setLoginNow = false;
	
	private ITransaction _currentCheckTransaction = null;

	private void Awake () {
		acceptButton.Click += new System.EventHandler(HandleAcceptButtonClick);
		_minLength = GlobalPreferences.Instance.GetValue("loginMinLength").ToInt();
		_maxLength = GlobalPreferences.Instance.GetValue("loginMaxLength").ToInt();
		_specialChars = GlobalPreferences.Instance.GetValue("loginSpecialValidChars").ToString();
		_otherChars = GlobalPreferences.Instance.GetValue("loginOtherValidChars").ToString();
		_latinChars = GlobalPreferences.Instance.GetValue("loginLatinValidChars").ToString();
		_cyrillicChars = GlobalPreferences.Instance.GetValue("loginCyrillicValidChars").ToString();
		_validChars = _specialChars + _otherChars + _latinChars + _cyrillicChars;
	}
	
	private void HandleAcceptButtonClick (object sender, EventArgs e)
	{
		// Accepts only while the last check left the button visible.
		if(acceptButton.IsVisible) {
			SetLoginName(inputText.Trim());
		}
	}
	
	// Use this for initialization
	private void Start () {
		inputText = MakeValidLogin(true, string.Empty);
	}
	
	public void ExitButtonHandler() {
		MessageBoxManager.Instance.Show(Localization.instance.Get("#EXIT_TITLE"), 
			Localization.instance.Get("#EXIT_MESSAGE"),
			Localization.instance.Get("#CANCEL"), null,
			Localization.instance.Get("#EXIT"), DialogExitHandler, false);
	}
	
	private void DialogExitHandler (object sender, ResultEventArgs e)
	{
		if (e.ClikedButton == "ButtonRight") {
			if(ProfileManager.LoginType == com.fenbenix.td.transaction.LoginTypes.Steam && SteamAPIProxy.Instance!=null)
				SteamAPIProxy.Instance.Shutdown();
			
			Application.Quit();
		}
	}
	
	// Update is called once per frame
	private void Update () {
			if(_prevText != inputText) {
				// The bar stands for a caret, which sits at the end because only the end of the
				// text is edited.
				inputLabel.text = inputText + "|";
				_prevText = inputText;
				Validating(requestDelay, inputText);
			}
	}
	
	/// <summary>
	/// In typing mode (init false) the text is cut to the maximum first and only leading spaces are
	/// trimmed, so a space after a word survives. In init mode the whole string is trimmed and cut
	/// last. For example, typing "ab" and then a space keeps "ab ", and a following "c" gives "ab
	/// c".
	/// </summary>
	private string MakeValidLogin(bool init, string source) {
		if(string.IsNullOrEmpty(source)) {
			return string.Empty;
		}
		
		if(!init && source.Length > _maxLength) {
			source = source.Substring(0, _maxLength);
		}
		
		source = RemoveInvalidChars(source);
		
		if(init) {
			source = source.Trim();
		} else {
			source = source.TrimStart(' ');
		}
		
		source = RemoveRepeatSpecialChars(source);
		source = RemoveLangChars(source);
		
		if(init && source.Length > _maxLength) {
			source = source.Substring(0, _maxLength);
		}
		
		return source;
	}
	
	private string RemoveInvalidChars(string source) {
		if(source.Length == 0) return source;
		StringBuilder builder = new StringBuilder();
		foreach(char ch in source) {
			if(_validChars.Contains(Char.ToLower(ch))) {
				builder.Append(ch);
			}
		}
		return builder.ToString();
	}
	
	private string RemoveRepeatSpecialChars(string source) {
		if(source.Length == 0) return source;
		
		StringBuilder builder = new StringBuilder();
		char prevChar = Convert.ToChar(0);
		foreach(char ch in source) {
			// Drops only an immediate repeat of the same special character: "a__b" becomes "a_b",
			// while "a_-b" is kept as it is.
			if(_specialChars.Contains(ch)) {
				if(ch != prevChar) {
					builder.Append(ch);
				}
			} else {
				builder.Append(ch);
			}
			prevChar = ch;
		}
		return builder.ToString();
	}
	
	private string RemoveLangChars(string source) {
		if(source.Length == 0) return source;
		
		string chechChars = null;
		// The first character found in either letter set fixes the script, with the latin set
		// tested first. Characters in neither set are passed over.
		foreach(char ch in source) {
			if(_latinChars.Contains(Char.ToLower(ch))) {
				chechChars = _cyrillicChars;
				break;
			} else if(_cyrillicChars.Contains(Char.ToLower(ch))) {
				chechChars = _latinChars;
				break;
			}
		}
		
		// Once a script is found, every letter of the other script is removed. With no letters at
		// all the text comes back unchanged.
		if(!string.IsNullOrEmpty(chechChars)) {
			StringBuilder builder = new StringBuilder();
			foreach(char ch in source) {
				if(!chechChars.Contains(Char.ToLower(ch))) {
					builder.Append(ch);
				}
			}
			source = builder.ToString();
		}
		return source;
	}
	
	private void OnGUI() {
		if(_setLoginNow) return;
		
		Event ev = Event.current;
		
        if (ev.isKey && ev.type == EventType.keyDown) {
			if(ev.keyCode == KeyCode.Return) {
				return;	
			} else if(ev.keyCode == KeyCode.Backspace || ev.keyCode == KeyCode.Delete) {
				if(inputText.Length > 0) {
					inputText = inputText.Substring(0, inputText.Length - 1);
				}
			} else {
				// Non-text keys give the zero character, which RemoveInvalidChars drops unless the
				// valid set contains it.
				inputText = MakeValidLogin(false, inputText + ev.character);
			}
        }
	}
	
	private void Validating(float delay, string login) {
		login = login.Trim();
		if(_severValidating) {
			_severValidating = false;
			StopAllCoroutines();
		}
		// Local checks run in the order empty, too short, too long, bad character. With a minimum
		// of 4, "abc" gets the minimum-length hint and never reaches the server.
		if(login.Length == 0) {
			_hintText = Localization.instance.Get("#LOGIN_EMPTY_ERROR");
			SetValid(false);
		} else if(login.Length < _minLength) {
			_hintText = Localization.instance.Get("#LOGIN_MIN_LENGTH_ERROR");
			SetValid(false);
		} else if(login.Length > _maxLength) {
			_hintText = Localization.instance.Get("#LOGIN_MAX_LENGTH_ERROR");
			SetValid(false);
		} else {
			foreach(char ch in login) {
				if(!_validChars.Contains(Char.ToLower(ch))) {
					_hintText = Localization.instance.Get("#LOGIN_INVALID_CHAR_ERROR");
					SetValid(false);
					return;
				}
			}
			_severValidating = true;

			StartCoroutine(ServerValidating(delay, login));
		}
	}
	
	private IEnumerator ServerValidating(float delay, string login) {


        try {
            _hintText = Localization.instance.Get("#LOGIN_VALIDATING");
            SetValid(false);

            // Each new change stops this coroutine and starts a fresh wait, so only text left
            // unchanged for the whole delay is sent.
            yield return new WaitForSeconds(delay);

            _currentCheckTransaction = ProfileManager.Instance.CheckPlayerName(login);
            while(!_currentCheckTransaction.IsDone) {
                yield return new WaitForSeconds(0.1f);
            } 

            if( _currentCheckTransaction.Error == null ) {
                string val = (_currentCheckTransaction.GetResult() as ReturnActionResult).Return;    
                // A non-empty Return is a localization key for why the name is refused, and an
                // empty one means the name is free. On a transaction error the validating hint and
                // the hidden button stay as they are.
                if(!string.IsNullOrEmpty(val)) {
                    _hintText = Localization.instance.Get(val);
                    SetValid(false);
                } else {
                    _hintText = Localization.instance.Get("#LOGIN_ACCEPTED");
                    SetValid(true);
                }
                _currentCheckTransaction = null;
            }
        } finally {
            if(_currentCheckTransaction != null) {
                _currentCheckTransaction = null;
            }
        }
	}
	
	private void SetLoginName(string login) {
        _setLoginNow = true;
        _hintText = Localization.instance.Get("#LOGIN_SAVING");
        // Keeps the green state while saving and locks the UI camera through GUIUtils until
        // SetPlayerName_Done releases it.
        SetValid(true);
        GUIUtils.LockUICamera(true);

        ProfileManager.Instance.SetPlayerName(login).Done += new TransactionDelegate(SetPlayerName_Done);
    }
	
	private void SetPlayerName_Done(ITransaction sender) {
		// The camera is unlocked and typing re-enabled whatever the outcome. On a transaction
		// error the saving hint stays.
		GUIUtils.LockUICamera(false);
		_setLoginNow = false;
		if(sender.Error == null) {
			string val = (sender.GetResult() as ReturnActionResult).Return;		
			if(!string.IsNullOrEmpty(val)) {
				_hintText = Localization.instance.Get(val);
                SetValid(false);
			} else {
				SetValid(true);
				Close();
			}
		}
	}

    private void SetValid(bool valid) {
		acceptButton.IsVisible = valid;
		// A valid name gives a green light and a visible accept button, otherwise red and hidden.
		// The hint label always takes the current _hintText.
		lightbulbSprite.spriteName = valid ? "Nikname_screen_green" : "Nikname_screen_red";
		hintLabel.text = _hintText;
	}
	
	private void Close() {
		acceptButton.Click -= new System.EventHandler(HandleAcceptButtonClick);
		if(Confirm != null) {
			Confirm(this, System.EventArgs.Empty);
		}
		Destroy(gameObject);
	}
}
