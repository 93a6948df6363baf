/*
 * Owns theme scene loading and game switching as a scene singleton. Init subscribes to collider
 * and theme events, then loads the saved theme. LoadThemeCR raises restart and loading events,
 * loads the scene asynchronously, and then raises LEVEL_LOADED and THEME_CHANGED. The first
 * THEME_CHANGED chooses the game to start. LoadGame maps a mode string to the enum and then to a
 * prefab, and replaces the running game with a new instance of it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class USManager : MonoBehaviour {
    private static USManager _instance;
	public static USManager instance {
        get {
            if(!_instance) {
                _instance = (USManager)FindObjectOfType(typeof (USManager));

                if(!_instance) {
                    Debug.LogError("There needs to be one active USManager script on a GameObject in your scene.");
                }
            }

            return _instance;
        }
    }

    public SLGame game;

    public SLGame klondike;
    public SLGame freecell;
    public SLGame cardMatch;
    public SLGame spider;
    public SLGame pokerHand;

    public Image uiStarImage;
    public Image uiHandImage;

    public Sprite defaultStar;
    public Sprite defaultHand;

    public Sprite pokerHandCoins;
    public Sprite pokerHandPot;

    private bool initialThemeLoaded = false;

    void Awake()
    {
        // The first manager to wake resolves the instance and initialises it; any later one
        // destroys its own GameObject.
        if (_instance == null)
        {
            USManager.instance.Init();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Init()
    {
        USEventManager.StartListening(SLEvents.REQUEST_DISABLE_COLLIDERS, DisableAllBoxColliders);
        USEventManager.StartListening(SLEvents.REQUEST_ENABLE_COLLIDERS, EnabledAllBoxColliders);
        USEventManager.StartListening(SLEvents.THEME_CHANGED, OnThemeChanged);

        LoadTheme(USSettings.instance.theme);
    }

    private void OnThemeChanged()
    {
        // Only the first theme change picks a game. In single game mode with a different saved
        // mode, the default is written to settings and LoadGame is not called here. An empty or
        // null mode asks for the game mode window.
        if (!initialThemeLoaded)
        {
            initialThemeLoaded = true;

            if (SLConfig.instance.config.singleGameMode)
            {
                if (USSettings.instance.gameMode != SLConfig.instance.config.defaultGameMode) {
                    USSettings.instance.gameMode = SLConfig.instance.config.defaultGameMode;
                } else {
                    LoadGame(SLConfig.instance.config.defaultGameMode);
                }
            }
            else if (USSettings.instance.gameMode == string.Empty ||
                USSettings.instance.gameMode == null)
            {
                USEventManager.TriggerEvent(SLEvents.REQUEST_SHOW_GAME_MODE_WINDOW);
            }
            else
            {
                LoadGame(USSettings.instance.gameMode);
            }
        }
    }

    public void LoadTheme(int themeIdx)
    {
        LoadTheme((Theme)themeIdx);
    }

    public void LoadTheme(Theme theme) {
        string scene = USConstants.THEME_SCENES[(int)theme];
        // Theme 0 picks a random scene. Random.Range with ints excludes the maximum, so with 4
        // scenes it picks 1, 2 or 3, never index 0.
        if ((int)theme == 0) {
            scene = USConstants.THEME_SCENES[UnityEngine.Random.Range(1, USConstants.THEME_SCENES.Length)];
        }
        StartCoroutine(LoadThemeCR(scene));
    }

    private IEnumerator LoadThemeCR(string scene)
    {
        USEventManager.TriggerEvent(SLEvents.REQUEST_RESTART);
        USEventManager.TriggerEvent(SLEvents.LEVEL_LOADING);

        AsyncOperation op = SceneManager.LoadSceneAsync(scene);
        yield return op;

        USEventManager.TriggerEvent(SLEvents.LEVEL_LOADED);
        USEventManager.TriggerEvent(SLEvents.THEME_CHANGED);
    }

    /// <summary>
    /// Sets the two UI sprites for any string, but only the five known modes load a game.
    /// </summary>
    public void LoadGame(string gameMode)
    {
        if (gameMode == USConstants.POKER_HAND) {
            uiStarImage.sprite = pokerHandCoins;
            uiHandImage.sprite = pokerHandPot;
        } else {
            uiStarImage.sprite = defaultStar;
            uiHandImage.sprite = defaultHand;
        }

        if (gameMode == USConstants.KLONDIKE) {
            LoadGame(GameMode.KLONDIKE);
        } else if (gameMode == USConstants.FREECELL) {
            LoadGame(GameMode.FREECELL);
        } else if (gameMode == USConstants.CARD_MATCH) {
            LoadGame(GameMode.CARD_MATCH);
        } else if (gameMode == USConstants.SPIDER) {
            LoadGame(GameMode.SPIDER);
        } else if (gameMode == USConstants.POKER_HAND) {
            LoadGame(GameMode.POKER_HAND);
        }
    }

    public void LoadGame(GameMode gameMode)
    {
        SLGame gamePrefab = null;

        switch (gameMode) {
            case GameMode.FREECELL:
                gamePrefab = freecell;
                break;

            case GameMode.KLONDIKE:
                gamePrefab = klondike;
                break;

            case GameMode.CARD_MATCH:
                gamePrefab = cardMatch;
                break;

            case GameMode.POKER_HAND:
                gamePrefab = pokerHand;
                break;

            case GameMode.SPIDER:
                gamePrefab = spider;
                break;
        }

        LoadGamePrefab(gamePrefab);
    }

    public void LoadGamePrefab(SLGame gamePrefab)
    {
        // The old game runs its own Destroy and is then removed immediately, before the new prefab
        // is instantiated.
        if (game != null)
        {
            game.Destroy();
            DestroyImmediate(game.gameObject);
        }

        game = Instantiate(gamePrefab);
        USSettings.instance.DisableOptionsForSingleGameMode();
        USEventManager.TriggerEvent(SLEvents.REQUEST_HIDE_SETTINGS);
    }

    /// <summary>
    /// Re-enables every collider before restarting, so a restart while input is disabled leaves
    /// them on.
    /// </summary>
    public void RequestRestart()
    {
        BoxCollider[] boxColliders = FindObjectsOfType<BoxCollider>();

        foreach (BoxCollider bc in boxColliders)
        {
            bc.enabled = true;
        }

        USEventManager.TriggerEvent(SLEvents.REQUEST_RESTART);
    }

    public void DisableAllBoxColliders()
    {
        // FindObjectsOfType finds only active objects, so colliders on inactive objects keep their
        // state.
        BoxCollider[] boxColliders = FindObjectsOfType<BoxCollider>();

        foreach (BoxCollider bc in boxColliders)
        {
            bc.enabled = false;
        }
    }

    public void EnabledAllBoxColliders()
    {
        BoxCollider[] boxColliders = FindObjectsOfType<BoxCollider>();

        foreach (BoxCollider bc in boxColliders)
        {
            bc.enabled = true;
        }
    }
}
