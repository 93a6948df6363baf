/*
 * Loads the translation table for the language chosen in USSettings and hands out strings by key.
 * On first access the singleton fills the flag lookup and reads the language list from the
 * i18n/packs JSON resource. It then calls SetLang, which rebuilds the key/value table from the
 * i18n/<lang> text resource, sets the flag button and broadcasts "LangChanged".
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class USi18n : MonoBehaviour {

	public Button langSettingFlag;
    public LangPack[] langs;
    private IDictionary<string, LangPack> langPackLookup;

    public Sprite en;
    public Sprite fr;
	public Sprite cs;
	public Sprite sk;
	public Sprite es;
	public Sprite de;
	public Sprite ru;
	public Sprite pt;
	public Sprite it;
	public Sprite ja;
	public Sprite zh;
	public Sprite ar;

	private Dictionary<string, string> strings = new Dictionary<string, string>();
	public Dictionary<string, Sprite> flags = new Dictionary<string, Sprite>();

	private static USi18n _instance;
    public static USi18n instance
	{
		get
		{
			if (!_instance)
			{
				
				_instance = FindObjectOfType(typeof(USi18n)) as USi18n;
				
				if (!_instance)
					Debug.LogError("There needs to be one active US18n script on a GameObject in your scene.");
				else {
					_instance.Init();
				}
			}
			
			return _instance;
		}
	}

	void Init() {

		// Add throws on a duplicate key, so Init must run only once per component, which the
		// cached instance getter ensures.
		flags.Add("en", en);
		flags.Add("fr", fr);
		flags.Add("es", es);
		flags.Add("cs", cs);
		flags.Add("sk", sk);
		flags.Add("de", de);
		flags.Add("ru", ru);
		flags.Add("pt", pt);
		flags.Add("it", it);
		flags.Add("ja", ja);
		flags.Add("zh", zh);
		flags.Add("ar", ar);

		var langText = Resources.Load ("i18n/packs") as TextAsset;

        LangPackDto dto = JsonUtility.FromJson<LangPackDto>(langText.text);
        langs = dto.langs;

        langPackLookup = new Dictionary<string, LangPack>();
        foreach (LangPack langPack in langs)
        {
            // A later pack with the same code replaces an earlier one.
            langPackLookup[langPack.code] = langPack;
        }

        SetLang();
	}

    /// <summary>
    /// The indexer throws KeyNotFoundException for a code absent from the packs file.
    /// </summary>
    public string GetLangLiteral(string lang)
    {
        return langPackLookup[lang].display;
    }

    public string GetValue(string key) {
		string value;
		// Keys are trimmed and lowercased, matching how SetLang stores them, so " Menu " finds
		// "menu". A missing key logs an error and returns null.
		strings.TryGetValue (key.Trim().ToLower(), out value);
		if(value == null) {
			Debug.LogError("Failed to get key=" + key + " for lang=" + USSettings.instance.lang + " strings count=" + strings.Count);
		}
		return value;
	}

	public void SetLang() {
		// The flags indexer throws when the current language has no sprite.
		langSettingFlag.GetComponent<Image>().sprite = flags [USSettings.instance.lang];
		strings = new Dictionary<string, string>();
		var langText = Resources.Load ("i18n/" + USSettings.instance.lang) as TextAsset;
		// Blank lines are dropped. Each line is split on every '=', and chunks[1] is the value, so
		// "a = b=c" stores "b" under "a". A line with no '=' throws.
		string[] lines = langText.text.Split (new string[] { "\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in lines) {
			string[] chunks = line.Split ('=');
			string translated = chunks[1].Trim ();
			// A literal backslash-n in the file becomes a real newline.
			string newlined = translated.Replace ("\\n", "\n");
			strings[chunks[0].Trim ().ToLower()] = newlined;
		}
		// Fired only after the table is rebuilt, so listeners reading GetValue see the new
		// strings.
		USEventManager.TriggerEvent("LangChanged");
	}

    /// <summary>
    /// Reverses the text, then re-reverses each brace-wrapped word so placeholders stay readable:
    /// "ab {x1}" becomes "}1x{ ba", then "{x1} ba".
    /// </summary>
    private string RTL(string input) {
        // 1. Reverse whole string
        char[] chars = input.ToCharArray();
        Array.Reverse(chars);
        string reversed = new string(chars);
        // 2. Restore reverse for spell words
        string restored = Regex.Replace(reversed, @"(}\w+{)", delegate (Match m)
           {
                char[] wordChars = m.Groups[1].Value.ToCharArray();
                Array.Reverse(wordChars);
                return new string(wordChars);
            }
        );
        return restored;
    }

    [System.Serializable]
    private class LangPackDto
    {
        public LangPack[] langs;
    }
}

[Serializable]
public class LangPack
{
    public string code;
    public string display;
}
