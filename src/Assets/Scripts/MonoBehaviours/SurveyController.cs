/*
 * On the first quit request, cancels the quit, opens the link from the first line of url.txt
 * unless it is bypassed, then quits again; any file or open errors are swallowed.
 */
using System;
using System.IO;
using UnityEngine;

public class SurveyController : CustomMonoBehaviour
{
	private static bool surveyPageOpened;
	public static void OpenSurveyPage()
	{
		try
		{
			// Set first, so the repeated quit goes through even on bypass or failure.
			surveyPageOpened = true;
			if (ScreenController.SystemRequirementsFailed || Config.Data.AsBool("BypassSurveyUrlOpening", false))
			{
				return;
			}
			string path = null;
			using (TextReader textReader = new StreamReader("url.txt"))
			{
				path = textReader.ReadLine();
			}
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			Application.OpenURL(path);
		}
		catch (Exception)
		{
		}
	}
	
	public void OnApplicationQuit()
	{
		if (!SurveyController.surveyPageOpened)
		{
			Application.CancelQuit();
			SurveyController.OpenSurveyPage();
			Application.Quit();
		}
	}
}
