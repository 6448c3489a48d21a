// Stand-in for the TextMesh Pro plug-in (namespace TMPro): a 3D text label keeping its text,
// colour, gradient, font size and material, and a mesh whose bounds follow the text's size.
using System;
using UnityEngine;

namespace TMPro
{
	/// <summary>The four corner colours of a text's vertex gradient.</summary>
	public struct VertexGradient
	{
		public Color topLeft;
		public Color topRight;
		public Color bottomLeft;
		public Color bottomRight;
	}

	public class TextMeshPro : MonoBehaviour
	{
		// A glyph is taken as half an em wide and an em is fontSize / 10 units, so the size of a
		// text is plain and deterministic: 10 characters at fontSize 2 are 1 unit wide.
		const float EmPerFontSize = 0.1f;
		const float GlyphWidthInEms = 0.5f;

		public float fontSize = 36f;
		public Color color = Color.white;
		public VertexGradient colorGradient;
		public Material fontSharedMaterial;

		string _text = string.Empty;
		Mesh _mesh;
		bool meshDirty = true;

		public string text
		{
			get { return _text; }
			set
			{
				_text = value ?? string.Empty;
				meshDirty = true;
			}
		}

		/// <summary>The text's mesh as last built (by ForceMeshUpdate or a frame).</summary>
		public Mesh mesh
		{
			get
			{
				if (_mesh == null) ForceMeshUpdate();
				return _mesh;
			}
		}

		/// <summary>Rebuilds the mesh now: bounds centred on the label, sized by the longest line
		/// and the number of lines.</summary>
		public void ForceMeshUpdate()
		{
			if (_mesh == null) _mesh = new Mesh();
			string[] lines = _text.Split('\n');
			int longest = 0;
			foreach (string line in lines) longest = Math.Max(longest, line.Length);
			float em = fontSize * EmPerFontSize;
			float width = longest * em * GlyphWidthInEms;
			float height = _text.Length == 0 ? 0f : lines.Length * em;
			_mesh.bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0f));
			meshDirty = false;
		}

		void LateUpdate()
		{
			if (meshDirty) ForceMeshUpdate();
		}
	}
}
