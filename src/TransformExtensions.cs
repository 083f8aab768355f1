using System.Text;
using UnityEngine;

/// <summary>
/// Transform extensions of different utility methods for transform component.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// Destroy all the child gameobjects of the specified transform
    /// </summary>
    /// <param name="transform">Transform</param>
    public static void DestroyChildren (this Transform transform)
    {
        // Destruction is deferred, so childCount and GetChild still report the children for the
        // rest of the frame.
        transform.DestroyChildrenFromIndex (0);
    }

    /// <summary>
    /// Destroy all the child gameobjects of the specified transform immediately
    /// </summary>
    /// <param name="transform">Transform.</param>
    public static void DestroyChildrenImmediate (this Transform transform)
    {
        // Safety check, if the transform is null, just return
        if (transform == null)
        {
            return;
        }

        // Walks backwards because DestroyImmediate detaches each child at once, which shifts the
        // indices of the children after it.
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            Object.DestroyImmediate (transform.GetChild (i).gameObject);
        }
    }

    /// <summary>
    /// Destroy all the child gameobjects in the tranform's child from the specified index.
    /// This is useful to clean up children by only keeping certain number of children and destroy the rest.
    /// </summary>
    /// <param name="transform">Tranform</param>
    /// <param name="index">This method will destroy the children from this index, zero-based.</param>
    public static void DestroyChildrenFromIndex (this Transform transform, int index)
    {
        // Safety check, if the transform is null, just return
        if (transform == null)
        {
            return;
        }

        // With 5 children and index 2, children 4, 3 and 2 are destroyed, and 0 and 1 are kept. An
        // index at or past childCount destroys nothing.
        for (var i = transform.childCount - 1; i >= index; i--)
        {
            Object.Destroy (transform.GetChild (i).gameObject);
        }
    }

    /// <summary>
    /// Gets the tranform full path in the Hierarchy and return as a string.
    /// </summary>
    /// <returns>The path.</returns>
    /// <param name="transform">Transform.</param>
    public static string GetPath (this Transform transform)
    {
        // Built from the leaf upward by prepending "/name". For Root > Panel > Button this gives
        // "/Root/Panel/Button".
        var path = new StringBuilder ("/").Append (transform.name);
        while (transform.transform.parent != null)
        {
            transform = transform.parent;
            path.Insert (0, transform.name).Insert (0, "/");
        }

        return path.ToString ();
    }
}
