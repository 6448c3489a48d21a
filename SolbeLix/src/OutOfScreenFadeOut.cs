/*
 * Fades a group of tk2d sprites, sliced sprites and TextMeshPro texts according to how far the
 * object sits horizontally from centerX, and leaves their RGB untouched. Awake wraps each such
 * component in its children, inactive ones included, together with the alpha it had at that
 * moment. Update recomputes alpha only when the combined x changes. Within startDiff of the center
 * each item shows its captured alpha, beyond endDiff it is fully transparent, and in between its
 * alpha scales linearly.
 */
using TMPro;
using UnityEngine;

public class OutOfScreenFadeOut : MonoBehaviour {

	public float centerX;

	/// <summary>
	/// Static, so every instance shares one fade band. If startDiff equals endDiff the fade is a
	/// hard cut: any diff above startDiff is also above endDiff, so the interpolation branch and
	/// its zero divisor are never reached.
	/// </summary>
	public static float startDiff;
	public static float endDiff;

	private FadeOutTk2dSlicedSprite[] slicedSprites;
	private FadeOutTk2dSprite[] sprites;
	private FadeOutTMPro[] textmeshes;

	/// <summary>
	/// Last x seen. Awake seeds it with -999, so the first Update applies alpha even when the
	/// object never moves.
	/// </summary>
	private float prevPosX;

	private Transform trans;
	private Transform parentTrans;

	void Awake () {
		tk2dSlicedSprite[] _slicedSprites = GetComponentsInChildren<tk2dSlicedSprite>(true);
		tk2dSprite[] _sprites = GetComponentsInChildren<tk2dSprite>(true);
		TextMeshPro[] _textmeshes = GetComponentsInChildren<TextMeshPro>(true);

		slicedSprites = new FadeOutTk2dSlicedSprite[_slicedSprites.Length];
		sprites = new FadeOutTk2dSprite[_sprites.Length];
		textmeshes = new FadeOutTMPro[_textmeshes.Length];

		for(int i = 0; i < slicedSprites.Length; i++) {
			slicedSprites[i] = new FadeOutTk2dSlicedSprite(_slicedSprites[i]);
		}
		for(int i = 0; i < sprites.Length; i++) {
			sprites[i] = new FadeOutTk2dSprite(_sprites[i]);
		}
		for(int i = 0; i < textmeshes.Length; i++) {
			textmeshes[i] = new FadeOutTMPro(_textmeshes[i]);
		}

		trans = transform;
		parentTrans = trans.parent;
		prevPosX = -999;
	}

	void Update () {
		// Only the object's own local x and its parent's local x are summed, so the object must
		// have a parent, and movement of higher ancestors is not noticed.
		float posX = trans.localPosition.x + parentTrans.localPosition.x;
		if(prevPosX != posX) {
			prevPosX = posX;
			float diff = Mathf.Abs(prevPosX - centerX);
			if(diff > startDiff) {
				if(diff > endDiff) {
					for(int i = 0; i < slicedSprites.Length; i++) {
						slicedSprites[i].slicedSprite.color = new Color(slicedSprites[i].slicedSprite.color.r, slicedSprites[i].slicedSprite.color.g, slicedSprites[i].slicedSprite.color.b, 0);
					}
					for(int i = 0; i < sprites.Length; i++) {
						sprites[i].sprite.color = new Color(sprites[i].sprite.color.r, sprites[i].sprite.color.g, sprites[i].sprite.color.b, 0);
					}
					for(int i = 0; i < textmeshes.Length; i++) {
						textmeshes[i].textmeshpro.color = new Color(textmeshes[i].textmeshpro.color.r, textmeshes[i].textmeshpro.color.g, textmeshes[i].textmeshpro.color.b, 0);
					}
				} else {
					// Linear ramp from 1 at startDiff down to 0 at endDiff. For example, startDiff
					// 2, endDiff 4 and diff 3 give 0.5, so an item captured at alpha 0.8 shows
					// 0.4.
					float newAlpha = (1 - ((diff - startDiff) / (endDiff - startDiff)));
					for(int i = 0; i < slicedSprites.Length; i++) {
						slicedSprites[i].slicedSprite.color = new Color(slicedSprites[i].slicedSprite.color.r, slicedSprites[i].slicedSprite.color.g, slicedSprites[i].slicedSprite.color.b, slicedSprites[i].initialAlpha * newAlpha);
					}
					for(int i = 0; i < sprites.Length; i++) {
						sprites[i].sprite.color = new Color(sprites[i].sprite.color.r, sprites[i].sprite.color.g, sprites[i].sprite.color.b, sprites[i].initialAlpha * newAlpha);
					}
					for(int i = 0; i < textmeshes.Length; i++) {
						textmeshes[i].textmeshpro.color = new Color(textmeshes[i].textmeshpro.color.r, textmeshes[i].textmeshpro.color.g, textmeshes[i].textmeshpro.color.b, textmeshes[i].initialAlpha * newAlpha);
					}
				}
			} else {
				// Inside the range each item keeps the alpha captured at Awake.
				for(int i = 0; i < slicedSprites.Length; i++) {
					slicedSprites[i].slicedSprite.color = new Color(slicedSprites[i].slicedSprite.color.r, slicedSprites[i].slicedSprite.color.g, slicedSprites[i].slicedSprite.color.b, slicedSprites[i].initialAlpha);
				}
				for(int i = 0; i < sprites.Length; i++) {
					sprites[i].sprite.color = new Color(sprites[i].sprite.color.r, sprites[i].sprite.color.g, sprites[i].sprite.color.b, sprites[i].initialAlpha);
				}
				for(int i = 0; i < textmeshes.Length; i++) {
					textmeshes[i].textmeshpro.color = new Color(textmeshes[i].textmeshpro.color.r, textmeshes[i].textmeshpro.color.g, textmeshes[i].textmeshpro.color.b, textmeshes[i].initialAlpha);
				}
			}
		}
	}

	/// <summary>
	/// Pairs a component with the alpha it had at construction, so fades scale down from that value
	/// rather than from 1.
	/// </summary>
	public class FadeOutTk2dSlicedSprite {
		internal tk2dSlicedSprite slicedSprite;
		internal float initialAlpha;

		public FadeOutTk2dSlicedSprite(tk2dSlicedSprite _slicedSprite) {
			slicedSprite = _slicedSprite;
			initialAlpha = slicedSprite.color.a;
		}
	}

	public class FadeOutTk2dSprite {
		internal tk2dSprite sprite;
		internal float initialAlpha;

		public FadeOutTk2dSprite(tk2dSprite _sprite) {
			sprite = _sprite;
			initialAlpha = sprite.color.a;
		}
	}

	public class FadeOutTMPro {
		internal TextMeshPro textmeshpro;
		internal float initialAlpha;

		public FadeOutTMPro(TextMeshPro _textmeshpro) {
			textmeshpro = _textmeshpro;
			initialAlpha = textmeshpro.color.a;
		}
	}
}
