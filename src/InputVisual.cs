/*
 * Works out which sprite and text should stand for a player's input action, then applies them to
 * UI Image/Text or world SpriteRenderer/TextMesh pairs. The static GetGlyph chooses a branch from
 * the last-active controller or an override. The gamepad branch goes through the ControllerEntry
 * held by GlobalGameParam. That entry picks a map by joystick name, resolves the action to an
 * element id through Rewired maps or a fallback table, and matches that id to a GlyphEntry. The
 * keyboard/mouse branch returns a generic key sprite with the key name, or a mouse sprite. The
 * result lands in a GlyphInfo, which the sizing methods then read. Missing, keyboard and mouse
 * sprites come from the singleton instance, so one must exist before any lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;
using UnityEngine.UI;

public class InputVisual : SingletonMagic<InputVisual>
{
	/// <summary>
	/// Output of GetGlyph. A null img means no binding was found. Every GetGlyph branch fills txt,
	/// and the sizing methods read txt.Length, so fill a new instance through GetGlyph before
	/// sizing with it.
	/// </summary>
	public class GlyphInfo
	{
		public Sprite img;

		public string txt;
	}

	[Serializable]
	public class ControllerEntry
	{
		[Serializable]
		public class ControllerMapAndGlyphs
		{
			public HardwareJoystickMap mapping;

			public GlyphEntry[] glyphs;

			public bool fold { get; set; }
		}

		[Serializable]
		public class ControllerActionElementFallback
		{
			[ActionIdProperty(typeof(RewiredActions))]
			public int actionId;

			public int elementIdentifierId;

			public bool fold { get; set; }
		}

		public string name;

		public ControllerType controllerType;

		public RuntimePlatform platform;

		/// <summary>
		/// Used when the controller is not a Joystick or no map name matches. It indexes allMapping
		/// directly, so it must lie within that array.
		/// </summary>
		public int defaultMapIndex;

		/// <summary>
		/// Searched by GetFallBackElementIdentifierId. It must not be null when GetGlyph is called
		/// with a null controller.
		/// </summary>
		public ControllerActionElementFallback[] ControllerMapFallback;

		public ControllerMapAndGlyphs[] allMapping;

		[NonSerialized]
		public bool fold;

		public bool controllerMapFold { get; set; }

		/// <summary>
		/// A linear search where the first map whose ControllerName equals the joystick's name
		/// wins. A null or non-joystick controller skips the search and gets the default map.
		/// </summary>
		public ControllerMapAndGlyphs GetDesiredMapping(Controller controller)
		{
			Joystick joystick = controller as Joystick;
			if (joystick != null)
			{
				for (int i = 0; i < allMapping.Length; i++)
				{
					if (allMapping[i].mapping.ControllerName == joystick.name)
					{
						return allMapping[i];
					}
				}
			}
			return allMapping[defaultMapIndex];
		}

		public Sprite GetGlyph(Controller c, Player p, int actionId, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal, ControllerType controllerType = ControllerType.Joystick)
		{
			if (allMapping == null || allMapping.Length <= 0)
			{
				return SingletonMagic<InputVisual>.singleton.missingSprite;
			}
			// -1 means no element found. It stays -1 if neither the fallback table nor the Rewired
			// maps give an id, and the method then returns missingSprite.
			int elementIdentifierId = -1;
			ControllerMapAndGlyphs desiredMapping = GetDesiredMapping(c);
			if (desiredMapping != null)
			{
				ActionElementMap actionElementMap = null;
				// With no controller, the fallback table is consulted first. Rewired's maps are
				// searched by action only, without a controller, and only when that table has no
				// entry.
				if (c == null)
				{
					elementIdentifierId = GetFallBackElementIdentifierId(actionId);
					if (elementIdentifierId == -1)
					{
						if (isAxis)
						{
							actionElementMap = p.controllers.maps.GetFirstAxisMapWithAction(actionId, false);
						}
						else
						{
							actionElementMap = p.controllers.maps.GetFirstElementMapWithAction(actionId, false);
						}
					}
				}
				else if (isAxis)
				{
					actionElementMap = p.controllers.maps.GetFirstAxisMapWithAction(c, actionId, true);
				}
				else
				{
					actionElementMap = p.controllers.maps.GetFirstElementMapWithAction(c, actionId, true);
				}
				if (actionElementMap != null)
				{
					elementIdentifierId = actionElementMap.elementIdentifierId;
				}
				if (elementIdentifierId != -1)
				{
					// The first glyph whose elementId matches wins. A match with no sprite for the
					// requested GlyphType still returns missingSprite instead of null.
					for (int i = 0; i < desiredMapping.glyphs.Length; i++)
					{
						if (desiredMapping.glyphs[i].elementId == elementIdentifierId)
						{
							Sprite sprite = desiredMapping.glyphs[i].GetGlyph(glyphType);
							return (sprite != null) ? sprite : SingletonMagic<InputVisual>.singleton.missingSprite;
						}
					}
				}
			}
			return SingletonMagic<InputVisual>.singleton.missingSprite;
		}

		/// <summary>
		/// Returns the first matching entry's element id, or -1 when the action has no entry.
		/// </summary>
		private int GetFallBackElementIdentifierId(int actionId)
		{
			ControllerActionElementFallback[] controllerMapFallback = ControllerMapFallback;
			foreach (ControllerActionElementFallback controllerActionElementFallback in controllerMapFallback)
			{
				if (controllerActionElementFallback.actionId == actionId)
				{
					return controllerActionElementFallback.elementIdentifierId;
				}
			}
			return -1;
		}
	}

	[Serializable]
	public class GlyphEntry
	{
		/// <summary>
		/// ForceButton is rewritten to Normal by the static GetGlyph before a lookup reaches a
		/// GlyphEntry.
		/// </summary>
		public enum GlyphType
		{
			Normal,
			Positive,
			Negative,
			ForceButton
		}

		public int elementId;

		public Sprite glyph;

		public Sprite positiveGlyph;

		public Sprite negativeGlyph;

		public Sprite GetGlyph(GlyphType type = GlyphType.Normal)
		{
			// The switch assigns result in every case, so this starting value is always replaced.
			// A null field is returned as null, and ControllerEntry.GetGlyph substitutes
			// missingSprite.
			Sprite result = SingletonMagic<InputVisual>.singleton.missingSprite;
			switch (type)
			{
			default:
				result = glyph;
				break;
			case GlyphType.Positive:
				result = positiveGlyph;
				break;
			case GlyphType.Negative:
				result = negativeGlyph;
				break;
			}
			return result;
		}
	}

	[Serializable]
	public struct MouseInfo
	{
		public Sprite LeftMouse;

		public Sprite RightMouse;

		public Sprite MiddleMouse;

		public Sprite DefaultMouse;
	}

	/// <summary>
	/// Shown behind keyboard key names, which are drawn as text over it.
	/// </summary>
	public Sprite generickeyboardSprite;

	public Sprite missingSprite;

	public MouseInfo mouseSpriteInfo;

	/// <summary>
	/// Child name used by InitInputGlyph to find and reuse a glyph object it created earlier.
	/// </summary>
	private const string INPUT_GLYPH_NAME = "InputText";

	/// <summary>
	/// ForceButton turns an axis prompt into a plain button prompt. Gamepad results carry a sprite
	/// only; keyboard results carry the generic key sprite plus the key name as text.
	/// </summary>
	public static void GetGlyph(GlyphInfo toChange, Player player, int actionId, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal, bool overridelastActiveController = false, ControllerType overrideControllerType = ControllerType.Joystick, Pole overrideControllerAxisContribution = Pole.Positive)
	{
		// ForceButton is turned into a non-axis Normal lookup here, so the lower layers never see
		// it.
		if (glyphType == GlyphEntry.GlyphType.ForceButton)
		{
			isAxis = false;
			glyphType = GlyphEntry.GlyphType.Normal;
		}
		Controller lastActiveController = GetLastActiveController(player);
		// The gamepad branch runs when there is no override and the controller is null or a
		// joystick, or when the override asks for Joystick. With an override but no joystick
		// attached, the last active controller is passed on unchanged, and GetDesiredMapping then
		// falls back to the default map.
		if ((!overridelastActiveController && (lastActiveController == null || lastActiveController.type == ControllerType.Joystick)) || (overridelastActiveController && overrideControllerType == ControllerType.Joystick))
		{
			if (overridelastActiveController && player.controllers.joystickCount > 0)
			{
				lastActiveController = player.controllers.Joysticks[0];
			}
			toChange.img = GlobalGameParam.singleton.currentInputVisualControllers.GetGlyph(lastActiveController, player, actionId, isAxis, glyphType);
			toChange.txt = string.Empty;
		}
		else if ((!overridelastActiveController && (lastActiveController.type == ControllerType.Keyboard || lastActiveController.type == ControllerType.Mouse)) || (overridelastActiveController && (overrideControllerType == ControllerType.Keyboard || overrideControllerType == ControllerType.Mouse)))
		{
			// Keyboard/mouse branch. It builds one element map, trying keyboard maps first and
			// then mouse maps.
			ActionElementMap firstElementMapWithAction = null;
			// A non-overridden keyboard searches its own maps. A mouse or an override searches
			// keyboard maps by type. For axes it takes the first keyboard map whose
			// axisContribution equals overrideControllerAxisContribution, which is Positive by
			// default; Negative picks the key on the negative side.
			if (!overridelastActiveController && lastActiveController.type != ControllerType.Mouse)
			{
				firstElementMapWithAction = player.controllers.maps.GetFirstElementMapWithAction(lastActiveController, actionId, true);
			}
			else if (!isAxis)
			{
				firstElementMapWithAction = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Keyboard, actionId, false);
			}
			else
			{
				ActionElementMap[] keyboardMaps = player.controllers.maps.ElementMapsWithAction(ControllerType.Keyboard, actionId, false);
				foreach (ActionElementMap actionElementMap in keyboardMaps)
				{
					if (actionElementMap.axisContribution == overrideControllerAxisContribution)
					{
						firstElementMapWithAction = actionElementMap;
						break;
					}
				}
			}
			// Mouse maps are only a second choice, tried when no keyboard element is bound to the
			// action.
			if (firstElementMapWithAction == null)
			{
				firstElementMapWithAction = player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Mouse, actionId, false);
			}
			if (firstElementMapWithAction == null)
			{
				// A null img makes ChangeImageSpriteAndSize disable the Image and log an error.
				toChange.img = null;
				toChange.txt = string.Empty;
			}
			else if (firstElementMapWithAction.controllerMap.controllerType == ControllerType.Mouse)
			{
				// Element ids 2 to 5 each pick a fixed mouse sprite with no text. Any other id
				// gets the default mouse sprite labelled by GetMouseText.
				switch (firstElementMapWithAction.elementIdentifierId)
				{
				case 2:
					toChange.img = SingletonMagic<InputVisual>.singleton.mouseSpriteInfo.DefaultMouse;
					toChange.txt = string.Empty;
					break;
				case 3:
					toChange.img = SingletonMagic<InputVisual>.singleton.mouseSpriteInfo.LeftMouse;
					toChange.txt = string.Empty;
					break;
				case 4:
					toChange.img = SingletonMagic<InputVisual>.singleton.mouseSpriteInfo.RightMouse;
					toChange.txt = string.Empty;
					break;
				case 5:
					toChange.img = SingletonMagic<InputVisual>.singleton.mouseSpriteInfo.MiddleMouse;
					toChange.txt = string.Empty;
					break;
				default:
					toChange.img = SingletonMagic<InputVisual>.singleton.mouseSpriteInfo.DefaultMouse;
					toChange.txt = SingletonMagic<InputVisual>.singleton.GetMouseText(firstElementMapWithAction.elementIdentifierId);
					break;
				}
			}
			else
			{
				// Keyboard prompts carry text, which widens the sprite in the sizing methods.
				toChange.img = SingletonMagic<InputVisual>.singleton.generickeyboardSprite;
				toChange.txt = firstElementMapWithAction.keyboardKeyCode.ToString();
			}
		}
		else
		{
			// Reached only for controller types other than Joystick, Keyboard and Mouse, whether
			// last active or requested by override.
			toChange.img = SingletonMagic<InputVisual>.singleton.missingSprite;
			toChange.txt = "Missing";
		}
	}

	/// <summary>
	/// Ids above 5 are shown minus 2, so id 7 gives "5". Ids of 5 or below, which reach here only
	/// as 0 or 1, give empty text.
	/// </summary>
	private string GetMouseText(int elementIdentifierID)
	{
		if (elementIdentifierID > 5)
		{
			return (elementIdentifierID - 2).ToString();
		}
		return string.Empty;
	}

	/// <summary>
	/// Gamepads return the element identifier's name from the joystick map chosen by
	/// GetDesiredMapping. Keyboards return the key code name. Mouse and other types return empty.
	/// </summary>
	public static string GetMappingName(Player player, int actionID)
	{
		Controller lastActiveController = GetLastActiveController(player);
		if (lastActiveController == null || lastActiveController.type == ControllerType.Joystick)
		{
			ControllerEntry.ControllerMapAndGlyphs desiredMapping = GlobalGameParam.singleton.currentInputVisualControllers.GetDesiredMapping(lastActiveController);
			ActionElementMap firstElementMapWithAction = player.controllers.maps.GetFirstElementMapWithAction(GetLastActiveControllerType(player), actionID, true);
			return desiredMapping.mapping.GetElementIdentifier(firstElementMapWithAction.elementIdentifierId).name;
		}
		if (lastActiveController.type == ControllerType.Keyboard)
		{
			ActionElementMap keyboardElementMap = player.controllers.maps.GetFirstElementMapWithAction(lastActiveController, actionID, true);
			return keyboardElementMap.keyboardKeyCode.ToString();
		}
		return string.Empty;
	}

	public bool WindowsException(RuntimePlatform platform)
	{
		// True only when both the given platform and the running one are a Windows player or the
		// Windows editor, so the editor and the player count as the same platform.
		if ((platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsEditor) && (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Converts the InputType through InputHandler, then uses the id lookup without override
	/// options.
	/// </summary>
	public static void GetGlyph(GlyphInfo toChange, Player player, InputType input, bool isAxis, GlyphEntry.GlyphType glyphType = GlyphEntry.GlyphType.Normal)
	{
		InputAction inputAction = InputHandler.InputTypeToRewiredAction(input);
		GetGlyph(toChange, player, inputAction.id, isAxis, glyphType);
	}

	/// <summary>
	/// Falls back to the first joystick and then the keyboard. It returns null only when the player
	/// or its controllers are null, or no keyboard is present.
	/// </summary>
	public static Controller GetLastActiveController(Player p)
	{
		if (p == null || p.controllers == null)
		{
			return null;
		}
		Controller lastActiveController = p.controllers.GetLastActiveController();
		if (lastActiveController == null)
		{
			if (p.controllers.joystickCount > 0)
			{
				lastActiveController = p.controllers.Joysticks[0];
			}
			else
			{
				lastActiveController = p.controllers.Keyboard;
			}
		}
		return lastActiveController;
	}

	/// <summary>
	/// Uses the same fallback order as GetLastActiveController but returns only the type, with
	/// Joystick as the default when nothing is found.
	/// </summary>
	public static ControllerType GetLastActiveControllerType(Player p)
	{
		if (p == null || p.controllers == null)
		{
			return ControllerType.Joystick;
		}
		Controller controller = p.controllers.GetLastActiveController();
		if (controller == null)
		{
			if (p.controllers.joystickCount > 0)
			{
				controller = p.controllers.Joysticks[0];
			}
			else
			{
				controller = p.controllers.Keyboard;
			}
		}
		return (controller == null) ? ControllerType.Joystick : controller.type;
	}

	/// <summary>
	/// Keeps the image at a fixed height, scaled from the sprite's pixel size, and widens it by 20%
	/// per text character. Example: a 100x100 sprite with initialHeight 50 and text "Space" gives
	/// scale 0.5 and padded width 100x2=200, so the size is (100, 50). With no text, the height
	/// works out to sprite height x scale, which equals initialHeight. Passing 0 reads the current
	/// height instead; after an earlier resize, that may already be the adjusted value.
	/// </summary>
	public static void ChangeImageSpriteAndSize(GlyphInfo glyphInfo, Image img, Text text, float initialHeight = 0f)
	{
		if (glyphInfo == null)
		{
			return;
		}
		if (img)
		{
			if (glyphInfo.img)
			{
				img.enabled = true;
				if (initialHeight == 0f)
				{
					initialHeight = img.rectTransform.sizeDelta.y;
				}
				img.sprite = glyphInfo.img;
				float scale = initialHeight / ((!(img.sprite != null)) ? 100f : img.sprite.rect.size.y);
				float aspectRatio = img.sprite.rect.size.y / img.sprite.rect.size.x;
				float paddedWidth = img.sprite.rect.size.x * (1f + 0.2f * (float)glyphInfo.txt.Length);
				img.rectTransform.sizeDelta = new Vector2(paddedWidth * scale, (!(glyphInfo.txt.Length > 0f)) ? (paddedWidth * aspectRatio * scale) : (img.sprite.rect.size.x * scale));
			}
			else
			{
				img.enabled = false;
				MagicDebug.DebugLogError("Missing glyph sprite");
			}
		}
		if (text)
		{
			text.text = glyphInfo.txt;
			text.transform.localScale = Vector3.one;
			if (img)
			{
				// The text takes the image's pivot and size, so the label sits centered over the
				// sprite.
				text.rectTransform.pivot = img.rectTransform.pivot;
				text.rectTransform.sizeDelta = img.rectTransform.sizeDelta;
				text.transform.localPosition = Vector3.zero;
			}
			// The local position is zeroed again after a delay of twice the current frame's
			// deltaTime. RunAfter runs on the InputVisual singleton.
			MagicUtility.RunAfter(SingletonMagic<InputVisual>.singleton, delegate
			{
				text.transform.localPosition = Vector3.zero;
			}, Time.deltaTime * 2f, true);
		}
	}

	/// <summary>
	/// Stops the coroutine passed in before starting a new one on GlobalGameplayManager. Callers
	/// should store the returned handle and pass it back next time, so that two fades never run on
	/// the same pair.
	/// </summary>
	public static Coroutine ChangeImageSpriteAndTextAlpha(Coroutine run, SpriteRenderer img, TextMesh text, float speed, float desiredAlpha, bool clearAfter = false)
	{
		if (!img || !text)
		{
			return null;
		}
		if (run != null)
		{
			SingletonMagic<GlobalGameplayManager>.singleton.StopCoroutine(run);
		}
		run = SingletonMagic<GlobalGameplayManager>.singleton.StartCoroutine(ChangeSpriteAndTextAlphaRun(img, text, speed, desiredAlpha, clearAfter));
		return run;
	}

	/// <summary>
	/// Alpha moves by 0.33 x speed per second, so speed 3 fades from 1 to 0 in about a second. The
	/// loop ends when the image alpha lands exactly on the target, which MoveTowards reaches. RGB
	/// is captured once at the start, so color changes made during the fade are overwritten.
	/// </summary>
	private static IEnumerator ChangeSpriteAndTextAlphaRun(SpriteRenderer img, TextMesh text, float speed, float desiredAlpha, bool clearAfter = false)
	{
		if (!img || !text)
		{
			yield break;
		}
		Color imgCol = img.color;
		Color textCol = text.color;
		while (img != null && img.color.a != desiredAlpha)
		{
			imgCol.a = Mathf.MoveTowards(img.color.a, desiredAlpha, Time.deltaTime * 0.33f * speed);
			img.color = imgCol;
			textCol.a = Mathf.MoveTowards(text.color.a, desiredAlpha, Time.deltaTime * 0.33f * speed);
			text.color = textCol;
			yield return null;
		}
		if (clearAfter)
		{
			ClearGlyph(img, text);
		}
	}

	/// <summary>
	/// Hides the image and empties the text without changing the sprite.
	/// </summary>
	public static void ChangeImageSpriteAndSizeToHiden(Image img, Text text)
	{
		if (img)
		{
			img.enabled = false;
		}
		if (text)
		{
			text.text = string.Empty;
			text.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// World-space variant. Prompts with text use Sliced mode so the sprite stretches around the
	/// label, and width grows by 30% per character. "Tab" gives size (1.9, 1). With no text, the
	/// width is 1 and the height is the sprite's aspect ratio. A null sprite leaves the size
	/// unchanged.
	/// </summary>
	public static void ChangeSpriteAndSize(GlyphInfo glyphInfo, SpriteRenderer img, TextMesh text)
	{
		if (glyphInfo != null)
		{
			if (img)
			{
				if (glyphInfo.txt != string.Empty)
				{
					img.drawMode = SpriteDrawMode.Sliced;
				}
				else
				{
					img.drawMode = SpriteDrawMode.Simple;
				}
				img.enabled = true;
				img.sprite = glyphInfo.img;
				if (img.sprite != null)
				{
					float aspectRatio = img.sprite.rect.size.y / img.sprite.rect.size.x;
					float width = 1f * (1f + 0.3f * (float)glyphInfo.txt.Length);
					img.size = new Vector2(width, (!(glyphInfo.txt.Length > 0f)) ? (width * aspectRatio) : 1f);
				}
			}
			if (text)
			{
				text.text = glyphInfo.txt;
			}
		}
	}

	public static void ChangeSpriteAndSize(GlyphInfo glyphInfo, GameObject buttonHolder)
	{
		// GetComponentInChildren also checks the holder itself and returns the first match found.
		SpriteRenderer spriteRenderer = buttonHolder.GetComponentInChildren<SpriteRenderer>();
		TextMesh textMesh = buttonHolder.GetComponentInChildren<TextMesh>();
		ChangeSpriteAndSize(glyphInfo, spriteRenderer, textMesh);
	}

	/// <summary>
	/// Clears the sprite and text but leaves both components enabled. IsGlyphActive then reports
	/// false.
	/// </summary>
	public static void ClearGlyph(GameObject buttonHolder)
	{
		if (buttonHolder == null)
		{
			return;
		}
		SpriteRenderer spriteRenderer = buttonHolder.GetComponentInChildren<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			spriteRenderer.sprite = null;
		}
		TextMesh textMesh = buttonHolder.GetComponentInChildren<TextMesh>();
		if (textMesh != null)
		{
			textMesh.text = string.Empty;
		}
	}

	public static void ClearGlyph(SpriteRenderer img, TextMesh text)
	{
		if (img != null)
		{
			img.sprite = null;
		}
		if (text != null)
		{
			text.text = string.Empty;
		}
	}

	/// <summary>
	/// Active means the sprite is set or the text is non-empty.
	/// </summary>
	public static bool IsGlyphActive(GameObject buttonHolder)
	{
		if (buttonHolder == null)
		{
			return false;
		}
		SpriteRenderer spriteRenderer = buttonHolder.GetComponentInChildren<SpriteRenderer>();
		if (spriteRenderer != null && spriteRenderer.sprite != null)
		{
			return true;
		}
		TextMesh textMesh = buttonHolder.GetComponentInChildren<TextMesh>();
		if (textMesh != null && !string.IsNullOrEmpty(textMesh.text))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reuses the direct child named InputText if it holds both a SpriteRenderer and a TextMesh.
	/// Otherwise it destroys that child and instantiates PlayerUI's UIButtonControl under the
	/// holder, naming it so the next call finds it.
	/// </summary>
	public static GameObject InitInputGlyph(GameObject buttonHolder)
	{
		if (buttonHolder == null)
		{
			return null;
		}
		Transform existingGlyph = buttonHolder.transform.Find(INPUT_GLYPH_NAME);
		if (existingGlyph != null)
		{
			SpriteRenderer spriteRenderer = existingGlyph.GetComponentInChildren<SpriteRenderer>();
			TextMesh textMesh = existingGlyph.GetComponentInChildren<TextMesh>();
			if (spriteRenderer != null && textMesh != null)
			{
				return existingGlyph.gameObject;
			}
			MagicGameObject.Destroy(existingGlyph.gameObject, false);
		}
		GameObject inputGlyph = UnityEngine.Object.Instantiate(PlayerUI.GetPlayerUI().UIButtonControl, buttonHolder.transform);
		inputGlyph.name = INPUT_GLYPH_NAME;
		inputGlyph.transform.localPosition = Vector3.zero;
		inputGlyph.transform.localScale = Vector3.one;
		return inputGlyph;
	}
}
