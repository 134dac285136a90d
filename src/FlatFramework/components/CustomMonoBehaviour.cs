/*
 * Routes Unity's Update into the overridable CustomUpdate, skipped while the application lacks
 * focus or StandardUpdate is false; CustomUpdateMessage lets SendMessage trigger it instead.
 */
using UnityEngine;

public class CustomMonoBehaviour : MonoBehaviour {

    public static bool StandardUpdate = true;

    public void CustomUpdateMessage(object parameter) {
        CustomUpdate();
    }

    bool AppFocused = true;

    public void Update() {
        if (AppFocused && StandardUpdate) CustomUpdate();
    }

    public virtual void CustomUpdate() {
    }

    public virtual void Teardown() {
    }

    public void OnApplicationFocus(bool focus) {
        AppFocused = focus;
    }
}
