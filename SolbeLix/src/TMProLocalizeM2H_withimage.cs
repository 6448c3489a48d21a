/*
 * Localizes a TextMeshPro text, then shifts this object sideways by half the text's width so the
 * text sits beside an image placed at centerX.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class TMProLocalizeM2H_withimage : MonoBehaviour
{
	public string keyValue;
	public float centerX;

	public bool imgIsOnLeft = true;
	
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
		if (textMesh.text != localizedText) 
		{
			textMesh.text = localizedText;
			// Rebuilds the mesh now so its bounds match the new text before they are measured.
			textMesh.ForceMeshUpdate();
			if(imgIsOnLeft)
			{
				// With extents.x 2 and centerX 1, x becomes -1; the position is only recomputed
				// when the text changes.
				transform.localPosition = new Vector3(-textMesh.mesh.bounds.extents.x + centerX , transform.localPosition.y , transform.localPosition.z);
			}
			else
			{
				// Mirror case: the same numbers give x = 3.
				transform.localPosition = new Vector3(textMesh.mesh.bounds.extents.x + centerX , transform.localPosition.y , transform.localPosition.z);
			}
		} 
	}

}
