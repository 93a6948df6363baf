/*
 * Holds one card's suit, colour and value and draws it from theme textures. Awake finds the
 * "CardBack", "FaceSmall" and "Value" children and subscribes to theme changes, so SetMaterial
 * runs at Start, on each SetCardFace and on each THEME_CHANGED event. Flipping is driven through
 * the Animator's "flipUp" flag, and faceDown mirrors that flag for the input code.
 */
using UnityEngine;

public class USCard : MonoBehaviour {
    public USFace face;       // What suit of card
    public USColor color;     // what color is this card
    public USValue value;     // what value is this card
    /// <summary>
    /// Cards start face down.
    /// </summary>
    public bool faceDown = true;

    private Animator anim;
    private GameObject cardBack;
    private GameObject faceSmall;
    private GameObject symbol;

    private Vector3 up = Vector3.zero;
    private Vector3 down = new Vector3 (0, 180, 0);
    
    void Awake() {
        USEventManager.StartListening(SLEvents.THEME_CHANGED, new UnityEngine.Events.UnityAction(OnThemeChanged ));
        cardBack = this.transform.Find ("CardBack").gameObject;
        faceSmall = this.transform.Find ("FaceSmall").gameObject;
        symbol = this.transform.Find ("Value").gameObject;
        anim = GetComponent<Animator> ();
    }

    void OnDestroy() {
        // Delegates compare by target and method, so a new delegate for the same handler removes
        // the one added in Awake.
        USEventManager.StopListening(SLEvents.THEME_CHANGED, new UnityEngine.Events.UnityAction(OnThemeChanged ));
    }

	// Use this for initialization
	void Start () {
        SetMaterial();
	}

    /// <summary>
    /// Only a face-down card flips, so "CardFlip" fires once per turn and not on repeated calls.
    /// </summary>
    public void FlipUp () {
		if (faceDown) {
            faceDown = false;
            anim.SetBool("flipUp", true);
			USEventManager.TriggerEvent ("CardFlip");
		}
    }

	public void FlipDown () {
		faceDown = true;

		// The flag is set even before the Animator is ready; the animation parameter is set only
		// once it is initialized.
		if (anim.isInitialized) {
			anim.SetBool ("flipUp", false);
		}
	}

    public void DropFoundation () {
        anim.Play ("DropFoundation", -1, 0f);
    }

    public void Shake () {
        anim.Play ("Shake", -1, 0f);
    }

    public void SetCardFace(USFace face, USValue value) {
        this.face = face;
        // Clubs and spades are black, all other suits red.
        if (face == USFace.Club || face == USFace.Spade){
            color = USColor.Black;
        } else {
            color = USColor.Red;
        }
        this.value = value;

        symbol.GetComponent<Renderer>().material.SetColor("_Color", color == USColor.Black ? Color.black : Color.red);

        SetMaterial();
    }

    private void OnThemeChanged() {
        SetMaterial();
    }

    private void SetMaterial() {
        // The theme is found by object name on every call.
        var uiTheme = GameObject.Find("Theme").GetComponent<USTheme>();
        Texture mainTexture;

        // A texture keyed by value wins over the suit texture; TryGetValue leaves null when the
        // key is absent, which triggers the fallback.
        uiTheme.texturesSpecial.TryGetValue(this.value, out mainTexture);
        if (mainTexture == null) {
            uiTheme.textures.TryGetValue(this.face, out mainTexture);
        }
        Material cardMaterial = this.GetComponent<Renderer>().material;
        cardMaterial.SetTexture("_MainTex", mainTexture);
        cardMaterial.SetTexture("_EmissionMap", mainTexture); // Slows app by like 25%!

        Texture valueTexture;
        uiTheme.texturesValues.TryGetValue(this.value, out valueTexture);
        Material valueMaterial = symbol.GetComponent<Renderer>().material;
        valueMaterial.SetTexture("_MainTex", valueTexture);
        valueMaterial.SetTexture("_EmissionMap", valueTexture); // Slows app by like 25%!

        Texture backTexture = uiTheme.cardBack;
        Material backMaterial = cardBack.GetComponent<Renderer>().material;
        backMaterial.SetTexture("_MainTex", backTexture);
        backMaterial.SetTexture("_EmissionMap", backTexture); // Slows app by like 25%!

        Texture smallFaceTexture;
        uiTheme.texturesFaces.TryGetValue(this.face, out smallFaceTexture);
        Material smallFaceMaterial = faceSmall.GetComponent<Renderer>().material;
        smallFaceMaterial.SetTexture("_MainTex", smallFaceTexture);
        smallFaceMaterial.SetTexture("_EmissionMap", smallFaceTexture); // Slows app by like 25%!
    }
}
