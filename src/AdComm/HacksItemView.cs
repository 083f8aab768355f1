/*
 * Sets a reactive double from typed text: Init assigns the icon and makes each click of Btn_Set
 * parse Txt_Quantity and write the result into the given property.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Adic;
using TMPro;

namespace AdComm
{
    public class HacksItemView : MonoBehaviour
    {
        public TextMeshProUGUI Txt_Quantity;
        public Button Btn_Set;
        public Image Img_Icon;

        public void Init(Sprite sprite, ReactiveProperty<double> resource)
        {
            this.Img_Icon.sprite = sprite;
            Btn_Set.OnClickAsObservable().Subscribe(_ =>
            {
                double quantity;
                // Text that does not parse as a double leaves the value unchanged.
                if (Double.TryParse(Txt_Quantity.text.Trim(), out quantity))
                {
                    resource.Value = quantity;
                }
            }).AddTo(this.gameObject);
        }
    }
}
