// Imports an .ani/.locani file (JSON) into a prefab: a GameObject with a FlatAnimation and a legacy
// Animation whose "Default" clip holds the key frames, and one child GameObject per channel.
//
// {
//   "Loop": false,               optional: the clip loops (default false)
//   "Speed": 1,                  optional: the playback speed (default 1)
//   "Bounds": {"Left": 0, "Top": 0, "Width": 64, "Height": 64},
//                                optional: the static bounds; default: the channels' boxes at time 0
//   "Channel": [                 one channel or an array of them
//     {
//       "ClassId": "LivePicture" | "LiveText" | "LiveAudio" | "LiveEntity",
//       "Name": "Entity",        optional: the channel's name; default its number from 1: "01", "02"…
//       "GfxURL": {"0": "UI/a.png", "1": "UI/b.ani"},   LivePicture: the bodies, numbered from 0
//       "Looped": false,                                LivePicture: its videos loop
//       "Data": {"0": "$Text$"},                        LiveText: the texts (Utils.DecodeText)
//       "FontURL": {"0": "Fonts/Main.font"},            LiveText: the fonts
//       "Size": [200, 40], "Align": 0, "VerticalAlign": 0, "TextScale": [1, 1], "LineSpacing": 1,
//                                LiveText layout: Align 0 Left, 1 Right, 2 Center, 3 Justify;
//                                VerticalAlign 0 Top, 1 Middle, 2 Bottom
//       "AudioURL": {"0": "Sounds/a.ogg"},              LiveAudio: the clips
//       "EntityID": "Door",      LiveEntity (.locani): the entity of the topmost location it animates
//       "Position": [0, 0], "Scale": [1, 1], "Pivot": [0, 0], "Rotation": 0, "Color": [1, 1, 1, 1],
//       "Blending": "Parent",    optional: the channel body's values where no key animates them
//       "Key": [                 the key frames: a time in seconds and any of the values
//         {"Time": 0, "Index": 0, "Position": [x, y], "Scale": [x, y], "Pivot": [x, y],
//          "Rotation": degrees, "Color": [r, g, b, a], "Blending": "Parent" | "Diffuse" | "Intense"}
//       ]                        "Index" (of the body, text or clip shown) in every channel but LiveEntity,
//                                the others in LivePicture channels only; LiveEntity keys take
//          "Position", "Size", "Rotation", "Color", "AppearenceEnabled", "PerformanceEnabled" (true/false)
//     }                          and start from the entity's own state
//   ]
// }
// The clip lasts until its last key. An index holds until a later key changes it.
using System;
using System.Collections.Generic;
using System.IO;
using FlatFramework;
using LitJson;
using UnityEditor.AssetImporters;
using UnityEngine;

/// <summary>
/// Changing the version number makes Unity reimport every .ani and .locani asset with this
/// importer.
/// </summary>
[ScriptedImporter(1, new[] { "ani", "locani" })]
public class FlatAnimationImporter : ScriptedImporter
{
	const float IndexHold = 0.001f; // an index key holds the previous index until this much before it

