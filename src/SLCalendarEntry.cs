/*
 * Holds the icon and date label of one calendar day cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLCalendarEntry : MonoBehaviour {

	public Image iconImage;
	public Text dateText;

}
