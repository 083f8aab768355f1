using UnityEngine;
using UniRx;

/// <summary>
/// Forwards animation event strings to UniRx subscribers.
/// </summary>
public class AnimationEvent : MonoBehaviour {

    public Subject<string> Event = new Subject<string>();

    /// <summary>
    /// Takes a string so an animation clip event can call it by name.
    /// </summary>
    public void OnEvent(string evt){
        Event.OnNext(evt);
    }
}
