// Imports a .wgt file (JSON widget tree) into a prefab: one GameObject per node, named by "Name", with
// the widget its "ClassName" gives, its children from "Widget" in order (later ones in front).
//
// {
//   "ClassName": "TGPicture" | "TGButton" | "TGLabel" | "TGCheckBox" | "TGEditBox" | "TGProgressBar"
//                | "TGSlidingPanel",
//   "Name": "BtnOk",
//   "X": 0, "Y": 0,            the position in the parent's space, in pixels, y up (Body.position)
//   "Width": 100, "Height": 50,  Widget.Size; a TGPicture without them takes its graphic's size
//   "MouseOverSoundURL": "UI/Sounds/Over.ogg", "MouseDownSoundURL": "UI/Sounds/Click.ogg",   optional
//   "Widget": [ ...children... ]                                                              optional
//   ...the keys of the class:
//   TGPicture (Image): "GfxURL" (.png, .jpg, .ogv, .ani), "SaveProportions": false    both optional
//   TGSlidingPanel (SlidingPanel): the TGPicture keys and, optional, "AutoSliding": false,
//     "SlidingHeight": 0, "SlideUpZoneLeft", "SlideUpZoneTop", "SlideUpZoneWidth", "SlideUpZoneHeight"
//     (the zone, in the panel's space, is made when one of these is given)
//   TGLabel (Label): "Text": {"Text": "..."}, and optional "Font": "Fonts/BtnsFont00.font",
//     "Align": "Left" | "Center" | "Right" | "Justify", "VerticalAlign": "Top" | "Middle" | "Bottom",
//     "LineSpacing": 1, "TextScale": [1, 1]
//   TGEditBox (EditBox): "Text": "..." and the TGLabel's optional keys
//   TGButton (Button): "UpGfxURL", "OverGfxURL", "DownGfxURL", "DisabledGfxURL", optional "Text"
//     ("..." or {"Text": "..."}) and "Font"
//   TGCheckBox (CheckBox): "CheckedUpGfxURL", "CheckedOverGfxURL", "CheckedDownGfxURL",
//     "UncheckedUpGfxURL", "UncheckedOverGfxURL", "UncheckedDownGfxURL"
//   TGProgressBar (ProgressBar): "AnimationURL" (.ani, from empty at time 0 to full at its end)
// }
// Texts are decoded with FlatFramework.Utils.DecodeText. A graphic URL that is missing or empty makes
// no body.
using System;
using System.IO;
using FlatFramework;
using LitJson;
using UnityEditor.AssetImporters;
using UnityEngine;

[ScriptedImporter(1, "wgt")]
public class WidgetImporter : ScriptedImporter
{
	public override void OnImportAsset(AssetImportContext ctx)
	{
		JsonData data = JsonMapper.ToObject(File.ReadAllText(ctx.assetPath));
		// Children are built recursively inside CreateWidget, so the whole tree exists before it
		// is added to the asset.
		Widget root = CreateWidget(data);
		ctx.AddObjectToAsset("Widget", root.gameObject);
		ctx.SetMainObject(root.gameObject);
	}

	static Widget CreateWidget(JsonData data)
	{
		string className = data["ClassName"].ToString();
		// Without "Name", the node is named after its class, e.g. "TGLabel".
		var go = new GameObject(data.AsString("Name", className));
		Widget widget;
		switch (className)
		{
			case "TGPicture":
				// The class-specific setup runs before the position and size below, so a given
				// Width or Height overrides the size an Image takes from its graphic.
				widget = CreateImage(go.AddComponent<Image>(), data);
				break;
			case "TGSlidingPanel":
				widget = CreateSlidingPanel(go.AddComponent<SlidingPanel>(), data);
				break;
			case "TGLabel":
				widget = CreateLabel(go.AddComponent<Label>(), data, ReadText(data));
				break;
			case "TGEditBox":
				// An EditBox is set up as a Label, so it takes the same optional keys.
				widget = CreateLabel(go.AddComponent<EditBox>(), data, ReadText(data));
				break;
			case "TGButton":
				widget = CreateButton(go.AddComponent<Button>(), data);
				break;
			case "TGCheckBox":
				widget = CreateCheckBox(go.AddComponent<CheckBox>(), data);
				break;
			case "TGProgressBar":
				widget = CreateProgressBar(go.AddComponent<ProgressBar>(), data);
				break;
			default:
				throw new Exception(string.Format("Unknown widget class \"{0}\"", className));
		}

		widget.position = new Vector3(data.AsSingle("X", 0f), data.AsSingle("Y", 0f), 0f);
		// If only one of Width and Height is given, the other becomes 0.
		if (data.Exists("Width") || data.Exists("Height"))
			widget.Size = new Vector2(data.AsSingle("Width", 0f), data.AsSingle("Height", 0f));
		if (data.Exists("MouseOverSoundURL"))
			widget.mouseOverSound = AudioManager.GetClipByUrl(data["MouseOverSoundURL"].ToString());
		if (data.Exists("MouseDownSoundURL"))
			widget.mouseDownSound = AudioManager.GetClipByUrl(data["MouseDownSoundURL"].ToString());

		if (data.Exists("Widget"))
		{
			JsonData children = data["Widget"];
			// Children are added in file order, so later ones are in front.
			for (int i = 0; i < children.Count; i++)
				widget.AddChild(CreateWidget(children[i]));
		}
		return widget;
	}

