using UnityEngine;

public static class RendererExtensions
{
	public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
	{
		// All four corners must be inside the screen rectangle.
		return rectTransform.CountCornersVisibleFrom(camera) == 4; // true, if all the corners are visible
	}

	public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
	{
		return rectTransform.CountCornersVisibleFrom(camera) > 0; // true, if any corner is visible
	}

	private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
	{
		// Corners are tested in screen pixels, so the count is between 0 and 4.
		Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height); // Screen space bounds (assumes camera renders across the entire screen)
		Vector3[] objectCorners = new Vector3[4];
		rectTransform.GetWorldCorners(objectCorners);

		int visibleCorners = 0;
		Vector3 tempScreenSpaceCorner; // Cached
		for(var i = 0; i < objectCorners.Length; i++) // For each corner in rectTransform
		{
			tempScreenSpaceCorner = camera.WorldToScreenPoint(objectCorners[i]); // Transform world space position of corner to screen space
			if(screenBounds.Contains(tempScreenSpaceCorner)) // If the corner is inside the screen
			{
				visibleCorners++;
			}
		}
		return visibleCorners;
	}
}
