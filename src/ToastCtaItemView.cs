/*
 * Copies a toast item's header, body and value text and its icon onto the item's text and image
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ToastCtaItemView : MonoBehaviour
{
	public TextMeshProUGUI Txt_Header;
	public TextMeshProUGUI Txt_Body;
	public TextMeshProUGUI Txt_Value;
	public Image Img_RewardIcon;

	public void WireData(AdComm.ToastViewModel.ToastItemData data)
	{
		Txt_Header.text = data.Header;
		Txt_Body.text = data.Body;
		Txt_Value.text = data.Value;
		Img_RewardIcon.sprite = data.Icon;
	}
}
