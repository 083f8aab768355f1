/*
 * Shows the quantity and small icon of the resource named in the inspector, and keeps the label
 * updated as the quantity changes.
 */
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class SimpleCurrencyView : MonoBehaviour
    {
        public string Resource;

        public TMPro.TextMeshProUGUI Txt_Qty;
        public Image Icn_Resource;

        [Inject]
        public CurrencyViewModel ViewModel;

        [Inject]
        public IconService IconService;

        private string textFormat;

        private void Start()
        {
            this.Inject();

            var res = Resources.Get(this.Resource);
            // The authored label is the format: {0} gets the quantity's currency string and {1}
            // the resource's plural name.
            this.textFormat = this.Txt_Qty.text;
            this.ViewModel.Wire(res);

            this.ViewModel.Model.Resources[res]
                .SubscribeToText(this.Txt_Qty, v =>
                    string.Format(this.textFormat, FormatExtensions.CurrencyString(v), res.Plural))
                .AddTo(this.gameObject);

            this.Icn_Resource.sprite = this.IconService.SmallIcon(this.Resource);
        }
    }
}
