/*
 * One cost line: a resource plus reactive quantity, display colour and post-purchase quantity, all
 * filled in by other code.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Adic;

namespace AdComm
{
    public class CostItemModel
    {
        public Resources.ResourceModel Resource;

        public DoubleReactiveProperty Quantity = new DoubleReactiveProperty();

        public ReactiveProperty<Color> Color = new ReactiveProperty<Color>();

        public DoubleReactiveProperty QuantityAfterPurchase = new DoubleReactiveProperty();
    }
}
