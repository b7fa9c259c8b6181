/*
 * Controls one level marker on the level-select map: a button whose icon, idle particle effect,
 * new-level animation and star row follow the level statistic and the button's visibility.
 * UpdateView picks between a fresh look (boss or crystal icon with idle effect and animation) and
 * a completed look (sword icon with stars). StartShow and ShowUpdateLevel are timed coroutine
 * reveals that call map.RemoveAnimObject and refresh the view. Changes to the button's visibility
 * or enabled state re-run the dot, view and particle updates through events subscribed in Awake.
 */
using UnityEngine;
using System.Collections;

public class LevelPointControl : MonoBehaviour {
    public string levelKey;

    /// <summary>
    /// Path dots leading to this marker. They are shown only while the button is visible, except
    /// during StartShow, which reveals them one by one.
    /// </summary>
    private UISprite[] _dots;
    public UIButtonWithImageController button;

    public UnityEngine.Transform starsContainer;
    /// <summary>
    /// Resting local position of the star row, captured in Awake; ShowStars offsets from it when
    /// showing two stars.
    /// </summary>
    private Vector3 _containerPos;

    public GameObject randomContainer;

    public Animation newLevelAnim;
    public GameObjectReusable currentParticle;

    public Transform place;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;

    /// <summary>
    /// Base icon sprite name set by UpdateView or ShowUpdateLevel. OnPress and OnHover append
    /// "_over" to it and do nothing while it is unset.
    /// </summary>
    private string _levelIcoName;

    public LevelSelectMap map;

    private com.fenbenix.td.model.LevelStatistic _levelStat;
    /// <summary>
    /// Assigning a statistic refreshes the marker at once.
    /// </summary>
    public com.fenbenix.td.model.LevelStatistic LevelStat {
        get {
            return _levelStat;
        }
        set {
            _levelStat = value;
            UpdateView();
        }
    }

    public UISprite[] Dots {
        get { return _dots; }
        set {
            _dots = value;
            UpdateVisibleDots();
        }
    }

    private void UpdateVisibleDots() {
        if (Dots != null && Dots.Length > 0) {
            foreach (UISprite dot in Dots) {
                dot.enabled = button.isVisible;
            }
        }
    }

    /// <summary>
    /// The star row position is read before ShowStars can move it, and the button events are
    /// subscribed before Start runs the first UpdateView.
    /// </summary>
    private void Awake() {
        _containerPos = starsContainer.localPosition;
        button.IsEnabledChanged += new System.EventHandler(HandleButtonIsEnabledChanged);
        button.IsVisibleChanged += new System.EventHandler(HandleButtonIsVisibleChanged);
    }

    private void Start() {
        UpdateVisibleDots();
        UpdateView();
    }

    private void HandleButtonIsVisibleChanged(object sender, System.EventArgs e) {
        UpdateVisibleDots();
        UpdateView();
    }

    /// <summary>
    /// Ignored while the button is hidden; otherwise the current effect plays when the button is
    /// enabled and stops when it is disabled.
    /// </summary>
    private void HandleButtonIsEnabledChanged(object sender, System.EventArgs e) {
        if (!button.isVisible)
            return;

        if (!button.isEnabled) {
            if (currentParticle != null) {
                currentParticle.ParticleSystem.Stop();
            }
        }
        else {
            if (currentParticle != null) {
                currentParticle.ParticleSystem.Play();
            }
        }
    }

    /// <summary>
    /// Hides the button and reveals the dots over duration. For 2 seconds and 4 dots, each dot is
    /// followed by a 0.5 s wait and one more 0.5 s passes, so the button appears after 2.5 s. With
    /// no dots, delta is 0.
    /// </summary>
    public void StartShow(float duration) {
        button.IsVisible = false;
        StartCoroutine(Showing(_dots != null && _dots.Length > 0 ? duration / _dots.Length : 0f));
    }

