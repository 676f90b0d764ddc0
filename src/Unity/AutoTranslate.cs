using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using BranoVex;

namespace BranoVex.Unity
{
	public class AutoTranslate : MonoBehaviour
	{
		public string Zallezo_ID;

		internal string value;

		AutoTranslate()
		{
		}

		// Use this for initialization
		void Awake()
		{
			TranslateTextComponent ();
		}

		void OnEnable()
		{
			TranslateTextComponent ();
		}

		public void TranslateTextComponent()
		{
			if (string.IsNullOrEmpty(Zallezo_ID))
			{
				ALLog.Warn("Please specify an Zallezo_ID for autotranslate to work!");
				return;
			}

			var uiText = GetComponent<Text>();
			if (uiText != null)
			{
				var translation = Zallezo.GetString(Zallezo_ID, uiText.text);

				ALLog.Debug("Autotranslate translating ui text : " + Zallezo_ID + " : " + translation + " type : " + uiText.GetType());
				uiText.text = value = translation;
			}
			else
			{
				var textMesh = GetComponent<TextMesh>();
				if (textMesh != null)
				{
					var translation = Zallezo.GetString(Zallezo_ID, textMesh.text);

					ALLog.Debug("Autotranslate translating ui text : " + Zallezo_ID + " : " + translation + " type : " + textMesh.GetType());
					textMesh.text = value = translation;
				}
			}
		}

