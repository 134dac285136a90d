/*
 * Fades a character entity's location appearance by scaling the alpha it had at Setup. Setup
 * records that alpha; for an appearing state it starts from 0 with the appearance enabled. Update
 * adds Time.deltaTime and sets the recorded alpha times progress, or times one minus progress,
 * until progress reaches 1. Finish then restores the recorded alpha, leaves the appearance enabled
 * only when appearing, and asks for teardown. Rewind jumps straight to that end state.
 */
using UnityEngine;
using LitJson;
using HOGFramework.model;
using HOGFramework.model.scenario.reaction;
using HOGFramework;


// A character fades in (Appear) or out (Disappear) in its location; the Fast kinds take a quarter of the time.
public class CharacterAnimationState: LocationState
{
    const float Duration = 1.0f;
    const float FastDuration = 0.25f;

    Entity characterEntity;
    CharacterAnimationType animationType;
    float time;
    float alpha;

    public CharacterAnimationState(Location location)
        : base(location)
    {
    }

    public CharacterAnimationState(Location location, Entity characterEntity, CharacterAnimationType animationType)
        : base(location)
    {
        this.characterEntity = characterEntity;
        this.animationType = animationType;
    }

    bool Appearing
    {
        get { return animationType == CharacterAnimationType.Appear || animationType == CharacterAnimationType.AppearFast; }
    }

    float Length
    {
        get { return animationType == CharacterAnimationType.AppearFast || animationType == CharacterAnimationType.DisappearFast ? FastDuration : Duration; }
    }

    void SetAlpha(float value)
    {
        Color color = characterEntity.LocationAppearence.Color;
        color.a = value;
        characterEntity.LocationAppearence.Color = color;
    }

    void Finish()
    {
        SetAlpha(alpha);
        characterEntity.LocationAppearence.Enabled = Appearing;
        Status = StateStatus.NeedTeardown;
    }

    public override void Setup()
    {
        base.Setup();
        time = 0;
        // The recorded alpha is both the fade-in target and the fade-out start. Finish restores it
        // even after a disappear, and hides the character through Enabled instead.
        alpha = characterEntity.LocationAppearence.Color.a;
        if (Appearing)
        {
            SetAlpha(0);
            characterEntity.LocationAppearence.Enabled = true;
        }
    }

    public override void Update()
    {
        base.Update();
        time += Time.deltaTime;
        // For example, a Disappear with a recorded alpha of 0.8, 0.25 s into its 1 s length, has
        // progress 0.25 and sets alpha 0.8 * 0.75 = 0.6.
        float progress = Mathf.Min(time / Length, 1f);
        if (progress >= 1f)
        {
            Finish();
            return;
        }
        SetAlpha(alpha * (Appearing ? progress : 1f - progress));
    }

    public override void Rewind()
    {
        base.Rewind();
        // Finish depends on the alpha recorded in Setup, so only a state that has already run
        // Setup is jumped to its end.
        if (Status == StateStatus.Running)
            Finish();
    }

    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        // The entity is resolved from its string form among the current player's locations,
        // relative to this state's location. The type is stored by its enum name.
        characterEntity = Entity.FromString(data["CharacterEntity"].ToString(), Player.currentPlayer.Locations, Location);
        animationType = Utils.StringToEnum<CharacterAnimationType>(data["AnimationType"].ToString());
    }

    public override JsonData SaveToJson()
    {
        var jsonData = base.SaveToJson();
        jsonData["CharacterEntity"] = characterEntity.ToString();
        jsonData["AnimationType"] = animationType.ToString();
        return jsonData;
    }
}
