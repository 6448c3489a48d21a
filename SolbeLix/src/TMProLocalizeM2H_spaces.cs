/*
 * Does the same lookup as the plain localizer, but turns each space into a line break so every
 * word gets its own line.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class TMProLocalizeM2H_spaces : MonoBehaviour
{
	public string keyValue;
	
	private TextMeshPro textMesh;


	public void Awake()
	{
		textMesh = gameObject.GetComponent<TextMeshPro>();
	}

	public void OnEnable()
	{
		LocalizeTextMesh (keyValue);
	}
	
	public void ChangedLanguage()
	{
		LocalizeTextMesh (keyValue);
	}

	public void LocalizeTextMesh(string keyValue)
	{
		if (textMesh == null) {
			return;
		}
		
		
		string localizedText = Language.Get (keyValue);
		// Example: "New Game" is shown as "New" above "Game"; the comparison below uses the
		// replaced string.
		localizedText = localizedText.Replace (' ','\n');

		if (textMesh.text != localizedText) 
		{
			textMesh.text = localizedText;
		} 
	}

}