		internal ALStringPosition GetStringPosition()
		{
			var uiText = GetComponent<Text>();
			ALStringPosition stringPosition = null;

			int width = UnityEngine.Camera.main.pixelWidth;
			int height = UnityEngine.Camera.main.pixelHeight;

			if (uiText != null)
			{
				Vector3[] corners = new Vector3[4];
				var maxDimensions = Vector3.zero;
				var minDimensions = Vector3.zero;

				uiText.rectTransform.GetWorldCorners(corners);

				Canvas canvas = GetComponentInParent<Canvas>();
				if (canvas.renderMode.Equals(RenderMode.ScreenSpaceCamera))
				{
					for (int i = 0; i < corners.Length; i++)
						corners[i] = canvas.worldCamera.WorldToScreenPoint(corners[i]);
				}
				else if (canvas.renderMode.Equals(RenderMode.WorldSpace))
				{
					for (int i = 0; i < corners.Length; i++)
						corners[i] = UnityEngine.Camera.main.WorldToScreenPoint(corners[i]);
				}
				else if (canvas.renderMode.Equals(RenderMode.ScreenSpaceOverlay))
				{
					// corners are delivered in world coordinates
				}

				for (int i = 0; i < corners.Length; i++)
				{
					if (i == 0)
						maxDimensions = corners[i];
					else
						maxDimensions = Vector3.Max(maxDimensions, corners[i]);

					if (i == 0)
						minDimensions = corners[i];
					else
						minDimensions = Vector3.Min(minDimensions, corners[i]);
				}

				int w = Mathf.RoundToInt(maxDimensions.x - minDimensions.x);
				int h = Mathf.RoundToInt(maxDimensions.y - minDimensions.y);

				int x = Mathf.RoundToInt(minDimensions.x);
				int y = Mathf.RoundToInt(height - maxDimensions.y);
				stringPosition = new ALStringPosition(Zallezo_ID, value, x, y, w, h);
			}
			else
			{
				var textMesh = GetComponent<TextMesh>();
				if (textMesh != null)
				{
					var bounds = textMesh.GetComponent<Renderer>().bounds;
					var center = bounds.center;
					var extents = bounds.extents;

					var corners = new Vector2[]{
						WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z)),
						WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z)),
						WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z)),
						WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)),
						WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z)),
						WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z)),
						WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z)),
						WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z))
					};

					var minDimensions = corners[0];
					var maxDimensions = corners[0];
					foreach (var v in corners)
					{
						minDimensions = Vector2.Min(minDimensions, v);
						maxDimensions = Vector2.Max(maxDimensions, v);
					}

					int w = Mathf.RoundToInt(maxDimensions.x - minDimensions.x);
					int h = Mathf.RoundToInt(maxDimensions.y - minDimensions.y);

					int x = Mathf.RoundToInt(minDimensions.x);
					int y = Mathf.RoundToInt(minDimensions.y);

					stringPosition = new ALStringPosition(Zallezo_ID, value, x, y, w, h);
				}
			}

			return stringPosition;
		}

		static Vector2 WorldToGUIPoint(Vector3 world)
		{
			Vector2 screenPoint = Camera.main.WorldToScreenPoint(world);
			screenPoint.y = Screen.height - screenPoint.y;
			return screenPoint;
		}

		internal static void TriggerTranslateAll(AutoTranslate[] ats)
		{
			ALLog.Debug("TriggerTranslateAll on {0}", ats == null ? 0 : ats.Length);

			if (ats == null || ats.Length == 0)
			{
				return;
			}

			foreach (AutoTranslate at in ats)
			{
				at.TranslateTextComponent();
			}
		}

		/*
		* Performs an in place trim of ALL whitespace within the input string.
		*/
		static string TrimAllWithInplaceCharArray(string str)
		{
			var len = str.Length;
			var src = str.ToCharArray();
			int dstIdx = 0;

			for (int i = 0; i < len; i++)
			{
				var ch = src[i];

				switch (ch)
				{
				// Select All whitespace characters
				case '\u0020':
				case '\u00A0':
				case '\u1680':
				case '\u2000':
				case '\u2001':
				case '\u2002':
				case '\u2003':
				case '\u2004':
				case '\u2005':
				case '\u2006':
				case '\u2007':
				case '\u2008':
				case '\u2009':
				case '\u200A':
				case '\u202F':
				case '\u205F':
				case '\u3000':
				case '\u2028':
				case '\u2029':
				case '\u0009':
				case '\u000A':
				case '\u000B':
				case '\u000C':
				case '\u000D':
				case '\u0085':
					continue;
				}

				src[dstIdx++] = ch;
			}

			return new string(src, 0, dstIdx);
		}

		static Int64 lastTimestamp;

		static string GetUniqueName(GameObject go)
		{
			Transform xForm = go.transform;
			string path = xForm.name;
			// Parent
			while (xForm.parent != null)
			{
				xForm = xForm.parent;
				path = xForm.name + "." + path;
			}

			// Get timestamp_msec
			// past the last one, so that two names given within the same millisecond differ
			Int64 timestamp = Math.Max(Convert.ToInt64(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds), lastTimestamp + 1);
			lastTimestamp = timestamp;
			var uniqueName = SceneManager.GetActiveScene().name + "." + path + "." + timestamp;

			uniqueName = TrimAllWithInplaceCharArray(uniqueName);

			return uniqueName;
		}

		public static void AddAutoTranslateToAll()
		{
			// Get All Unity Text Objects
			Text[] allUITexts = Resources.FindObjectsOfTypeAll<Text>();
			foreach (Text uiText in allUITexts)
			{
				// Check if it is an assset or a hidden object
				// (flags taken from editor utility sample code)
				if (uiText.hideFlags == HideFlags.HideAndDontSave
					|| uiText.hideFlags == HideFlags.HideInHierarchy
					|| uiText.hideFlags == HideFlags.NotEditable
					|| !uiText.gameObject.scene.IsValid())
					continue;

				// Skip InputField texts
				var inputField = uiText.gameObject.GetComponentInParent<InputField>();
				if (inputField != null && uiText.Equals(inputField.textComponent))
				{
					continue;
				}

				AddAutoTranslate(uiText.gameObject);
			}

			// Get All TextMesh Objects
			TextMesh[] allTextMeshes = Resources.FindObjectsOfTypeAll<TextMesh>();
			foreach (TextMesh textMesh in allTextMeshes)
			{
				if (textMesh.hideFlags == HideFlags.HideAndDontSave
				    || textMesh.hideFlags == HideFlags.HideInHierarchy
				    || textMesh.hideFlags == HideFlags.NotEditable
				    || !textMesh.gameObject.scene.IsValid())
					continue;

				AddAutoTranslate(textMesh.gameObject);
			}
		}

		public static void RemoveAutoTranslateFromAll()
		{
			AutoTranslate[] autoTranslates = Resources.FindObjectsOfTypeAll<AutoTranslate>();
			foreach (AutoTranslate autoTranslate in autoTranslates)
			{
				if (autoTranslate.hideFlags == HideFlags.HideAndDontSave
					|| autoTranslate.hideFlags == HideFlags.HideInHierarchy
					|| autoTranslate.hideFlags == HideFlags.NotEditable
					|| !autoTranslate.gameObject.scene.IsValid())
					continue;

				GameObject.DestroyImmediate(autoTranslate);
			}
		}

		public static void AddAutoTranslate(GameObject go)
		{
			if (go == null || go.GetComponent<AutoTranslate>() != null)
			{
				return;
			}

			var autoTranslate = go.AddComponent<AutoTranslate>();

			autoTranslate.Zallezo_ID = GetUniqueName(go);
		}

		public static bool AddAutoTranslateValidation(UnityEngine.Object o)
		{
			if (o == null || !(o is GameObject))
				return false;

			UnityEngine.GameObject go = o as UnityEngine.GameObject;

			Text uiText = go.GetComponent<Text>();
			if (uiText != null)
			{
				var inputField = uiText.gameObject.GetComponentInParent<InputField>();
				if (inputField != null && uiText.Equals(inputField.textComponent))
				{
					return false;
				}

				return true;
			}

			return go.GetComponent<TextMesh>() != null;
		}
	}
}
