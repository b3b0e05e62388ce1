/*
 * Holds localized UI text read from a JSON resource whose keys match the field names.
 */
using UnityEngine;
using UnityEngine.UI;

public class Strings
{
	public string connection_failure;
	public string create;
	public string exit;
	public string invalid_id;
	public string select_your_avatar;
    public string join;
	public string join_a_room;
	public string leave;
    public string or_create_a_room;
    public string slides_not_found;
    public string steam_is_not_open_open_steam_and_try_again;
	public string the_application_is_outdated;
	public string unable_to_connect_verify_your_internet_connection;
	public string unable_to_connect_verify_the_room_ID_and_your_internet_connection;
	public string update;
    
	public static Strings CreateFromJSON()
	{
		string lang;
		
		// Portuguese maps to Lang/pt and Italian to Lang/it; every other system language falls
		// back to Lang/en.
		if (Application.systemLanguage == SystemLanguage.Portuguese)
		{
			lang = "pt";
		}
		else if (Application.systemLanguage == SystemLanguage.Italian)
		{
			lang = "it";
		}
		else 
		{
			lang = "en";
		}
		
		// JsonUtility leaves a field null when its key is absent from the chosen file.
		return JsonUtility.FromJson<Strings>(Resources.Load<TextAsset>("Lang/" + lang).text);
	}
}