    private IEnumerator Showing(float delta) {
        if (_dots != null && _dots.Length > 0) {
            foreach (UISprite dot in Dots) {
                dot.enabled = true;
                yield return new WaitForSeconds(delta);
            }
        }
        yield return new WaitForSeconds(delta);

        button.IsVisible = true;
        StartFx("fxItemOpen");
        AudioManager.Instance.PlayGUISound("flare_tower_shoot");

        // The map is notified before the final one-second wait, after which the view is refreshed.
        map.RemoveAnimObject(this);

        yield return new WaitForSeconds(1f);
        UpdateView();
    }

    private void StartFx(string key) {
        // A null or empty key only releases the current effect, if any (hidden markers ask this
        // with no effect attached).
        if (string.IsNullOrEmpty(key)) {
            if (currentParticle != null)
                currentParticle.Release();
            currentParticle = null;
            return;
        }

        // Effect objects come from Library by name and are placed at the origin of the button
        // background's child of the same name; with no such child, nothing is attached. An effect
        // already attached under the same name is reused, and a different one is released first.
        // Playback starts only while the button is enabled.
        if (currentParticle == null) {
            Transform t = button.background.transform.FindChild(key);
            if (t != null) {
                currentParticle = Library.instance.GetUIFXObjectByName(key);
                if (!currentParticle.gameObject.active) {
                    currentParticle.gameObject.active = true;
                }
                currentParticle.transform.parent = t;
                currentParticle.transform.localPosition = Vector3.zero;
                currentParticle.transform.localScale = Vector3.one;

                if (button.IsEnabled)
                    currentParticle.ParticleSystem.Play();
            }
        }
        else {
            if (currentParticle.name == key) {
                if (button.IsEnabled)
                    currentParticle.ParticleSystem.Play();
            }
            else {
                currentParticle.Release();
                currentParticle = null;

                Transform t = button.background.transform.FindChild(key);
                if (t != null) {
                    currentParticle = Library.instance.GetUIFXObjectByName(key);
                    if (!currentParticle.gameObject.active) {
                        currentParticle.gameObject.active = true;
                    }
                    currentParticle.transform.parent = t;
                    currentParticle.transform.localPosition = Vector3.zero;
                    currentParticle.transform.localScale = Vector3.one;

                    if (button.IsEnabled)
                        currentParticle.ParticleSystem.Play();
                }        
            }
        }
    }

    private void Update() {

    }

    /// <summary>
    /// Turns the marker into its completed look. After 10% of duration the icon becomes the sword,
    /// then each earned star appears after another 30%, with a single 30% wait when there are none.
    /// Example: duration 1 s with 3 stars takes 0.1 + 0.9 = 1 s, and 0 stars takes 0.4 s.
    /// </summary>
    public IEnumerator ShowUpdateLevel(float duration) {
        StartFx("fxItemOpen");
        AudioManager.Instance.PlayGUISound("flare_tower_shoot");

        yield return new WaitForSeconds(duration * 0.1f);

        if (_levelStat.LevelSL.IsBossLevel) {
            _levelIcoName = "icon_sword_heroic";
            button.background.spriteName = "icon_sword_heroic";
        }
        else {
            _levelIcoName = "icon_sword";
            button.background.spriteName = "icon_sword";
        }

        // After newLevelAnim is stopped, the background's local position is reset to zero;
        // UpdateView does the same.
        if (newLevelAnim.isPlaying) {
            newLevelAnim.Stop();
            button.background.transform.localPosition = Vector3.zero;
        }

        if (_levelStat.Stars == 0) {
            yield return new WaitForSeconds(duration * 0.3f);
        }

        if (_levelStat.Stars > 0) {
            yield return new WaitForSeconds(duration * 0.3f);
            star1.enabled = true;
        }
        if (_levelStat.Stars > 1) {
            yield return new WaitForSeconds(duration * 0.3f);
            star2.enabled = true;
        }
        if (_levelStat.Stars > 2) {
            yield return new WaitForSeconds(duration * 0.3f);
            star3.enabled = true;
        }
        UpdateView();
        map.RemoveAnimObject(this);
    }

