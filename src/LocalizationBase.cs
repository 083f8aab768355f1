using UnityEngine;

/// <summary>
/// Base of the components that show the translation of a token on a T component of their object.
/// </summary>
public abstract class LocalizationBase<T> : MonoBehaviour where T : Component
{
    /// <summary>
    /// The localization token.
    /// </summary>
    [SerializeField]
    protected string token;

    private T cachedComponent;

    /// <summary>
    /// The component on this object that shows the text; found on first use, so it is there in
    /// the subclass's Awake.
    /// </summary>
    protected T component
    {
        get
        {
            if (cachedComponent == null)
            {
                cachedComponent = GetComponent<T>();
            }

            return cachedComponent;
        }
    }

    /// <summary>
    /// The localization token, as read by other components.
    /// </summary>
    public string Token
    {
        get { return token; }
    }

    /// <summary>
    /// Whether one object may hold more than one of this component.
    /// </summary>
    public virtual bool AllowDuplicates()
    {
        return true;
    }
}
