/*
 * Draws a frames-per-second label in the top-left corner on each OnGUI call, from a smoothed frame
 * time whose shown value is refreshed every half second.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime;
	float totalTime;
	float tick;
	float fps;


	void OnGUI()
	{
		// Moving average: each call moves deltaTime 10% of the way toward the latest frame time.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

		totalTime += Time.deltaTime;
		// fps is recomputed only once totalTime passes tick, which is then set half a second
		// ahead.
		if(totalTime > tick){
			tick = totalTime + 0.5f;
			fps = 1.0f / deltaTime;
		}

		int w = Screen.width, h = Screen.height;

		GUIStyle style = new GUIStyle();

		Rect rect = new Rect(0, 0, w, h * 2 / 100f);
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = h * 2 / 100;
		style.normal.textColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
		// This fixed size replaces the screen-relative size set two lines above.
		style.fontSize = 40;
		
		string text = string.Format("{0:0.} fps", fps);
		GUI.Label(rect, text, style);
	}
}
