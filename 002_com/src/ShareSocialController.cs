/*
 * Shows a share icon and a share confirmation dialog, depending on a global preference. Awake
 * reads the "socialSharing" setting and either sets the large or small sprite for the "fb" key, or
 * hides the sprite when sharing is off. While sharing is off, Update then deactivates the whole
 * object. ShowSharePopup opens a modal message box with cancel and publish buttons and routes the
 * result to DialogShareReturnResult.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShareSocialController : MonoBehaviour
{
	public UISprite iconSprite;
	public bool isSmallIcon = false;
	public bool isShow = false;
    public string shareTextMessage = "PWD Test Message";
    public string iconId = "pwd";

    public enum SnIcon
    {
        fb,
        ok,
        vk,
        steam,
    }

    public SnIcon currentIcon = SnIcon.steam;

    /// <summary>
    /// Maps a network code plus an optional "Small" suffix to a sprite name.
    /// </summary>
    System.Collections.Generic.Dictionary<string, string> iconDictionary = new Dictionary<string, string>()
    {
       { string.Empty, "icon_facebook"},
       { "Small", "icon_facebook_s"},
       { "fb", "icon_facebook"},
       { "fbSmall", "icon_facebook_s"},
       { "ok", "icon_odnoklasniki"},
       { "okSmall", "icon_odnoklasniki_s"},
       { "vk", "icon_vkontakte"},
       { "vkSmall", "icon_vkontakte_s"},
    };

    void Awake()
    {
        if (GlobalPreferences.Instance != null)
        {
            // Without GlobalPreferences, isShow keeps its inspector value, and Update hides the
            // object whenever that value is false.
            isShow = GlobalPreferences.Instance.GetValue("socialSharing").ToBool();

            currentIcon = SnIcon.fb;

            // For example, when isSmallIcon is true the key is "fbSmall".
            string iconKey = "fb" + (isSmallIcon ? "Small" : string.Empty);
            if (iconDictionary.ContainsKey(iconKey))
            {
                if (isShow)
                {
                    iconSprite.spriteName = iconDictionary[iconKey];
                    iconSprite.MakePixelPerfect();
                }
                else
                {
                    iconSprite.enabled = false;
                }   
            }
        }

    }

	void Update()
	{
		// Keeps the object and its children inactive while sharing is off.
		if (isShow == false && gameObject.active == true)
		{
			gameObject.SetActiveRecursively(false);
		}
	}

    void ClickHandler(object sender)
    {
		ShowSharePopup();
    }

    public void ShowSharePopup()
    {
        MessageBoxManager.Instance.Show(
            Localization.instance.Get("#PUBLISH_ON_FACEBOOK"),     // заголовок
            shareTextMessage,  // сообщение для сетевой информации
            Localization.instance.Get("#CANCEL"),            // select # = false
            null,                                         // нейтральный выбор
            Localization.instance.Get("#PUBLISH"),              // select # = true  (если null то не отправляет клик)
            DialogShareReturnResult,
            true                                          // модальность окна
        );
    }

    void DialogShareReturnResult(object sender, ResultEventArgs e)
    {
        if (e.ClikedButton == "ButtonRight")
        {      
        }
    }
}
