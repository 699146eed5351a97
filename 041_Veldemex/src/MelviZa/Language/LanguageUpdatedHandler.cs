namespace MelviZa.Language
{
	///<summary>
	/// Defines the event handler delegate for a language updated event.
	///</summary>
	public delegate void LanguageUpdatedHandler(string language);
}
