/*
 * Gathers translatable strings from C# sources, subtitles, the current player's locations and
 * scenario, animation JSON and widget JSON, and writes them deduplicated into textresources.csv.
 * Extract is the single public entry: it calls one collector per source, each lists or reads its
 * inputs and returns a flat array, and Extract concatenates them. All paths are relative to the
 * working directory, and Player.currentPlayer must already be loaded before Extract runs.
 */
using FlatFramework;
using HOGFramework;
using HOGFramework.model;
using HOGFramework.model.entity;
using HOGFramework.model.scenario;
using HOGFramework.model.scenario.reaction;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Utils = FlatFramework.Utils;

namespace Utilities.TextExtractor {

	public class TextExtractor {

		/// <summary>
		/// Matches a $, then any run of characters that are either not $ or a doubled $$, then a
		/// closing $; group 1 is the content. For example "$Cost: $$5$" matches whole with group 1
		/// "Cost: $$5", which ExtractFromText turns into "Cost: $5".
		/// </summary>
		static readonly Regex codeRegex = new Regex(@"\$(([^$]|\$\$)*)\$");

		// The texts inside $...$, as Translator looks them up.
		static string[] ExtractFromText(string fileString) {
			List<string> result = new List<string>();

			Match match = codeRegex.Match(fileString);

			while (match.Success) {
				// The pattern has two capture groups, so a successful match reports three groups
				// (whole match, content, inner alternation); group 1 sits outside any quantifier
				// and holds one capture.
				if (match.Groups.Count == 3) {
					Group textGroup = match.Groups[1];  // Vital: 0 matches the whole match, not the group itself!

					if (textGroup.Captures.Count == 1)
						result.Add(textGroup.Captures[0].Value.Replace(@"$$", @"$"));
					else
						Debug.LogWarning("textGroup.Captures.Count != 1");
				} else
					Debug.LogWarning("match.Groups.Count != 3");

				// NextMatch resumes after the closing $, so in "$a$ b $c$" the spans are "a" and
				// "c" and the text " b " between them is not taken as a span.
				match = match.NextMatch();
			}

			return result.ToArray();
		}

		/// <summary>
		/// Reads the whole file into memory; StreamReader throws if the path does not exist, which
		/// aborts the whole extraction.
		/// </summary>
		static string[] ExtractFromCodeFile(string fileUrl) {
			Debug.Log(string.Format("Extracting text resources from: {0}", fileUrl));

			using (TextReader fileStream = new StreamReader(fileUrl)) {
				return ExtractFromText(fileStream.ReadToEnd());
			}
		}

		static string[] ExtractFromCode() {
			List<string> result = new List<string>();
			// Every .cs file under Assets/Game, searched recursively, plus four fixed files
			// elsewhere that are opened without an existence check.
			List<string> filenames = new List<string>(Directory.GetFiles(@"Assets/Game", @"*.cs", SearchOption.AllDirectories));
			filenames.Add(@"Assets/Scripts/Model/location/objective/EntityListObjective.cs");
			filenames.Add(@"Assets/Scripts/Model/location/objective/FROGObjective.cs");
			filenames.Add(@"H-o-G---The-Secret-of-the-Old-Tower/scripts/model/Scenario.cs");
			filenames.Add(@"Assets/UI/MainMenu.cs");

			for (int i = 0; i < filenames.Count; i++)
				result.AddRange(ExtractFromCodeFile(filenames[i]));

			return result.ToArray();
		}

		/// <summary>
		/// Subtitle texts are taken whole, without looking for $...$ spans, and empty texts are not
		/// filtered out.
		/// </summary>
		static string[] ExtractFromSrtFile(string fileUrl) {
			List<string> result = new List<string>();

			Debug.Log(string.Format("Extracting text resources from: {0}", fileUrl));

			using (TextReader fileStream = new StreamReader(fileUrl)) {
				SubtitlesSrt srt = new SubtitlesSrt();
				srt.Load(fileStream);

				Subtitles.IItem[] items = srt.ToArray();

				foreach (Subtitles.IItem item in items)
					result.Add(item.Text);
			}

			return result.ToArray();
		}

