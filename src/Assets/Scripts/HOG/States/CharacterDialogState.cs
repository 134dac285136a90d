/*
 * Shows a speech bubble with the character's avatar, the text and an optional voiceover. The state
 * then keeps running, frame after frame, until the bubble is gone or reports that it is finished.
 * Character and Voiceover default to empty strings, while Text is required.
 */
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class CharacterDialogState: LocationState
{
    string avatarName;
    string text;
    string voiceoverUrl;

    public CharacterDialogState(Location location)
        : base(location)
    {
    }

    public CharacterDialogState(Location location, string avatarName, string text, string voiceoverUrl)
        : base(location)
    {
        this.avatarName = avatarName;
        this.text = text;
        this.voiceoverUrl = voiceoverUrl;
    }

    public override void Setup()
    {
        base.Setup();
        // the bubble shows the character's avatar and its name
        SpeechBubble.Show(GameController.Instance.transform, avatarName, avatarName, text, voiceoverUrl);
    }

    public override void Update()
    {
        base.Update();
        // the bubble closes after the last speech in a row, and marks the others finished
        if (SpeechBubble.Instance == null || SpeechBubble.Instance.IsFinished)
            Status = StateStatus.NeedTeardown;
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        avatarName = data.AsString("Character", string.Empty);
        text = data["Text"].ToString();
        voiceoverUrl = data.AsString("Voiceover", string.Empty);
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["Character"] = avatarName;
        jsonData["Text"] = text;
        jsonData["Voiceover"] = voiceoverUrl;
        return jsonData;
    }
}
