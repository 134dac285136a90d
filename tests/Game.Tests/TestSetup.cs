using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine's state is global, as in Unity: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	// Before any test touches Player: profiles and saves go to a folder of this run's own.
	[ModuleInitializer]
	internal static void Initialize()
	{
		// A module initializer runs before any test code, so no profile is read from or written to
		// a shared folder.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		// An exception inside a frame fails the test.
		PlayerLoop.RethrowExceptions = true;
	}
}