		static string[] ExtractFromSrt() {
			List<string> result = new List<string>();
			List<string> filenames = new List<string>(Directory.GetFiles(@"Assets/Resources", @"*.srt.txt", SearchOption.AllDirectories));

			for (int i = 0; i < filenames.Count; i++)
				result.AddRange(ExtractFromSrtFile(filenames[i]));

			return result.ToArray();
		}

		/// <summary>
		/// A location contributes the $...$ spans of its caption and of each entity caption; null
		/// or empty captions are skipped, since Regex.Match throws on a null input.
		/// </summary>
		static string[] ExtractFromLocation(Location location) {
			List<string> result = new List<string>();

			Debug.Log(string.Format("Extracting text resources from location: {0}", location.ID));

			if (!string.IsNullOrEmpty(location.Caption))
				result.AddRange(ExtractFromText(location.Caption));

			for (int i = 0; i < location.Entities.Count; i++) {
				Entity entity = location.Entities[i];

				if (!string.IsNullOrEmpty(entity.Caption))
					result.AddRange(ExtractFromText(entity.Caption));
			}

			return result.ToArray();
		}

		static string[] ExtractFromScenario(Scenario scenario) {
			List<string> result = new List<string>();

			Debug.Log("Extracting text resources from scenario");

			foreach (ScenarioItem item in scenario.Items) {
				// Each item's own reactions are joined with its condition's fail reactions so both
				// paths are scanned; item.Reactions itself must not be null, as AddRange throws on
				// null.
				List<ScenarioReaction> reactions = new List<ScenarioReaction>();

				reactions.AddRange(item.Reactions);

				if (item.Condition != null && item.Condition.FailReactions != null)
					reactions.AddRange(item.Condition.FailReactions);

				// Only Think, Speech and AddObjective carry text here; the as-casts yield null for
				// other types, so any other reaction adds nothing.
				foreach (ScenarioReaction reaction in reactions) {
					Think think = reaction as Think;
					Speech speech = reaction as Speech;
					AddObjective addObjective = reaction as AddObjective;

					if (think != null)
						result.AddRange(ExtractFromText(think.Thought));

					if (speech != null)
						result.AddRange(ExtractFromText(speech.Text));

					if (addObjective != null)
						result.AddRange(ExtractFromText(addObjective.Text));
				}
			}

			return result.ToArray();
		}

		static string[] ExtractFromPlayer() {
			List<string> result = new List<string>();
			CustomCollections.List<string> locationIDs = Player.currentPlayer.GetLocationsList();

			for (int i = 0; i < locationIDs.Count; i++) {
				string locationID = locationIDs[i];

				result.AddRange(ExtractFromLocation(Player.currentPlayer.Locations[locationID]));
			}

			result.AddRange(ExtractFromScenario(Player.currentPlayer.Scenario));

			return result.ToArray();
		}

		static string[] ExtractFromAnimationChannel(JsonData data) {
			List<string> result = new List<string>();

			// Only channels whose ClassId is LiveText and that have Data contribute; each property
			// value of Data is decoded and kept, untrimmed, unless it is empty or whitespace only.
			if (data["ClassId"].ToString() == @"LiveText" && data.Exists("Data")) {
				JsonData d = data["Data"];
				var names = d.GetNames();

				foreach (string name in names) {
					string text = Utils.DecodeText(d[name].ToString());

					if (!string.IsNullOrEmpty(text.Trim()))
						result.Add(text);
				}
			}

			return result.ToArray();
		}

		static string[] ExtractFromAnimationFile(string fileUrl) {
			List<string> result = new List<string>();

			Debug.Log(string.Format("Extracting text resources from: {0}", fileUrl));

			using (TextReader fileStream = new StreamReader(fileUrl)) {
				JsonData data = JsonMapper.ToObject(fileStream);

				JsonData channel = data["Channel"];

				// Channel may hold one channel object or an array of them; both shapes go through
				// the same per-channel extraction.
				if (channel.IsArray)
					for (int i = 0; i < channel.Count; i++)
						result.AddRange(ExtractFromAnimationChannel(channel[i]));
				else
					result.AddRange(ExtractFromAnimationChannel(channel));
			}

			return result.ToArray();
		}

