using UnityEngine;

/// <summary>
/// GameObject extensions.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// Gets the component, if it does not exist, it will add one.
    /// </summary>
    /// <returns>The component..</returns>
    /// <param name="gameObject">Game object.</param>
    public static T GetOrAddComponent<T> (this GameObject gameObject) where T : Component
    {
        var component = gameObject.GetComponent<T> ();
        if (component == null)
        {
            component = gameObject.AddComponent<T> ();
        }

        return component;
    }

    public static void RemoveComponent<T> (this GameObject gameObject) where T : Component
    {
        var component = gameObject.GetComponent<T> ();
        // Unity's bool conversion also treats a destroyed component as absent.
        if (component)
        {
            // Destroy takes effect at the end of the frame, so GetComponent can still return the
            // component until then.
            Object.Destroy (component);
        }
    }
}
