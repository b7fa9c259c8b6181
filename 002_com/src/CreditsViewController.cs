/*
 * Scrolls the credits. Start builds one section per CreditsSL entry inside the container. Update
 * raises the container each frame until all of it has passed, then clicks the back button. Showing
 * the panel resets the scroll and plays the credits music; hiding it returns to the menu music.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

  [Serializable]
  public class CreditsSL
  {
      [XmlArrayAttribute("data"), XmlArrayItemAttribute(typeof(CreditsSection), ElementName = "section")]
      public CreditsSection[] sections;
  }



public class CreditsViewController : Mediator{
  public GameObject SectionPrefab;
  public int sectionNum = 0;
  public UIPanel container;
  public float dy;
  public float tweenDy;

  public CreditsSL _credits;

  public GameObject backButton;
  public UIPanelController panelController;

  public override void Awake() {
    base.Awake();
        
    _credits = ResourceManager.Instance.Credits;
        
    panelController.EventStartActivating += OnActivate;
    panelController.EventStartDeactivating += OnDeactivate;
  }

  private void OnActivate(object sender, EventArgs e) {
    AudioManager.Instance.StartMusic(MusicList.CREDITS_MUSIC, null);
    tweenDy = 0;
  }

  private void OnDeactivate(object sender, EventArgs e) {
    AudioManager.Instance.StartMusic(MusicList.MENU_MUSIC, null);
  }


  public override void Start() {
    base.Start();
    dy = -30;
    // dy tracks the bottom of the laid-out text: it starts at -30 and drops 80 per section and 30
    // per name.
    for (int i = 0; i < (_credits.sections).Length; ++i) {
      addSection(_credits.sections[i]);
    }
  }

  public override void Update() {
    // Scroll speed follows screen height: one unit a frame at 768 pixels, clamped between 0.5 and
    // 2.
    tweenDy += Mathf.Clamp(ScreenResolutionManager.Instance.CurrentResolution.height/768.0f, 0.5f, 2.0f);
        container.gameObject.transform .localPosition = new Vector3(100, -ScreenResolutionManager.Instance.CurrentResolution.height+tweenDy, 0);

    // Ends once the text's full height plus one screen has scrolled by. Two sections of three
    // names give a dy of -370, so a 768-high screen ends at 1138. Resetting tweenDy to -1000 keeps
    // this from firing again on the frames that follow.
    if (tweenDy >= Mathf.Abs(dy) + ScreenResolutionManager.Instance.CurrentResolution.height) {
      tweenDy = -1000;
      backButton.SendMessage("OnClick");
    }
  }

  public void addSection(CreditsSection section) {
    sectionNum++;
    dy -= 80;
    GameObject newSection = UnityEngine.Object.Instantiate(SectionPrefab) as GameObject;
    CreditSectionController cont = newSection.GetComponent<CreditSectionController>();
    newSection.transform.parent = container.gameObject.transform;
    newSection.transform.localScale = Vector3.one;
    newSection.transform.localPosition = new Vector3(250, dy, 0);
    cont.sectionLabel.text = Localization.instance.Get(section.title);
    for (int i = 0; i < (section.members).Length; ++i) {
      cont.addNameLabel(Localization.instance.Get (section.members[i].name));
      dy -= 30;
    }
  }
}