		static string[] ExtractFromAnimations() {
			List<string> result = new List<string>();
			List<string> filenames = new List<string>(Directory.GetFiles(@"Assets/Resources", @"*.ani", SearchOption.AllDirectories));

			for (int i = 0; i < filenames.Count; i++)
				result.AddRange(ExtractFromAnimationFile(filenames[i]));

			return result.ToArray();
		}

		static string[] ExtractFromLocationAnimations() {
			List<string> result = new List<string>();
			List<string> filenames = new List<string>(Directory.GetFiles(@"Assets/Resources", @"*.locani", SearchOption.AllDirectories));

			for (int i = 0; i < filenames.Count; i++)
				result.AddRange(ExtractFromAnimationFile(filenames[i]));

			return result.ToArray();
		}

		static string[] ExtractFromWidget(JsonData data) {
			List<string> result = new List<string>();
			string className = data["ClassName"].ToString();

			// Labels and edit boxes are the only widget classes whose Text is collected; empty
			// results are dropped, but whitespace-only ones are kept, unlike in animation
			// channels.
			if (className == @"TGLabel") {
				string text = Utils.DecodeText(data["Text"].AsString("Text", string.Empty));

				if (!string.IsNullOrEmpty(text))
					result.Add(text);
			}

			if (className == @"TGEditBox") {
				string text = Utils.DecodeText(data["Text"].ToString());

				if (!string.IsNullOrEmpty(text))
					result.Add(text);
			}

			// Child widgets in the Widget array are visited recursively, so nested texts at any
			// depth follow their parent's.
			if (data.Exists("Widget"))
				for (int i = 0; i < data["Widget"].Count; i++)
					result.AddRange(ExtractFromWidget(data["Widget"][i]));

			return result.ToArray();
		}

		static string[] ExtractFromWidgetFile(string fileUrl) {
			List<string> result = new List<string>();

			Debug.Log(string.Format("Extracting text resources from: {0}", fileUrl));

			using (TextReader fileStream = new StreamReader(fileUrl)) {
				JsonData data = JsonMapper.ToObject(fileStream);

				result.AddRange(ExtractFromWidget(data));
			}

			return result.ToArray();
		}

		static string[] ExtractFromWidgets() {
			List<string> result = new List<string>();
			List<string> filenames = new List<string>(Directory.GetFiles(@"Assets/Resources", @"*.wgt", SearchOption.AllDirectories));

			for (int i = 0; i < filenames.Count; i++)
				result.AddRange(ExtractFromWidgetFile(filenames[i]));

			return result.ToArray();
		}

		public static void Extract() {
			List<string> texts = new List<string>();

			texts.AddRange(ExtractFromCode());

			texts.AddRange(ExtractFromSrt());

			texts.AddRange(ExtractFromPlayer());

			texts.AddRange(ExtractFromAnimations());

			texts.AddRange(ExtractFromLocationAnimations());

			texts.AddRange(ExtractFromWidgets());

			// Serves as a set of texts with the bool value unused; the ContainsKey check matters
			// because Add throws on a key already present.
			Dictionary<string, bool> dictionary = new CustomCollections.Dictionary<string, bool>();

			foreach (string text in texts) {
				if (!dictionary.ContainsKey(text))
					dictionary.Add(text, true);
			}

			using (StreamWriter fileStream = new StreamWriter("textresources.csv")) {
				fileStream.WriteLine(@"<Dictionary>");

				foreach (string line in dictionary.Keys) {
					string original = line;

					fileStream.WriteLine(@"  <Item>");
					// The output is XML-shaped, with one Item per distinct text; XText.ToString
					// escapes markup characters, so "A & B" is written as "A &amp; B".
					fileStream.WriteLine(@"    <Original>" + new System.Xml.Linq.XText(original).ToString() + @"</Original>");

					// The default translation is the original with every #O# removed, e.g.
					// "#O#Door" gives Original "#O#Door" and Translation "Door".
					string translation = original.Replace(@"#O#", string.Empty);

					fileStream.WriteLine(@"    <Translation>" + new System.Xml.Linq.XText(translation).ToString() + @"</Translation>");
					fileStream.WriteLine(@"  </Item>");
				}

				fileStream.WriteLine(@"</Dictionary>");
			}
		}

	} // class TextExtractor

} // namespace Utilities.TextExtractor