	public override void OnImportAsset(AssetImportContext ctx)
	{
		// Malformed JSON throws here, and the whole import fails.
		JsonData data = JsonMapper.ToObject(File.ReadAllText(ctx.assetPath));
		var root = new GameObject(Path.GetFileNameWithoutExtension(ctx.assetPath));

		var clip = new AnimationClip();
		clip.name = "Default";
		clip.legacy = true; // played by the legacy Animation component
		clip.wrapMode = data.AsBool("Loop", false) ? WrapMode.Loop : WrapMode.Once;
		var animation = root.AddComponent<Animation>();
		animation.AddClip(clip, clip.name);
		animation.clip = clip;
		animation.playAutomatically = true;

		// "Channel" may be one object or an array. Both become a list, so channelsData[i] always
		// pairs with channels[i].
		var channelsData = new List<JsonData>();
		JsonData channelData = data["Channel"];
		if (channelData.IsArray)
			for (int i = 0; i < channelData.Count; i++) channelsData.Add(channelData[i]);
		else
			channelsData.Add(channelData);

		// Channels are made in file order, and i gives the default names: index 0 is "01", index 9
		// is "10".
		var channels = new List<AnimationChannel>();
		for (int i = 0; i < channelsData.Count; i++)
			channels.Add(CreateChannel(channelsData[i], i, root.transform, ctx.assetPath));

		// added after the channels: its Awake collects them and listens to their curves
		var flatAnimation = root.AddComponent<FlatAnimation>();
		flatAnimation.speed = data.AsSingle("Speed", 1);

		for (int i = 0; i < channels.Count; i++)
		{
			// Entity channels are not children of the FlatAnimation and get no Fill or clip keys.
			// Their keys start from the entity's own state.
			if (channels[i] is EntityAnimationChannel)
			{
				AddEntityKeys((EntityAnimationChannel)channels[i], channelsData[i]);
				continue;
			}
			flatAnimation.AddChild(channels[i].GetComponent<Body>());
			Fill(channels[i], channelsData[i]);
			AddKeys(channels[i], channelsData[i], clip);
		}

		// This runs after the loop because the start bounds read both the body values Fill set and
		// the curves AddKeys built.
		FlatBounds bounds = new FlatBounds();
		if (data.Exists("Bounds"))
			bounds.LoadFromJson(data["Bounds"]);
		else
			bounds = GetBoundsAtStart(channels);
		flatAnimation.localBoundsStaticMin = bounds.Min;
		flatAnimation.localBoundsStaticSize = bounds.Size;

		flatAnimation.Active = true; // FlatAnimation.Awake leaves it unset
		// The clip is added as a sub-asset too, or the Animation's reference to it would not be
		// saved with the prefab.
		ctx.AddObjectToAsset("Animation", root);
		ctx.AddObjectToAsset(clip.name, clip);
		ctx.SetMainObject(root);
	}

	static AnimationChannel CreateChannel(JsonData data, int index, Transform parent, string path)
	{
		// A "Name" shared by two channels gives two children of the same name, and their clip
		// curves would bind by that one path.
		var go = new GameObject(data.AsString("Name", (index + 1).ToString("00")));
		go.transform.parent = parent;
		// An unknown ClassId throws, failing the import rather than leaving a channel with no
		// component.
		switch (data["ClassId"].ToString())
		{
		case "LivePicture":
			return go.AddComponent<BodyAnimationChannel>();
		case "LiveText":
			return go.AddComponent<TextAnimationChannel>();
		case "LiveAudio":
			return go.AddComponent<AudioAnimationChannel>();
		case "LiveEntity":
			var entityChannel = go.AddComponent<EntityAnimationChannel>();
			// "EntityID" is required for LiveEntity; without it the lookup throws.
			entityChannel.entityID = data["EntityID"].ToString();
			return entityChannel;
		default:
			throw new Exception(string.Format("Unknown channel class \"{0}\" in {1}", data["ClassId"], path));
		}
	}

	static void Fill(AnimationChannel channel, JsonData data)
	{
		// Only the values present are set; the others keep the Body's defaults.
		var body = channel.GetComponent<Body>();
		if (data.Exists("Position")) body.position = ToVector2(data["Position"]);
		if (data.Exists("Scale")) body.scale = ToVector2(data["Scale"]);
		if (data.Exists("Pivot")) body.pivot = ToVector2(data["Pivot"]);
		if (data.Exists("Rotation")) body.rotationZ = data["Rotation"].AsSingle();
		if (data.Exists("Color")) body.color = ToColor(data["Color"]);
		if (data.Exists("Blending")) body.blending = ToBlending(data["Blending"]);

		if (channel is BodyAnimationChannel)
		{
			var slideFilm = ((BodyAnimationChannel)channel).SlideFilm;
			slideFilm.looped = data.AsBool("Looped", false);
			// Bodies are added in the order of their numbers, so a key's "Index" n shows the n-th
			// of them.
			foreach (var url in Numbered(data, "GfxURL"))
				slideFilm.AddBody(Body.GetByUrl(url).GetComponent<Body>());
		}
		else if (channel is TextAnimationChannel)
		{
			var slideText = ((TextAnimationChannel)channel).SlideText;
			foreach (var text in Numbered(data, "Data"))
				slideText.AddText(Utils.DecodeText(text));
			foreach (var url in Numbered(data, "FontURL"))
				slideText.AddFont(FlatFont.GetByUrl(url));
			// Without "Size" the text box is zero-sized.
			slideText.size = data.Exists("Size") ? ToVector2(data["Size"]) : Vector2.zero;
			// Align and VerticalAlign are stored as floats: 0 Left, 1 Right, 2 Center, 3 Justify.
			slideText.align = data.AsSingle("Align", 0);
			slideText.verticalAlign = data.AsSingle("VerticalAlign", 0);
			slideText.textScale = data.Exists("TextScale") ? ToVector2(data["TextScale"]) : Vector2.one;
			slideText.lineSpacing = data.AsSingle("LineSpacing", 1);
		}
		else if (channel is AudioAnimationChannel)
		{
			var slideAudio = ((AudioAnimationChannel)channel).SlideAudio;
			// `as` gives null when the resource is not an AudioClip. The null is still added, so
			// later clips keep their indices.
			foreach (var url in Numbered(data, "AudioURL"))
				slideAudio.AddClip(Bundles.LoadResource(Utils.UrlConvert(url, UrlType.ResourcesRelative, UrlType.ResourcesRelativeWithoutExtension), typeof(AudioClip)) as AudioClip);
		}
	}

