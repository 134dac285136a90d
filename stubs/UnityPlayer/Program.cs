// Stand-in for the Unity player: builds the scenes from a table (the scene files are not written), runs the
// frames at a fixed time step and plays the input commands of a script file or of standard input. With
// --menu it plays the editor instead: it calls an editor menu item in a Unity project folder (--project).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
	const float FrameTime = 1f / 30f;

	// Scene name → the project's components that the scene's code finds, on the scene's root GameObjects.
	public static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]> {
		{ "Logos", new[] { typeof(Logos) } },
		{ "MainMenu", new[] { typeof(MainMenu) } },
		{ "Game", new[] { typeof(GameController), typeof(ScenarioVC) } },
		{ "FinalScreen", new Type[0] },
		{ "TestScene", new[] { typeof(TestScene) } },
	};

	// Builds a scene: the camera with the controllers every scene has, then the scene's own object.
	public static void BuildScene(string name)
	{
		Type[] components;
		if (!Scenes.TryGetValue(name, out components)) {
			Debug.LogError("No scene named " + name);
			return;
		}
		var camera = new GameObject("Main Camera");
		foreach (var type in new[] { typeof(CameraController), typeof(WidgetController), typeof(CursorController),
			typeof(AudioManager), typeof(ScreenController), typeof(SurveyController) }) {
			camera.AddComponent(type);
		}
		var scene = name == "TestScene" ? camera : new GameObject(name);	// its script drives the camera's cursor controller
		foreach (var type in components) scene.AddComponent(type);
	}

	public static int Main(string[] args)
	{
		TextReader input = Console.In;
		string menu = null, project = ".", first = "Logos";
		for (int i = 0; i + 1 < args.Length; i++) {
			if (args[i] == "--script") input = new StreamReader(args[++i]);
			else if (args[i] == "--data") Application.persistentDataPath = Path.GetFullPath(args[++i]);
			else if (args[i] == "--menu") menu = args[++i];
			else if (args[i] == "--project") project = args[++i];
			else if (args[i] == "--scene") first = args[++i];
		}
		if (menu != null) return RunMenuItem(menu, project) ? 0 : 1;
		Application.SceneLoader = BuildScene;
		Application.LoadLevel(first);
		Frame();

		string line;
		while (!PlayerLoop.HasQuit && (line = input.ReadLine()) != null) {
			var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			Console.WriteLine("> " + line.Trim());
			Run(words);
		}
		return 0;
	}

	// The editor's part: in the project folder (the one holding Assets/Resources), calls the [MenuItem] method
	// of this menu path, or the public static method of this full name ("Namespace.Type.Method").
	public static bool RunMenuItem(string menu, string project)
	{
		Directory.SetCurrentDirectory(project);
		Application.dataPath = Path.GetFullPath("Assets");
		foreach (var assembly in new[] { typeof(GameController).Assembly, Assembly.Load("Assembly-CSharp-Editor") })
			foreach (var type in assembly.GetTypes())
				foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)) {
					bool named = method.IsPublic && type.FullName + "." + method.Name == menu;
					foreach (var item in method.GetCustomAttributes<UnityEditor.MenuItem>()) named |= item.menuItem == menu;
					if (named) {
						method.Invoke(null, null);
						return true;
					}
				}
		Debug.LogError("No menu item " + menu);
		return false;
	}

	static void Frame()
	{
		PlayerLoop.Step(FrameTime);
	}

	static float Number(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	static void Run(string[] words)
	{
		switch (words[0]) {
			case "wait":
				for (float t = 0; t < Number(words[1]); t += FrameTime) Frame();
				break;
			case "move":
				Input.SetMousePosition(Number(words[1]), Number(words[2]));
				Frame();
				break;
			case "down":
			case "up":
				Input.SetMousePosition(Number(words[1]), Number(words[2]));
				Input.SetMouseButton(0, words[0] == "down");
				Frame();
				break;
			case "click":
				Run(new[] { "down", words[1], words[2] });
				Run(new[] { "up", words[1], words[2] });
				break;
			case "scroll":
				Input.SetMouseScroll(Number(words[1]));
				Frame();
				break;
			case "key":
				var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
				Input.SetKey(key, true);
				Frame();
				Input.SetKey(key, false);
				Frame();
				break;
			case "dump":
				foreach (Transform transform in UnityEngine.Object.FindObjectsOfType(typeof(Transform))) {
					if (transform.parent == null && transform.gameObject.activeInHierarchy) Dump(transform, "");
				}
				break;
			case "quit":
				PlayerLoop.Quit();
				break;
			default:
				Console.WriteLine("Unknown command: " + words[0]);
				break;
		}
	}

	// Prints the active tree with names, positions and any component's "Text": it stands in for the screen.
	static void Dump(Transform transform, string indent)
	{
		var text = "";
		foreach (var component in transform.GetComponents<Component>()) {
			var property = component.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance);
			if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0) {
				text += " \"" + property.GetValue(component) + "\"";
			}
		}
		Console.WriteLine("{0}{1} {2}{3}", indent, transform.name, transform.position, text);
		for (int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i);
			if (child.gameObject.activeInHierarchy) Dump(child, indent + "  ");
		}
	}
}
