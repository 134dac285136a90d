using HOGFramework.model.scenario.reaction;
using UnityEngine;
using Xunit;
using static GameScene;

// Sounds, music and ambience follow the location and the reactions, in the game scene on the shipped data:
// IntroRoad has a MusicURL and a LoopedSfxURL (silent placeholders in Resources/Game/IntroRoad), Intro none.
public class LocationSoundTests
{
	static AudioManager Audio { get { return AudioManager.Instance; } }

	/// <summary>
	/// Name of the current music clip, or null when there is no entry or it has no clip, so "no
	/// music" and "no location music" read the same.
	/// </summary>
	static string Music()
	{
		var entry = Audio.GetCurrentMusicEntry();
		return entry != null && entry.Clip != null ? entry.Clip.name : null;
	}

	[Fact]
	public void MusicAndAmbienceFollowTheLocationAndTheSoundReactionsPlay()
	{
		NewGame();
		Assert.Null(Music());

		GoTo("IntroRoad");
		Assert.Equal("RoadMusic", Music());
		Assert.True(Playing("RoadMusic"));
		Assert.True(Playing("RoadWind"));

		GoTo("Intro");
		Assert.Null(Music());
		Assert.False(Playing("RoadWind"));

		ScenarioVC.Instance.InvokeReaction(new PlaySound("Fanfare", "UI/Sounds/REWARD_ITEM_CONGRATULATIONS_POPUP_2.ogg", false));
		Assert.True(Playing("REWARD_ITEM_CONGRATULATIONS_POPUP_2"));

		ScenarioVC.Instance.InvokeReaction(new SetSounds { Location = P.Locations["Intro"], MusicURL = "Game/IntroRoad/RoadMusic.ogg", SfxURL = "Game/IntroRoad/RoadWind.ogg" });
		// Two frames pass before the music is read, so that SetSounds has taken effect on the
		// music and the looped sound.
		Frames(2);
		Assert.Equal("RoadMusic", Music());
		Assert.True(Playing("RoadWind"));

		// Cue music takes the place of the location's music: Music() then names the cue clip.
		ScenarioVC.Instance.InvokeReaction(new PlayCueMusic(P.Locations["Intro"], "Music/cue_waiting.ogg", false));
		Frames(1);
		Assert.Equal("cue_waiting", Music());
		Assert.True(Audio.IsCueMusic);
	}
}