	static void AddKeys(AnimationChannel channel, JsonData data, AnimationClip clip)
	{
		// Keys are sorted by time because a hold key needs the index key just before it in time. A
		// key without "Time" throws.
		var keys = new List<JsonData>();
		if (data.Exists("Key"))
			for (int i = 0; i < data["Key"].Count; i++) keys.Add(data["Key"][i]);
		keys.Sort((a, b) => a["Time"].AsSingle().CompareTo(b["Time"].AsSingle()));

		var pictureChannel = channel as BodyAnimationChannel;
		var textChannel = channel as TextAnimationChannel;
		// the channels have no setter for these two indices: their curves are made here
		string indexField = pictureChannel != null ? "animatedBodyIndex" : channel is AudioAnimationChannel ? "animatedAudioIndex" : null;
		var indexCurve = new AnimationCurve();

		// Every Set… call on this channel stays between BeginCurvesUpdate and EndCurvesUpdate.
		channel.BeginCurvesUpdate();
		float lastIndexTime = 0, lastIndex = 0;
		bool hasIndex = false;
		foreach (var key in keys)
		{
			float time = key["Time"].AsSingle();
			if (key.Exists("Index"))
			{
				float index = key["Index"].AsSingle();
				// Index 0 at 0 s and index 2 at 1 s give keys (0, 0), (0.999, 0) and (1, 2), so
				// the index steps instead of ramping. Keys closer than IndexHold get no hold key.
				if (hasIndex && index != lastIndex && time - IndexHold > lastIndexTime)
				{
					if (textChannel != null) textChannel.SetAnimatedTextIndex(time - IndexHold, (int)lastIndex, true);
					else indexCurve.AddKey(time - IndexHold, lastIndex);
				}
				if (textChannel != null) textChannel.SetAnimatedTextIndex(time, (int)index, true);
				else indexCurve.AddKey(time, index);
				if (!hasIndex) SetIndex(channel, index); // shown before the clip first writes it
				hasIndex = true;
				lastIndex = index;
				lastIndexTime = time;
			}
			// Only picture channels take transform, color and blending keys; text and audio keys
			// carry just "Index".
			if (pictureChannel == null) continue;
			if (key.Exists("Position")) pictureChannel.SetPosition(time, ToVector2(key["Position"]), true);
			if (key.Exists("Scale")) pictureChannel.SetScale(time, ToVector2(key["Scale"]), true);
			if (key.Exists("Pivot")) pictureChannel.SetPivot(time, ToVector2(key["Pivot"]), true);
			if (key.Exists("Rotation")) pictureChannel.SetRotation(time, key["Rotation"].AsSingle(), true);
			if (key.Exists("Color")) pictureChannel.SetColor(time, ToColor(key["Color"]), true);
			if (key.Exists("Blending")) pictureChannel.SetBlending(time, ToBlending(key["Blending"]), true);
		}
		channel.EndCurvesUpdate();

		// A channel with no index keys gets no index curve, so the clip never writes its index.
		if (indexField != null && indexCurve.length > 0)
		{
			channel.AddCurve(indexField, indexCurve);
			// The curve path is the child's name, relative to the root that holds the Animation.
			clip.SetCurve(channel.name, channel.GetCurveParams(indexField).componentType, indexField, indexCurve);
		}
	}

