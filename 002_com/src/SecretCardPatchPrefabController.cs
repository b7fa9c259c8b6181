/*
 * Controls one secret card slot. Its properties switch the blocker sprite, the card's visibility
 * together with its collider, and a blocked overlay. Clicks are raised as the Click event, two
 * particle effects can be played, and mouse hover highlights the slot.
 */
using UnityEngine;

public class SecretCardPatchPrefabController : MonoBehaviour {
	public int count;
	public Transform block;
	public UISlicedSprite card;
	public UISlicedSprite checkSprite;
	public UISprite bg;
	public ParticleSystem fxOpen;
	public ParticleSystem fxUse;
	public BoxCollider colliderBox;
	public UILabel price;
	public UISprite blockerSprite;
    private bool _allowRollOverSprite = false;
	
	private bool isBlocked = false;
	
	public bool AllowRollOverSprite {
		// The blocker sprite is shown exactly when rollover is not allowed; the same flag gates
		// the hover sprite in OnMouseOver.
		set {
            _allowRollOverSprite = value;
            if (!_allowRollOverSprite) {
                blockerSprite.enabled = true;
			} else {
				blockerSprite.enabled = false;
			}
		}
	}

    public bool Enabled {
        get {
            return card.enabled;
        }
        // The card sprite and collider switch together, so a hidden card has no collider for
        // clicks or mouse events to hit.
        set {
            card.enabled = value;
            colliderBox.enabled = value;
        }
    }

    public bool IsBlocked {
        get {
            return isBlocked;
        }
        set {
            isBlocked = value;
            GameObject blockGO = block.gameObject;
            bool isActive = isBlocked;
            bg.enabled = isActive;
            blockGO.active = isActive;

        }
    }
	
	public event System.EventHandler Click;
	
	/// <summary>
	/// Stops any effect already playing when the slot is created.
	/// </summary>
	private void Awake() {
		if(fxOpen != null) {
			if(fxOpen.isPlaying) {
				fxOpen.Stop();
			}
		}
		if(fxUse != null) {
			if(fxUse.isPlaying) {
				fxUse.Stop();
			}
		}
	}
	
	private void OnClick() {
		// Tests the component's own enabled flag, which is separate from the Enabled property.
		if(enabled) {
			if(Click != null) {
				Click(this, System.EventArgs.Empty);
			}
		}
	}
	
	public void PlayFX() {
		if(fxOpen != null) {
			if(!fxOpen.isPlaying) {
				fxOpen.Play();
			}
		}
	}
	
	
	/// <summary>
	/// Plays the open effect together with the use effect.
	/// </summary>
	public void PlayUseFx() {
		if(fxOpen != null) {
			if(!fxOpen.isPlaying) {
				fxOpen.Play();
			}
		}
		if(fxUse != null) {
			if(!fxUse.isPlaying) {
				fxUse.Play();
			}
		}
	}
	
    private void OnMouseOver() {
        if (_allowRollOverSprite) {
            checkSprite.spriteName = "add_card_select";
        }
        // The block panel goes to full opacity on hover and back to 0.6 on exit.
        block.gameObject.GetComponent<UIPanelAlpha>().alpha = 1f;
    }

    private void OnMouseExit() {
        checkSprite.spriteName = "Transparent";
        block.gameObject.GetComponent<UIPanelAlpha>().alpha = 0.6f;
    }
}
