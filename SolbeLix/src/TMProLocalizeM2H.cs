/*
 * Shows Language.Get(keyValue) in this object's TextMeshPro on enable and on ChangedLanguage, and
 * assigns it only when the text differs.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class TMProLocalizeM2H : MonoBehaviour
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
		// Both guards skip the update: textMesh is only set in Awake, and a null key leaves the
		// current text as it is.
		if (textMesh == null) {
			return;
		}
		
		if (keyValue == null) {
			return;
		}
		
		string localizedText = Language.Get (keyValue);
		if (textMesh.text != localizedText) 
		{
			textMesh.text = localizedText;
			} 
	}

}
