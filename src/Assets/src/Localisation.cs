// The current language and its Translator. Texts are written in English, so a new language starts
// with an empty translation table (its $…$ texts read as written) until one is loaded into it.
public static class Localisation
{
	private static string language;
	private static Translator translator = new Translator();

	public static Translator Translator
	{
		get { return translator; }
	}

	public static string Language
	{
		get { return language; }
		set
		{
			if (value == language)
			{
				return;
			}
			language = value;
			translator = new Translator();
		}
	}
}
