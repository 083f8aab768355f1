using UnityEngine.UI;

/// <summary>
/// A sliced image that also fills: fillAmount (0..1) is how much of it shows.
/// </summary>
public class HHSlicedFilledImage : Image
{
}
