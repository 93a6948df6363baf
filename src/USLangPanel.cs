/*
 * At start, builds one button per language pack under this panel, each with zero local position
 * and unit scale. Each button gets its pack code, its flag sprite and its display name.
 */
using UnityEngine;
using UnityEngine.UI;

public class USLangPanel : MonoBehaviour {

    public GameObject langWindow;
    public USLangButton langButtonPrefab;

	// Use this for initialization
	void Start () {
        foreach (LangPack lp in USi18n.instance.langs)
        {
            USLangButton button = Instantiate(langButtonPrefab);
            button.langWindow = langWindow;
            button.lang = lp.code;
            button.transform.SetParent(transform, false);
            button.transform.localPosition = Vector2.zero;
            button.transform.localScale = new Vector3(1, 1, 1);

            Sprite sprite;

            // If no flag exists for the code, the sprite stays null.
            USi18n.instance.flags.TryGetValue(lp.code, out sprite);

            button.GetComponentInChildren<Button>().GetComponent<Image>().sprite = sprite;
            button.GetComponentInChildren<Text>().text = USi18n.instance.GetLangLiteral(lp.code);
        }
	}
}
