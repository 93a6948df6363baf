/*
 * Carries an error message for an ad that failed to load.
 */
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class USSettings : MonoBehaviour {

	private static USSettings _instance;
	public GameObject[] undoButtons;

	public Toggle toggleMusic;
	public Toggle toggleSound;
	public Toggle toggle3Card;
	public Toggle toggleInfoBubbles;
	public Toggle toggleSingleTap;
	public Toggle toggleHints;
	public Toggle toggleHighlightMovable;
	public Toggle toggleFast;
	public GameObject threeLabel;
	public GameObject[] noobGos;
	public Sprite[] themeIcons;
	public GameObject uiGameMode;
	public GameObject uiHints;
	public GameObject uiHighlightMovable;
	public GameObject ui3xDraw;
	public GameObject uiSingleTap;
	public AudioMixer mixer;

	/// <summary>
	/// Defaults that last only until Init overwrites each of them from PlayerPrefs.
	/// </summary>
	private bool musicPref = true;
	private bool soundPref = true;
	private bool infoBubblesPref = false;
	private bool threeCardPref = false;
	private bool singleTapPref = true;
	private bool hintsPref = true;
	private bool highlightMovablePref = true;
	private string difficultyPref = USConstants.EASY;
	private string langPref;
    private string gameModePref = USConstants.KLONDIKE;
    private int themePref;
    private bool fastPref = true;

	public Button gameModeButton;
    public Image themeButtonIcon;

    public Sprite klondikeIcon;
    public Sprite freecellIcon;
    public Sprite cardMatchIcon;
    public Sprite spiderIcon;

    public static USSettings instance
	{
		get
		{
			// Unity's overloaded bool test also treats a destroyed component as false. After that,
			// the next access searches the scene again and runs Init on what it finds.
			if (!_instance)
			{

				_instance = FindObjectOfType(typeof(USSettings)) as USSettings;

				if (!_instance)
					Debug.LogError("There needs to be one active USSettings script on a GameObject in your scene.");

				_instance.Init();
			}

			return _instance;
		}
	}

	// Initialize a static instance on the gameobject that receives this class
	void Awake()
	{
        // Reading instance forces the lazy getter, so Init runs during Awake even if no other
        // script has touched the settings yet; Dummy itself does nothing.
        instance.Dummy();
	}

    void Dummy() {
        
	}

	void Init() {

		// Every preference is read before ChangedGameMode below, because that call and the undo
		// and label updates it triggers read gameMode and threeCard. Missing keys fall back to the
		// second argument, so a first launch gets music on and info bubbles off.
		infoBubblesPref			= PlayerPrefs.GetInt		("infoBubbles", 0) == 1;
		musicPref 				= PlayerPrefs.GetInt		("music",		1) == 1;
		soundPref 				= PlayerPrefs.GetInt		("sound",		1) == 1;
		threeCardPref 			= PlayerPrefs.GetInt		("threeCard",	0) == 1;
		singleTapPref 			= PlayerPrefs.GetInt		("singleTap",	1) == 1;
        hintsPref 				= PlayerPrefs.GetInt		("hints",		1) == 1;
        highlightMovablePref 	= PlayerPrefs.GetInt		("highlightMovable",		1) == 1;
        fastPref 			    = PlayerPrefs.GetInt		("fast", 1) == 1;
		difficultyPref 			= PlayerPrefs.GetString		("difficulty",USConstants.HARD);
		langPref 				= PlayerPrefs.GetString		("lang", "en");
		gameModePref 			= PlayerPrefs.GetString     ("gameMode", USConstants.KLONDIKE);
        themePref               = PlayerPrefs.GetInt("theme", 0);
        // Update buttons based on game mode.
        ChangedGameMode();
        // ChangedTheme indexes themeIcons with the saved theme, so the stored value must lie
        // within that array.
        ChangedTheme();

		// PlayerPrefs gives the default "en" only when the key is missing, so this catches an
		// empty stored string. Going through the lang property also saves the value, reloads
		// strings via USi18n and reports to Firebase.
		if(langPref == null || langPref == string.Empty) {
			lang = "en"; // switches the setting and sets default lang
		}

		// Toggles left unassigned are skipped, but threeLabel and the noobGos entries are used
		// without a null check.
		if(toggleInfoBubbles != null) {
			toggleInfoBubbles.isOn = infoBubblesPref;
		}
		foreach(GameObject go in noobGos) {
			go.SetActive(infoBubblesPref);
		}
		if(toggleMusic != null) {
			toggleMusic.isOn = musicPref;
		}
		if(toggleSound != null) {
			toggleSound.isOn = soundPref;
		}
		if(toggle3Card != null) {
			toggle3Card.isOn = threeCardPref;
			threeLabel.SetActive(threeCardPref);
		} else {
			threeLabel.SetActive(false);
		}
		if(toggleSingleTap != null) {
			toggleSingleTap.isOn = singleTapPref;
		}
		if(toggleHints != null) {
			toggleHints.isOn = hintsPref;
		}
        if (toggleHighlightMovable != null)
        {
            toggleHighlightMovable.isOn = highlightMovablePref;
        }
        if (toggleFast != null)
        {
            toggleFast.isOn = fastPref;
        }
    }

	/// <summary>
	/// Does nothing unless SLConfig's singleGameMode flag is set. Then it hides the mode picker
	/// plus the options the current mode does not use; Spider, for example, hides the 3x draw and
	/// hints rows. Nothing here shows them again.
	/// </summary>
	public void DisableOptionsForSingleGameMode() {
		if(SLConfig.instance.config.singleGameMode) {
			uiGameMode.SetActive(false);
			if(gameModePref == USConstants.KLONDIKE) {
				uiHighlightMovable.SetActive(false);
			} else if(gameModePref == USConstants.FREECELL) {
				ui3xDraw.SetActive(false);
			} else if(gameModePref == USConstants.CARD_MATCH) {
				uiHighlightMovable.SetActive(false);
				ui3xDraw.SetActive(false);
				uiSingleTap.SetActive(false);
				uiHints.SetActive(false);
			} else if(gameModePref == USConstants.SPIDER) {
				ui3xDraw.SetActive(false);
				uiHints.SetActive(false);
			}
		}
	}

    /// <summary>
    /// With fast on, FreeCell uses MEDIUM_LERP_SPEED and every other mode FAST_LERP_SPEED; with
    /// fast off, all modes use NORMAL_LERP_SPEED.
    /// </summary>
    public float LerpSpeed
    {
        get
        {
            return gameModePref == USConstants.FREECELL? (this.fastPref ? USConstants.MEDIUM_LERP_SPEED : USConstants.NORMAL_LERP_SPEED):
                (this.fastPref ? USConstants.FAST_LERP_SPEED : USConstants.NORMAL_LERP_SPEED);
        }
    }

    public float DrawSpeed
    {
        get
        {
            return this.fastPref ? USConstants.FAST_DRAW_SPEED : USConstants.NORMAL_DRAW_SPEED;
        }
    }

    public float DealSpeed
    {
        get
        {
            return this.fastPref ? USConstants.FAST_DEAL_SPEED : USConstants.NORMAL_DEAL_SPEED;
        }
    }

    /// <summary>
    /// Refreshes everything that depends on the mode: the data value, the mode button icon, the
    /// undo buttons and the three-card label.
    /// </summary>
    void ChangedGameMode() {
        // The same key is written again below with the display name.
        USData.instance.SetValue("gameModePref", gameModePref, true);
        Sprite icon = null;
        string modeName = null;

        if (gameModePref == USConstants.KLONDIKE) {
			icon = klondikeIcon;
            modeName = "Classic";
        } else if (gameModePref == USConstants.FREECELL) {
			icon = freecellIcon;
            modeName = "FreeCell";
        } else if (gameModePref == USConstants.CARD_MATCH) {
			icon = cardMatchIcon;
            modeName = "Card Match";
        } else if (gameModePref == USConstants.SPIDER) {
			icon = spiderIcon;
            modeName = "Spider";
        } else if (gameModePref == USConstants.POKER_HAND) {
            modeName = "Poker Hand";
        }
        USData.instance.SetValue("gameModePref", modeName, true);
        
		gameModeButton.GetComponent<Image>().sprite = icon;
		UpdateUndoButtons();
		Update3xIcon();
	}

    void ChangedTheme()
    {
        this.themeButtonIcon.sprite = themeIcons[theme];
	}

	/// <summary>
	/// -80 dB is the lowest AudioMixer level and silences the group; music plays at -17 dB and
	/// effects at 0 dB. The strings must match the mixer's exposed parameter names.
	/// </summary>
	private void SetMixerLevels() {
        if (mixer == null)
        {
            return;
        }
        mixer.SetFloat("Music", this.musicPref ? -17 : -80);
		mixer.SetFloat("Sound Effects", this.soundPref ? 0 : -80);
	}

	/// <summary>
	/// Undo is shown for Klondike, FreeCell and Spider. It is hidden for Card Match and for any
	/// other mode, such as Poker Hand, since undoAvailable starts false.
	/// </summary>
	void UpdateUndoButtons() {
		bool undoAvailable = false;
		if(gameMode == USConstants.KLONDIKE) {
			undoAvailable = true;
		} else if(gameMode == USConstants.FREECELL) {
			undoAvailable = true;
		} else if(gameMode == USConstants.SPIDER) {
			undoAvailable = true;
		} else if(gameMode == USConstants.CARD_MATCH) {
			undoAvailable = false;
		}
		foreach(GameObject go in undoButtons) {
			go.SetActive(undoAvailable);
		}
	}

	/// <summary>
	/// Mixer levels are applied here and in the music and sound setters, not in Init.
	/// </summary>
	void Start() {
		SetMixerLevels();
		UpdateUndoButtons();
		Update3xIcon();
	}

	/// <summary>
	/// The label appears only for three-card draw in Klondike; with threeCard on in FreeCell it
	/// stays hidden.
	/// </summary>
	void Update3xIcon() {
		bool show3 = threeCard && gameMode == USConstants.KLONDIKE;
		threeLabel.SetActive(show3);
	}

    public bool fast
    {
        get
        {
            return fastPref;
        }

        set
        {
            // Persists only on a real change and calls Save right away rather than waiting for
            // PlayerPrefs to flush on quit.
            bool valueChanged = fastPref != value;
            if (valueChanged)
            {
                fastPref = value;
                PlayerPrefs.SetInt("fast", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

	public bool music {

		get {
			return musicPref;
		}

		set {
			bool valueChanged = musicPref != value;
			if(valueChanged) {

				// SetMixerLevels reads musicPref, so it must come after the assignment; the same
				// holds for soundPref in the sound setter.
				FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_MUSIC, value ? "on" : "off");

				musicPref = value;
				SetMixerLevels();
				PlayerPrefs.SetInt("music", value ? 1 : 0 );
				PlayerPrefs.Save();
			}
		}
	}

	public bool sound {
		
		get {
			return soundPref;
		}
		
		set {
			bool valueChanged = soundPref != value;
			if(valueChanged) {

				FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_SOUND, value ? "on" : "off");

				soundPref = value;
				SetMixerLevels();
				PlayerPrefs.SetInt("sound", value ? 1 : 0 );
				PlayerPrefs.Save();
			}
		}
	}

	public bool threeCard {
		
		get {
			return threeCardPref;
		}
		
		set {
			bool valueChanged = threeCardPref != value;
			if(valueChanged) {

				FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_THREE_CARD, value ? "on" : "off");

				threeCardPref = value;
				PlayerPrefs.SetInt("threeCard", value ? 1 : 0 );
				PlayerPrefs.Save();
				// Undo buttons and the 3x label are refreshed first, then listeners learn of the
				// change through "ThreeCardSettingChanged".
				UpdateUndoButtons();
				Update3xIcon();
				USEventManager.TriggerEvent("ThreeCardSettingChanged");
			}
		}
	}

	public bool infoBubbles {

		get {
			return infoBubblesPref;
		}
		
		set {
			bool valueChanged = infoBubblesPref != value;
			if(valueChanged) {
				infoBubblesPref = value;
				PlayerPrefs.SetInt("infoBubbles", value ? 1 : 0);
				PlayerPrefs.Save();
				foreach(GameObject go in noobGos) {
					go.SetActive(value);
				}
			}
		}
	}

	public bool singleTap {

		get {
			return singleTapPref;
		}
		
		set {
			// There is no change check here, so every assignment reports to Firebase and saves,
			// even with the same value.
			FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_SINGLE_TAP, value ? "on" : "off");
			
			singleTapPref = value;
			PlayerPrefs.SetInt("singleTap", value ? 1 : 0 );
			PlayerPrefs.Save();
		}
	}

	public string lang {
		get {
			return langPref;
		}
		set {
			bool valueChanged = langPref != value;
            if (valueChanged)
            {
                // langPref is assigned before SetLang because SetLang reads
                // USSettings.instance.lang to pick the flag and the strings resource.
                langPref = value;
                PlayerPrefs.SetString("lang", value);
                PlayerPrefs.Save();
                USi18n.instance.SetLang();

				FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_LANG, value);
            }
		}
	}

	public string difficulty {

		get {
			return difficultyPref;
		}
		
		set {
			bool valueChanged = difficultyPref != value;
			if(valueChanged) {
				FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_DIFFICULTY, value);

				difficultyPref = value;
				PlayerPrefs.SetString("difficulty", value);
				PlayerPrefs.Save();

				// Order: ask for a restart, announce the difficulty data change, then close the
				// settings panel.
				USEventManager.TriggerEvent(SLEvents.REQUEST_RESTART);
				USEventManager.TriggerEvent("DataChanged_" + "difficulty");
				USEventManager.TriggerEvent(SLEvents.REQUEST_HIDE_SETTINGS);
			}
		}
	}

    public string gameMode {

		get {
            return gameModePref;
		}

		set {
			bool valueChanged = gameModePref != value;
            if (valueChanged)
            {
                FirebaseAnalytics.SetUserProperty(SLAnalytics.PREF_GAME_MODE, value);

                // ChangedGameMode reads gameModePref, so the field is set first. The new mode's
                // game loads last, after the icons and undo buttons reflect it.
                gameModePref = value;
                PlayerPrefs.SetString("gameMode", value);
                PlayerPrefs.Save();
				
				ChangedGameMode ();

				USManager.instance.LoadGame(value);
			}
		}
	}

    public bool hints
    {

        get
        {
            return hintsPref;
        }

        set
        {
            bool valueChanged = hintsPref != value;
            if (valueChanged)
            {
                hintsPref = value;
                PlayerPrefs.SetInt("hints", value ? 1 : 0);
                PlayerPrefs.Save();
                TriggerSettingChanged("hints");
            }
        }
    }

    public bool highlightMovable
    {

        get
        {
            return highlightMovablePref;
        }

        set
        {
            bool valueChanged = highlightMovablePref != value;
            if (valueChanged)
            {
                highlightMovablePref = value;
                PlayerPrefs.SetInt("highlightMovable", value ? 1 : 0);
                PlayerPrefs.Save();
                TriggerSettingChanged("highlightMovable");
            }
        }
    }

    public int theme
    {

        get
        {
            return themePref;
        }

        set
        {
            bool valueChanged = themePref != value;
            if (valueChanged)
            {
                themePref = value;
                PlayerPrefs.SetInt("theme", value);
                PlayerPrefs.Save();

                ChangedTheme();

                USManager.instance.LoadTheme(value);
                

            } else if(value == 0) {
				USManager.instance.LoadTheme(value);
            }
        }
    }

    /// <summary>
    /// Broadcasts "SettingChanged_" plus the name; the hints setter, for example, sends
    /// "SettingChanged_hints".
    /// </summary>
    void TriggerSettingChanged (string setting) {
		USEventManager.TriggerEvent("SettingChanged_" + setting);
	}

}