	static void AddEntityKeys(EntityAnimationChannel channel, JsonData data)
	{
		channel.BeginCurvesUpdate();
		// Entity keys are not sorted; they are passed in file order.
		for (int i = 0; data.Exists("Key") && i < data["Key"].Count; i++)
		{
			JsonData key = data["Key"][i];
			float time = key["Time"].AsSingle();
			if (key.Exists("Position")) channel.SetPosition(time, ToVector2(key["Position"]), true);
			if (key.Exists("Size")) channel.SetSize(time, ToVector2(key["Size"]), true);
			if (key.Exists("Rotation")) channel.SetRotation(time, key["Rotation"].AsSingle(), true);
			if (key.Exists("Color")) channel.SetColor(time, ToColor(key["Color"]), true);
			if (key.Exists("AppearenceEnabled")) channel.SetAppearenceEnabled(time, key["AppearenceEnabled"].AsBool(), true);
			if (key.Exists("PerformanceEnabled")) channel.SetPerformanceEnabled(time, key["PerformanceEnabled"].AsBool(), true);
		}
		channel.EndCurvesUpdate();
	}

	static void SetIndex(AnimationChannel channel, float index)
	{
		// The last branch assumes audio. This is only reached for picture, text and audio
		// channels, since entity channels skip AddKeys.
		if (channel is BodyAnimationChannel) ((BodyAnimationChannel)channel).SlideFilm.animatedBodyIndex = index;
		else if (channel is TextAnimationChannel) ((TextAnimationChannel)channel).SlideText.animatedTextIndex = index;
		else ((AudioAnimationChannel)channel).SlideAudio.animatedAudioIndex = index;
	}

	// The union of the channels' boxes (pictures and texts) at time 0, in the animation's space.
	static FlatBounds GetBoundsAtStart(List<AnimationChannel> channels)
	{
		bool any = false;
		Vector2 min = Vector2.zero, max = Vector2.zero;
		foreach (var channel in channels)
		{
			var body = channel.GetComponent<Body>();
			// Audio bodies take no space, and a channel without a Body adds nothing.
			if (body == null || body is SlideAudio) continue;
			Vector2 size = body.LocalBoundsStatic.Size;
			Vector2 position = new Vector2(At0(channel, "position.x", body.position.x), At0(channel, "position.y", body.position.y));
			Vector2 scale = new Vector2(At0(channel, "scale.x", body.scale.x), At0(channel, "scale.y", body.scale.y));
			Vector2 pivot = new Vector2(At0(channel, "pivot.x", body.pivot.x), At0(channel, "pivot.y", body.pivot.y));
			Vector2 p, s;
			float r;
			Body.TSRPToTSR(position, scale, At0(channel, "rotationZ", body.rotationZ), pivot, size, out p, out s, out r);
			var matrix = Matrix4x4.TRS(p, Quaternion.AngleAxis(r, Vector3.forward), new Vector3(s.x, s.y, 1));
			var box = FlatMath.GetTransformedBounds(FlatBounds.OriginSize(Vector2.zero, size), matrix);
			// The first box seeds min and max, so the union never includes the origin unless a box
			// does.
			min = any ? Vector2.Min(min, box.Min) : box.Min;
			max = any ? Vector2.Max(max, box.Max) : box.Max;
			any = true;
		}
		// With no picture or text channel, the bounds are zero-sized at the origin.
		return FlatBounds.MinMax(min, max);
	}

	static float At0(AnimationChannel channel, string curveName, float value)
	{
		AnimationCurve curve;
		// A curve with no keys falls back to the body's value.
		return channel.AnimationCurves.TryGetValue(curveName, out curve) && curve.length > 0 ? curve.Evaluate(0) : value;
	}

	// The values of {"0": …, "1": …} in the order of their numbers.
	static List<string> Numbered(JsonData data, string key)
	{
		var result = new List<string>();
		if (!data.Exists(key)) return result;
		var names = new List<string>(data[key].GetNames());
		// Names sort as numbers, so "10" comes after "9". A non-numeric name throws
		// FormatException. Gaps close up: {"0", "2"} gives two items, at indices 0 and 1.
		names.Sort((a, b) => int.Parse(a).CompareTo(int.Parse(b)));
		foreach (var name in names) result.Add(data[key][name].ToString());
		return result;
	}

	static Vector2 ToVector2(JsonData data)
	{
		return new Vector2(data[0].AsSingle(), data[1].AsSingle());
	}

	static Color ToColor(JsonData data)
	{
		// A three-component color gets alpha 1.
		return new Color(data[0].AsSingle(), data[1].AsSingle(), data[2].AsSingle(), data.Count > 3 ? data[3].AsSingle() : 1);
	}

	static Body.Blending ToBlending(JsonData data)
	{
		// Enum.Parse is case-sensitive here; an unknown name throws ArgumentException.
		return (Body.Blending)Enum.Parse(typeof(Body.Blending), data.ToString());
	}
}