	static Body CreateBody(JsonData data, string key)
	{
		// A missing, null or empty URL makes no body, and the widget's slot stays null.
		string url = data.AsString(key, null);
		if (string.IsNullOrEmpty(url))
			return null;
		return Body.GetByUrl(url).GetComponent<Body>();
	}

	static string ReadText(JsonData data)
	{
		if (!data.Exists("Text"))
			return string.Empty;
		JsonData text = data["Text"];
		// "Text" may be a plain string or an object with a "Text" key. An object without that key
		// gives an empty string.
		return FlatFramework.Utils.DecodeText(text.IsObject ? text.AsString("Text", string.Empty) : text.ToString());
	}

	static Widget CreateImage(Image image, JsonData data)
	{
		image.SaveProportions = data.AsBool("SaveProportions", false);
		image.Body = CreateBody(data, "GfxURL");
		// A TGPicture without a graphic keeps its default size.
		if (image.Body != null)
			image.Size = image.Body.LocalBoundsStatic.Size; // unless Width and Height are given
		return image;
	}

	static Widget CreateSlidingPanel(SlidingPanel panel, JsonData data)
	{
		// A SlidingPanel is an Image, so it takes the same graphic and proportions setup first.
		CreateImage(panel, data);
		panel.autoSliding = data.AsBool("AutoSliding", false);
		panel.slidingHeight = data.AsSingle("SlidingHeight", 0f);
		// SetupSlideUpZone runs only when at least one zone key is given; the missing ones are 0.
		if (data.Exists("SlideUpZoneLeft") || data.Exists("SlideUpZoneTop") || data.Exists("SlideUpZoneWidth") || data.Exists("SlideUpZoneHeight"))
		{
			panel.slideupZoneLeft = data.AsSingle("SlideUpZoneLeft", 0f);
			panel.slideupZoneTop = data.AsSingle("SlideUpZoneTop", 0f);
			panel.slideupZoneWidth = data.AsSingle("SlideUpZoneWidth", 0f);
			panel.slideupZoneHeight = data.AsSingle("SlideUpZoneHeight", 0f);
			panel.SetupSlideUpZone();
		}
		return panel;
	}

	static Widget CreateLabel(Label label, JsonData data, string text)
	{
		if (data.Exists("Font"))
			label.Font = FlatFont.GetByUrl(data["Font"].ToString());
		if (data.Exists("Align"))
			label.Align = (TextOut.Alignment)Enum.Parse(typeof(TextOut.Alignment), data["Align"].ToString());
		if (data.Exists("VerticalAlign"))
			label.VerticalAlign = (TextOut.VerticalAlignment)Enum.Parse(typeof(TextOut.VerticalAlignment), data["VerticalAlign"].ToString());
		// LineSpacing is always set, with 1 when absent.
		label.LineSpacing = data.AsSingle("LineSpacing", 1f);
		if (data.Exists("TextScale"))
			label.TextScale = new Vector2(data["TextScale"][0].AsSingle(), data["TextScale"][1].AsSingle());
		label.Text = text;
		return label;
	}

	static Widget CreateButton(Button button, JsonData data)
	{
		button.UpBody = CreateBody(data, "UpGfxURL");
		button.OverBody = CreateBody(data, "OverGfxURL");
		button.DownBody = CreateBody(data, "DownGfxURL");
		button.DisabledBody = CreateBody(data, "DisabledGfxURL");
		if (data.Exists("Text"))
		{
			// The caption is looked up only after the text is set. Without "Text", "Font" is
			// ignored.
			button.Text = ReadText(data);
			// the caption is the button's child Label "Text"
			Label caption = button.GetWidgetByPath<Label>("Text");
			if (caption != null && data.Exists("Font"))
				caption.Font = FlatFont.GetByUrl(data["Font"].ToString());
		}
		return button;
	}

	static Widget CreateCheckBox(CheckBox checkBox, JsonData data)
	{
		checkBox.CheckedUpBody = CreateBody(data, "CheckedUpGfxURL");
		checkBox.CheckedOverBody = CreateBody(data, "CheckedOverGfxURL");
		checkBox.CheckedDownBody = CreateBody(data, "CheckedDownGfxURL");
		checkBox.UncheckedUpBody = CreateBody(data, "UncheckedUpGfxURL");
		checkBox.UncheckedOverBody = CreateBody(data, "UncheckedOverGfxURL");
		checkBox.UncheckedDownBody = CreateBody(data, "UncheckedDownGfxURL");
		return checkBox;
	}

	static Widget CreateProgressBar(ProgressBar progressBar, JsonData data)
	{
		progressBar.Body = CreateBody(data, "AnimationURL");
		return progressBar;
	}
}
