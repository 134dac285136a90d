/*
 * Plays a location animation after binding its placeholder entity channels to real entities, and
 * finishes when the animation stops. Setup looks the animation up by URL and rewrites channel IDs
 * "Character" and "CharacterHighlight" to the given entities. It then subscribes to Stopped and
 * hands the animation to the topmost location's active-animations controller. The Stopped handler
 * or Rewind then marks the state for teardown. A running state saves as null; otherwise the URL
 * and entity IDs round-trip through SaveToJson and LoadFromJson.
 */
using System;
using LitJson;
using HOGFramework.model;
using HOGFramework;


public class PlayCharacterAnimationState: LocationState
{
    string animationUrl;
    Entity characterEntity;
    Entity characterHighlightEntity;
    FlatAnimation animation;

    public PlayCharacterAnimationState(Location location)
        : base(location)
    {
    }

    public PlayCharacterAnimationState(Location location, string animationUrl, Entity characterEntity, Entity characterHighlightEntity)
        : base(location)
    {
        this.animationUrl = animationUrl;
        this.characterEntity = characterEntity;
        this.characterHighlightEntity = characterHighlightEntity;
    }

    void AnimationStopped()
    {
        Status = StateStatus.NeedTeardown;
    }

    public override void Setup()
    {
        base.Setup();
        animation = Body.GetByUrl(animationUrl).GetComponent<FlatAnimation>();
        foreach (AnimationChannel channel in animation.Channels)
        {
            // Channels of any other channel type are left as they are.
            if (!(channel is EntityAnimationChannel))
                continue;
            var entityChannel = (EntityAnimationChannel)channel;
            // Channel IDs other than the two placeholders keep their own value.
            switch (entityChannel.entityID)
            {
                case "Character":
                    // The ID is written into the channel object itself, replacing the placeholder.
                    entityChannel.entityID = characterEntity.ID;
                    break;
                case "CharacterHighlight":
                    // The highlight entity is optional only for animations with no
                    // "CharacterHighlight" channel; otherwise Setup throws and names the animation
                    // URL.
                    if (characterHighlightEntity != null)
                        entityChannel.entityID = characterHighlightEntity.ID;
                    else
                        throw new Exception(string.Format("CharacterHighlight entity is not specified for animation \"{0}\"", animationUrl));
                    break;
            }
        }
        // Besides Rewind, this handler is the only way the state reaches NeedTeardown.
        animation.Stopped += AnimationStopped;
        GameController.Instance.GetTopmostLocationVC().ActiveAnimationsVC.PlayAnimation(animation);
    }

    public override void Rewind()
    {
        base.Rewind();
        if (Status == StateStatus.Running)
        {
            // Seeks to the animation's full length, and sets the status directly instead of
            // waiting for Stopped.
            animation.Rewind(animation.Length);
            Status = StateStatus.NeedTeardown;
        }
    }
    
    public override void LoadFromJson(JsonData data)
    {
        base.LoadFromJson(data);
        animationUrl = data["Animation"].ToString();
        characterEntity = Location.Entities[data["CharacterEntity"].ToString()];
        // The highlight key is optional; when it is absent the field keeps its current value.
        if (data.Exists("CharacterHighlightEntity"))
            characterHighlightEntity = Location.Entities[data["CharacterHighlightEntity"].ToString()];
    }
    
    public override JsonData SaveToJson()
    {
        // A running animation is not saved; the caller receives null.
        if (Status == StateStatus.Running)
            return null;
        
        var jsonData = base.SaveToJson();
        jsonData["Animation"] = animationUrl;
        jsonData["CharacterEntity"] = characterEntity.ID;
        if (characterHighlightEntity != null)
            jsonData["CharacterHighlightEntity"] = characterHighlightEntity.ID;
        return jsonData;
    }
}
