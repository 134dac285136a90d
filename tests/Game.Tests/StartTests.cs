/*
 * Each test starts the host as a separate dotnet process, giving it its own data folder, a script
 * of input commands and any extra options. It reads everything the host prints and checks the
 * scene dumps in that output. Two runs over the same data folder share the saved profile, which is
 * how behaviour after a restart is checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// The start as the README runs it: the host (stubs/UnityPlayer) plays a script of input commands.
public class StartTests
{
	static string Run(string dataFolder, string script, params string[] options)
	{
		// The script is written next to the data folder and named after it, so it never sits
		// inside the data the host reads and writes.
		var scriptFile = Path.Combine(dataFolder, "..", Path.GetFileName(dataFolder) + ".txt");
		File.WriteAllText(scriptFile, script);
		// Redirecting standard output requires UseShellExecute to be false.
		var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
		// Each argument is added on its own, so paths need no quoting.
		foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "UnityPlayer.dll"), "--data", dataFolder, "--script", scriptFile }.Concat(options)) {
			start.ArgumentList.Add(argument);
		}
		using (var host = Process.Start(start)) {
			// The output is read to the end before WaitForExit, so a full pipe cannot block the
			// host while the test waits for it to exit.
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			Assert.Equal(0, host.ExitCode);
			return output;
		}
	}

	static string NewDataFolder()
	{
		// A GUID makes a new folder name on each call, so runs never share a profile unless a test
		// passes the same folder to both.
		return Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
	}

	static string Example()
	{
		var folder = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(folder, "stubs", "UnityPlayer", "example.txt"))) folder = Path.GetDirectoryName(folder);
		return File.ReadAllText(Path.Combine(folder, "stubs", "UnityPlayer", "example.txt"));
	}

	/// <summary>
	/// Script points are screen pixels of a 1920x1080 frame, where 960, 540 is the centre.
	/// </summary>
	const string SkipLogosAndPlay = "wait 1\nkey Escape\nwait 1\nkey Escape\nwait 1\nkey Escape\nwait 4\nclick 960 639\nwait 2\n";

	[Fact]
	public void TheExampleGoesFromTheLogosThroughTheMainMenuIntoIntro()
	{
		string output = Run(NewDataFolder(), Example());
		// Only the text from the dump command onward is searched, so nothing printed earlier can
		// match. The leading spaces in each expected string fix how deep the node sits in the
		// dump.
		string screen = output.Substring(output.IndexOf("> dump"));
		Assert.Contains("\n  Intro (", screen);
		Assert.Contains("      Inv (", screen);
		Assert.Contains("\n          Key (", screen);
		Assert.Contains("IngameMenu (", screen);
		Assert.DoesNotContain("MainMenu (", screen);
	}

	[Fact]
	public void AGameSavedByTravellingContinuesAfterARestart()
	{
		string data = NewDataFolder();
		// the tutorial wants the key first, then the exit to the road (world 880, 350) saves the game
		Run(data, SkipLogosAndPlay + "click 870 774\nwait 2\nclick 960 540\nwait 2\nclick 1512 525\nwait 3\n");
		// The second run, on the same data, starts again and continues at IntroRoad with the key.
		string output = Run(data, SkipLogosAndPlay + "dump\n");
		Assert.Contains("\n  IntroRoad (", output);
		Assert.DoesNotContain("\n  Intro (", output);
		Assert.Contains("\n          Key (", output);
	}

	[Fact]
	public void AnUnreadableSaveIsWarnedOfAndTheNewGameIsKeptAfterARestart()
	{
		string data = NewDataFolder();
		Run(data, SkipLogosAndPlay);
		// The saved Hall location is overwritten with unreadable text before the next start.
		File.WriteAllText(Directory.GetFiles(data, "Hall.loc", SearchOption.AllDirectories)[0], "garbage");
		// the box's OK (world 512, 290), Play again, the key, the exit to the road
		string output = Run(data, SkipLogosAndPlay + "dump\nclick 960 435\nwait 2\nclick 960 639\nwait 2\nclick 870 774\nwait 2\nclick 960 540\nwait 2\nclick 1512 525\nwait 3\n");
		// The warning box appears in the dump, and the script goes on to start a new game and
		// travel.
		Assert.Contains("InformationBox (", output);
		// A third start continues that new game.
		output = Run(data, SkipLogosAndPlay + "dump\n");
		Assert.Contains("\n  IntroRoad (", output);
		Assert.Contains("\n          Key (", output);
	}

	[Fact]
	public void TheTestSceneStartsByNameWithTheHUDAndThePointer()
	{
		// The --scene option starts TestScene directly, without the logos.
		string output = Run(NewDataFolder(), "move 960 540\nwait 1\ndump\n", "--scene", "TestScene");
		Assert.Contains("\nHUD (", output);
		Assert.Contains("\n    Pointer (512.0, 360.0, ", output);	// the screen's centre
		Assert.DoesNotContain("Logos", output);
	}
}
