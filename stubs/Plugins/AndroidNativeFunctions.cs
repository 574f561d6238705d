// Stands in for AndroidNativeFunctions, the asset that shows Android toasts and alert dialogs.
// What would show on the screen is printed and recorded with the device's calls
// (AndroidDevice.Record: "toast(...)", "alert(...)"). ShowAlert answers at once with the positive button
// (Android's BUTTON_POSITIVE, -1), as the device stand-in grants what it is asked. Its callback
// takes the game's own DialogInterface enum, which this assembly cannot see, so the callback's
// type is generic and the answer is made from the number -1.
using System;
using UnityEngine;

public class AndroidNativeFunctions
{
	public static void ShowToast(string message, bool shortDuration = true)
	{
		AndroidDevice.Record("toast", message);
	}

	public static void ShowAlert<T>(string message, string title, string positiveButton, string negativeButton, string neutralButton, Action<T> onClickListener) where T : struct, Enum
	{
		AndroidDevice.Record("alert", title, message, positiveButton, negativeButton, neutralButton);
		Debug.Log("Alert answered: " + positiveButton);
		if (onClickListener != null)
			onClickListener((T)Enum.ToObject(typeof(T), -1));
	}
}
