/*
 * Toggling flips a flag, swaps the icon's sprite to match, and shows or hides every grouped
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLShowHideElements : MonoBehaviour
{
	public Sprite open, closed;
	public Image icon;
	public GameObject[] toggleGroup;
	public bool on = true;
	
	// Use this for initialization
	void Start ()
	{
		// Only the icon is synced at start; grouped objects keep their scene state until the first
		// Toggle.
		UpdateIcon();
	}
	
	private void UpdateIcon()
	{
		icon.sprite = on ? open : closed;
	}
	
	public void Toggle()
	{
		on = !on;
		UpdateIcon();
		
		foreach(GameObject go in toggleGroup)
		{
			go.SetActive(on);
		}
	}
}
