using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AdComm
{
	/// <summary>
	/// Scene root boot.
	/// </summary>
	public class SceneRootBoot : MonoBehaviour
	{
		/// <summary>
		/// Reference to the image that displays the splash screen
		/// </summary>
		public Image Img_Background;

		/// <summary>
		/// Reference to the image that displays the first logo
		/// </summary>
		public Image Img_Logo1;

		/// <summary>
		/// Reference to the image that displays the second logo
		/// </summary>
		public Image Img_Logo2;

		/// <summary>
		/// The background color2.
		/// </summary>
		public Color BackgroundColor2 = Color.white;

		/// <summary>
		/// Start this instance.
		/// </summary>
		private IEnumerator Start()
		{
			// on a mobile device show the first logo on a white background,
			// otherwise show the second logo on the alternative background
			if (!Application.isEditor && Application.isMobilePlatform)
			{
				// Mobile builds outside the editor show the first logo on white; every other
				// platform shows the second logo on BackgroundColor2.
				Img_Background.color = Color.white;
				Img_Logo1.gameObject.SetActive(true);
				Img_Logo2.gameObject.SetActive(false);
			}
			else
			{
				Img_Logo1.gameObject.SetActive(false);
				Img_Logo2.gameObject.SetActive(true);
				Img_Background.color = BackgroundColor2;
			}

			// Time.time counts from app start, so the splash stays at least 0.25 s from launch,
			// not from when this scene loaded.
			while (Time.time < 0.25f)
			{
				yield return null;
			}	
			// Build index 1 is the next scene; this splash scene is replaced by it.
			yield return SceneManager.LoadSceneAsync(1);
		}
	}
}
