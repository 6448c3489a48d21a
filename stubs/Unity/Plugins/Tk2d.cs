// Stand-in for the 2D Toolkit plug-in (global namespace): sprites (colour and the sprite shown
// from the names of their collection), UI items (focus, click with its message and events),
// scrollbars, scrollable areas, text inputs and the sprite collection data of an asset bundle.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>What both sprite kinds share: colour and which sprite of the collection is shown.</summary>
public abstract class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;

	/// <summary>The names of the sprites in this sprite's collection, by id (set by the scene).</summary>
	public List<string> spriteNames = new List<string>();
	public int spriteId;

	public string CurrentSpriteName
	{
		get { return spriteId >= 0 && spriteId < spriteNames.Count ? spriteNames[spriteId] : null; }
	}

	/// <summary>The id of the named sprite in the collection, or -1 when it has none.</summary>
	public int GetSpriteIdByName(string name)
	{
		return spriteNames.IndexOf(name);
	}

	public bool SetSprite(int newSpriteId)
	{
		if (newSpriteId < 0 || newSpriteId >= spriteNames.Count)
		{
			Debug.LogError("tk2d: no sprite with id " + newSpriteId + " in " + name);
			return false;
		}
		spriteId = newSpriteId;
		return true;
	}

	public bool SetSprite(string spriteName)
	{
		int id = GetSpriteIdByName(spriteName);
		if (id == -1)
		{
			Debug.LogError("tk2d: no sprite named " + spriteName + " in " + name);
			return false;
		}
		return SetSprite(id);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
}

/// <summary>
/// A clickable item. The scene names a target and a method (sendMessageTarget,
/// SendMessageOnClickMethodName); a click raises OnClick and OnClickUIItem and sends that message
/// with the item (a handler may take it or not).
/// Select/Exit move the gamepad focus onto and off the item.
/// </summary>
public class tk2dUIItem : MonoBehaviour
{
	public enum SelectableUI
	{
		None,
		Button,
		HorizontalScrollbar,
		VerticalScrollbar,
		Image,
		OtherGames,
		TextInput
	}

	public SelectableUI Selectable = SelectableUI.Button;
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = string.Empty;

	public event Action OnClick;
	public event Action<tk2dUIItem> OnClickUIItem;

	public bool IsSelected { get; private set; }

	public void Select()
	{
		IsSelected = true;
	}

	public void Exit()
	{
		IsSelected = false;
	}

	/// <summary>The press ends on the item: it is clicked.</summary>
	public void Release()
	{
		SimulateClick();
	}

	/// <summary>A click on the item, as the touch or mouse would do it; a disabled or hidden item
	/// does not answer. Returns whether the click happened.</summary>
	public bool SimulateClick()
	{
		if (!enabled || !gameObject.activeInHierarchy)
		{
			return false;
		}
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
		{
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
		}
		return true;
	}
}

/// <summary>A scrollbar whose value runs from 0 to 1; the fixed scrolls move it by one step.</summary>
public class tk2dUIScrollbar : MonoBehaviour
{
	public float scrollStep = 0.1f;
	public GameObject sendMessageTarget;
	public string SendMessageOnScrollMethodName = string.Empty;

	public event Action<tk2dUIScrollbar> OnScroll;

	float _value;

	public float Value
	{
		get { return _value; }
		set
		{
			float clamped = Mathf.Clamp01(value);
			if (clamped == _value) return;
			_value = clamped;
			if (OnScroll != null) OnScroll(this);
			if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName))
			{
				sendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this);
			}
		}
	}

	public void ScrollUpFixed()
	{
		Value = _value - scrollStep;
	}

	public void ScrollDownFixed()
	{
		Value = _value + scrollStep;
	}
}

/// <summary>
/// An area whose content slides under a visible window. Value (0 to 1) is how far it is scrolled;
/// the content container is placed to match.
/// </summary>
public class tk2dUIScrollableArea : MonoBehaviour
{
	public enum Axes { XAxis, YAxis }

	public Axes scrollAxes = Axes.YAxis;
	public GameObject contentContainer;
	public float ContentLength;
	public float VisibleAreaLength;

	float _value;

	public float Value
	{
		get { return _value; }
	}

	public void SetScrollPercentWithoutEvent(float percent)
	{
		_value = Mathf.Clamp01(percent);
		if (contentContainer == null) return;
		float offset = _value * Mathf.Max(0f, ContentLength - VisibleAreaLength);
		Vector3 pos = contentContainer.transform.localPosition;
		contentContainer.transform.localPosition = scrollAxes == Axes.YAxis
			? new Vector3(pos.x, offset, pos.z)
			: new Vector3(-offset, pos.y, pos.z);
	}
}

/// <summary>A text field: the text typed into it.</summary>
public class tk2dUITextInput : MonoBehaviour
{
	string _text = string.Empty;

	public string Text
	{
		get { return _text; }
		set { _text = value ?? string.Empty; }
	}
}

/// <summary>The data of a sprite collection, as an asset bundle holds it: its textures.</summary>
public class tk2dSpriteCollectionData : MonoBehaviour
{
	public Texture2D[] textures;
}
