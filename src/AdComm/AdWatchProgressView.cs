/*
 * Colours the multiplier and ad-count labels and shows progress notches from the model's ad view
 * count. The count arrives through a subscription tied to this GameObject's lifetime, while
 * SetPermenentValues draws a fixed, fully reached state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;

namespace AdComm {
	public class AdWatchProgressView : MonoBehaviour {
		public GameObject[] Notches;
		public Image[] Tvs;
		public TextMeshProUGUI Txt_x2, Txt_x3, Txt_x4, Txt_x5;
		public TextMeshProUGUI Txt_1Ad, Txt_2Ads, Txt_5Ads, Txt_6Ads;

		public void Init(AdModel adModel) {
			adModel.CurrentViews.Subscribe(UpdateView).AddTo(gameObject);
		}

		public void SetPermenentValues() {
			UpdateView(99);
		}

		/// <summary>
		/// Each label turns green once viewCount reaches its tier of 1, 2, 5 or 8. For example, 2
		/// views greens x2, x3, 1Ad and 2Ads, activates notches 0 and 1, and enables only Tvs[2].
		/// </summary>
		private void UpdateView(int viewCount) {
			Txt_x2.color = viewCount < 1 ? AdCommColors.GreyText : AdCommColors.GreenText;
			Txt_x3.color = viewCount < 2 ? AdCommColors.GreyText : AdCommColors.GreenText;
			Txt_x4.color = viewCount < 5 ? AdCommColors.GreyText : AdCommColors.GreenText;
			Txt_x5.color = viewCount < 8 ? AdCommColors.GreyText : AdCommColors.GreenText;

			Txt_1Ad.color = viewCount < 1 ? AdCommColors.GreyText : AdCommColors.GreenText;
			Txt_2Ads.color = viewCount < 2 ? AdCommColors.GreyText : AdCommColors.GreenText;
			Txt_5Ads.color = viewCount < 5 ? AdCommColors.GreyText : AdCommColors.GreenText;
			Txt_6Ads.color = viewCount < 8 ? AdCommColors.GreyText : AdCommColors.GreenText;

			for (var i = 0; i < Notches.Length; ++i) {
				Notches[i].SetActive(i < viewCount);
				Tvs[i].enabled = i == viewCount;
			}
		}
	}
}
