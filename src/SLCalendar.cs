/*
 * Shows one month as a grid of day cells, starting at the current month and moved one month at a
 * time by NextMonth and PrevMonth.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SLCalendar : MonoBehaviour
{
	public Button prevMonthButton;
	public Button nextMonthButton;
	public Text monthText;
	public SLCalendarEntry[] entries;

	private DateTime selectedDate;

	void Awake () {
		selectedDate = DateTime.Now;
		UpdateGUI ();
	}

	public void NextMonth() {
		selectedDate = selectedDate.AddMonths (1);
		UpdateGUI ();
	}

	public void PrevMonth() {
		selectedDate = selectedDate.AddMonths (-1);
		UpdateGUI ();
	}

	private void UpdateGUI() {
		DateTime startOfMonth = new DateTime (selectedDate.Year, selectedDate.Month,1);
		int daysInMonth = DateTime.DaysInMonth (selectedDate.Year, selectedDate.Month);
		for (int i = 0; i < entries.Length; i++) {
			SLCalendarEntry entry = entries [i];
			// Cell i shows day i minus the weekday of the 1st (Sunday is 0) plus one; for a 31-day
			// month starting on Wednesday, cells 3 to 33 show 1 to 31.
			if (i >= (int)startOfMonth.DayOfWeek && i < (int)startOfMonth.DayOfWeek + daysInMonth) {
				entry.dateText.text = (i - (int)startOfMonth.DayOfWeek + 1).ToString ();
			} else {
				entry.dateText.text = string.Empty;
			}
		}
		// Shown only while the month is earlier than the current one, so the button never pages
		// past today's month.
		nextMonthButton.gameObject.SetActive ((selectedDate.Year == DateTime.Now.Year && selectedDate.Month < DateTime.Now.Month) || selectedDate.Year < DateTime.Now.Year);
		monthText.text = selectedDate.ToString ("MMM");
	}

}
