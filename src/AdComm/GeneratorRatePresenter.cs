/*
 * Fills a small generator info panel from the generator whose Id matches GeneratorId. Its icons
 * and name are set once, while the produced amount and per-second rate follow the generator's
 * yield and completion time. Each UI field is optional and is skipped when unassigned.
 */
using System;
using System.Linq;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class GeneratorRatePresenter : MonoBehaviour
    {
        public string GeneratorId;
        public Image Icn_Generator, Icn_Resource;
        public TextMeshProUGUI Txt_Generator, Txt_Produces, Txt_QtyPerSecond;

        [Inject] private GameModel model;
        [Inject] private IconService icon;

        private string defaultQtyPerSecond;

        void Start()
        {
            this.Inject();

            // Stored before the rate subscription replaces the text, because it serves as the
            // format string.
            defaultQtyPerSecond = Txt_QtyPerSecond.text;
            // First throws if no generator has this id.
            var generator = model.Generators.First(v => v.Id == GeneratorId);

            if (Icn_Generator != null)
            {
                Icn_Generator.sprite = icon.SmallIcon(generator.ResourceType);
            }

            if (Icn_Resource != null)
            {
                Icn_Resource.sprite = icon.SmallIcon(generator.Generate.Resource);
            }

            if (Txt_Generator != null)
            {
                Txt_Generator.text = generator.ResourceType.Singular;
            }

            if (Txt_Produces != null)
            {
                generator.YieldAmount.SubscribeToText(Txt_Produces, v =>
                {
                    return string.Format("{0} {1}", v, generator.Generate.Resource.ToString(v));
                }).AddTo(gameObject);
            }

            if (Txt_QtyPerSecond != null)
            {
                // The rate is yield divided by real completion time, rounded half to even: a yield
                // of 10 over 4 seconds gives 2.5, shown as 2.
                generator.YieldAmount
                    .CombineLatest(generator.RealCompletionTime, (yield, time) => yield / time)
                    .SubscribeToText(Txt_QtyPerSecond, v => string.Format(defaultQtyPerSecond, Math.Round(v)))
                    .AddTo(gameObject);
            }
        }
    }
}
