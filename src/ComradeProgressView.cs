/*
 * Shows the comrade generator's cycle progress, its comrades per second, and the comrades on hand,
 * all read from the injected game model. The per-second text starts hidden. Once the generator is
 * first unlocked, a five-second interval switches between the per-second text and the on-hand
 * text. Every subscription is tied to this object's lifetime.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine.UI;
using Adic;
using UnityEngine;

public class ComradeProgressView : MonoBehaviour
{
    [Inject] private AdComm.GameModel model;
    
    public Image Img_Progress;
    public TextMeshProUGUI Txt_ComradesPerSecond;
    public TextMeshProUGUI Txt_ComradesOnHand;
    
    private string defaultPerSec;
    
    private void Start()
    {
        this.Inject();
        // Kept as a format template, because the label is overwritten on each update.
        this.defaultPerSec = this.Txt_ComradesPerSecond.text;

        var gen = this.model.GeneratorMap[AdComm.Resources.Get("comradegenerator")];
        gen.PercentageCompleted.Subscribe(x => this.Img_Progress.fillAmount = x).AddTo(this);
        // Rate is yield divided by completion time, floored; for example, yield 10 every 2 seconds
        // shows 5.
        gen.YieldAmount.CombineLatest(gen.RealCompletionTime, (y, t) => y / t)
            .Subscribe(cps => this.Txt_ComradesPerSecond.text = string.Format(this.defaultPerSec,
                Math.Floor(cps).CurrencyString())).AddTo(this);

        var comrades = model.Resources[AdComm.Resources.Get("Comrade")];
        comrades.Subscribe(x => this.Txt_ComradesOnHand.text = x.CurrencyString()).AddTo(this);
        
        this.Txt_ComradesPerSecond.gameObject.SetActive(false);
        // Take(1) makes the alternating interval start only once, on the first unlocked state.
        gen.Unlocked.Where(u => u.Has(AdComm.UnlockState.Unlocked)).Take(1).Subscribe(_ =>
        {
            Observable.Interval(TimeSpan.FromSeconds(5)).Subscribe(__ =>
            {
                var flipState = !this.Txt_ComradesPerSecond.gameObject.activeSelf;
                this.Txt_ComradesPerSecond.gameObject.SetActive(flipState);
                this.Txt_ComradesOnHand.gameObject.SetActive(!flipState);
            }).AddTo(this);
        }).AddTo(this);
    }
}
