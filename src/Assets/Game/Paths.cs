using UnityEngine;

namespace HOGFramework {
	/// <summary>
	/// Where the game keeps its files.
	/// </summary>
	public static class Paths {
		/// <summary>
		/// The folder of the player profiles and saves.
		/// </summary>
		public static string PersistentDataPath {
			get { return Application.persistentDataPath; }
		}
	}
}