    /// <summary>
    /// A hidden button clears the stars and the effect. A visible one with no wins, or with status
    /// exactly Victory, gets the fresh look and no stars; otherwise it gets the sword icon and its
    /// Stars count.
    /// </summary>
    public void UpdateView() {
        if (!button.isVisible) {
            ShowStars(0, false);
            StartFx(null);
            if (newLevelAnim.isPlaying) {
                newLevelAnim.Stop();
                button.background.transform.localPosition = Vector3.zero;
            }
        }
        else {
            int starCount = 0;
            if (_levelStat != null) {
                if (_levelStat.Wins == 0 || _levelStat.Status == com.fenbenix.td.model.LevelStatus.Victory) {
                    if (_levelStat.LevelSL.IsBossLevel) {
                        _levelIcoName = "icon_boss";
                        button.background.spriteName = "icon_boss";

                        StartFx("fxBossIdle");
                    }
                    else {
                        _levelIcoName = "icon_crystal";
                        button.background.spriteName = "icon_crystal";

                        StartFx("fxCrystalIdle");
                    }

                    if (!newLevelAnim.isPlaying) {
                        newLevelAnim.Play();
                    }
                }
                else {
                    if (newLevelAnim.isPlaying) {
                        newLevelAnim.Stop();
                        button.background.transform.localPosition = Vector3.zero;
                    }

                    starCount = _levelStat.Stars;
                    if (_levelStat.LevelSL.IsBossLevel) {
                        _levelIcoName = "icon_sword_heroic";
                        button.background.spriteName = "icon_sword_heroic";
                    }
                    else {
                        _levelIcoName = "icon_sword";
                        button.background.spriteName = "icon_sword";
                    }
                    StartFx(null);
                }

                button.background.MakePixelPerfect();
            }
            else {
                // Without a statistic the 3 stars are laid out but not shown.
                starCount = 3;
            }

            // Stars are shown only when the level has wins and its status is ordered above
            // Victory; otherwise ShowStars only sets the layout and leaves them hidden.
            ShowStars(starCount, _levelStat != null && _levelStat.Wins > 0 && _levelStat.Status > com.fenbenix.td.model.LevelStatus.Victory);
        }
    }

    /// <summary>
    /// Count 1 uses the middle star at the resting position, and count 3 uses all three. Count 2
    /// uses star1 and star2, with the row shifted right by half of star1's x scale. Any other count
    /// hides all three. With show false the layout is still set but the stars stay hidden.
    /// </summary>
    private void ShowStars(int count, bool show) {
        if (count == 1) {
            starsContainer.localPosition = _containerPos;
            star1.enabled = star3.enabled = false;
            star2.enabled = show;
        }
        else if (count == 2) {
            starsContainer.localPosition = new Vector3(_containerPos.x + star1.transform.localScale.x / 2, _containerPos.y, _containerPos.z);
            star2.enabled = star1.enabled = show;
            star3.enabled = false;
        }
        else if (count == 3) {
            starsContainer.localPosition = _containerPos;
            star3.enabled = star2.enabled = star1.enabled = show;            
        }
        else {
            star3.enabled = star2.enabled = star1.enabled = false;
        }
    }

    /// <summary>
    /// Press and hover swap to the "_over" variants, so "icon_sword" becomes "icon_sword_over", and
    /// swap back on release or exit.
    /// </summary>
    private void OnPress(bool isPressed) {
        if (!string.IsNullOrEmpty(_levelIcoName)) {
            button.background.spriteName = isPressed ? _levelIcoName + "_over" : _levelIcoName;
            button.image.spriteName = isPressed ? "icon_round_over" : "icon_round";
        }
    }

    private void OnHover(bool isOver) {
        if (!string.IsNullOrEmpty(_levelIcoName)) {
            button.background.spriteName = isOver ? _levelIcoName + "_over" : _levelIcoName;
            button.image.spriteName = isOver ? "icon_round_over" : "icon_round";
        }
    }
}
