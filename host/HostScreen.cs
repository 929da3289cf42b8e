// The start's screen: prints the visible texts and numbered controls of active objects, and turns a
// line of input into a click, a typed text, a picked option, a slider value, the Escape key or a
// switch away and back. Images show as a line in parentheses with what differs from an untouched one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class HostScreen
{
	/// <summary>The controls of the last Render, in the order they were numbered.</summary>
	public static readonly List<Component> Controls = new List<Component>();

	public static string Render()
	{
		Controls.Clear();
		var screen = new StringBuilder();
		foreach (var root in StandIn.Roots)
			Visit(root, screen);
		return screen.ToString();
	}

	static void Visit(GameObject go, StringBuilder screen)
	{
		if (!go.activeSelf)
			return;
		var group = go.GetComponent<CanvasGroup>();
		if (group != null && group.alpha <= 0f)
			return;

		Component control = go.GetComponent<Button>();
		if (control == null) control = go.GetComponent<InputField>();
		if (control == null) control = go.GetComponent<Dropdown>();
		if (control == null) control = go.GetComponent<Slider>();
		if (control != null)
		{
			Controls.Add(control);
			screen.AppendLine("[" + Controls.Count + "] " + Describe(control));
			return;
		}
		string text = TextOf(go);
		if (!string.IsNullOrEmpty(text))
			screen.AppendLine(text);
		string image = ImageOf(go);
		if (image != null)
			screen.AppendLine(image);
		for (int i = 0; i < go.transform.childCount; i++)
			Visit(go.transform.GetChild(i).gameObject, screen);
	}

	static string TextOf(GameObject go)
	{
		var text = go.GetComponent<Text>();
		if (text != null)
			return text.text;
		var tmp = go.GetComponent<TextMeshProUGUI>();
		return tmp != null ? tmp.text : null;
	}

	// "(name: sprite, fill F, colour)" with only what differs from an untouched image; null when
	// there is no image, it is invisible (alpha 0) or nothing differs.
	static string ImageOf(GameObject go)
	{
		var image = go.GetComponent<Image>();
		if (image == null || image.color.a <= 0f)
			return null;
		var parts = new List<string>();
		if (image.sprite != null)
			parts.Add(image.sprite.name);
		if (image.fillAmount < 1f)
			parts.Add("fill " + image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
		if (image.color != Color.white)
			parts.Add(image.color.ToString());
		return parts.Count == 0 ? null : "(" + go.name + ": " + string.Join(", ", parts) + ")";
	}

	static string Describe(Component control)
	{
		var go = control.gameObject;
		var input = control as InputField;
		if (input != null)
			return go.name + ": " + input.text;
		var dropdown = control as Dropdown;
		if (dropdown != null)
			return go.name + ": " + (dropdown.options.Count > 0 ? dropdown.options[dropdown.value].text : "")
				+ " (options 0.." + (dropdown.options.Count - 1) + ")";
		var slider = control as Slider;
		if (slider != null)
			return go.name + ": " + slider.value.ToString(CultureInfo.InvariantCulture)
				+ " (" + slider.minValue + ".." + slider.maxValue + ")";
		var label = new List<string>();
		Labels(go, label);
		return string.Join(" ", label) + (((Button)control).interactable ? "" : " (disabled)");
	}

	static void Labels(GameObject go, List<string> label)
	{
		if (!go.activeSelf)
			return;
		string text = TextOf(go);
		if (!string.IsNullOrEmpty(text))
			label.Add(text);
		for (int i = 0; i < go.transform.childCount; i++)
			Labels(go.transform.GetChild(i).gameObject, label);
	}

	/// <summary>Carries out one line of input: "N", "N text", "esc" or "away".</summary>
	public static void Apply(string line)
	{
		line = line.Trim();
		if (line == "esc")
		{
			StandIn.PressKey(KeyCode.Escape);
			return;
		}
		if (line == "away")
		{
			// The player switches to another app and back: focus lost, one frame, focus regained.
			StandIn.SendFocus(false);
			StandIn.RunFrame();
			StandIn.SendFocus(true);
			return;
		}
		int space = line.IndexOf(' ');
		int number;
		if (!int.TryParse(space < 0 ? line : line.Substring(0, space), out number) || number < 1 || number > Controls.Count)
		{
			Console.WriteLine("No control " + line);
			return;
		}
		string value = space < 0 ? null : line.Substring(space + 1);
		var control = Controls[number - 1];
		if (control is Button)
			StandIn.Click((Button)control);
		else if (control is InputField)
		{
			var input = (InputField)control;
			input.Select();
			if (value == null)
				return;
			input.text = value;
			input.DeactivateInputField();
			input.onEndEdit.Invoke(value);
		}
		else if (control is Dropdown && value != null)
			((Dropdown)control).value = int.Parse(value);
		else if (control is Slider && value != null)
			((Slider)control).value = float.Parse(value, CultureInfo.InvariantCulture);
	}
}
