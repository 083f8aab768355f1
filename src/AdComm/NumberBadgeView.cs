using System;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
  /// <summary>
  /// Badge that shows a count, capped as "99+", and can hide itself when the count is zero or
  /// below.
  /// </summary>
  public class NumberBadgeView : MonoBehaviour
  {
    public Image Img_Badge;
    public TextMeshProUGUI Txt_Badge;

    public BoolReactiveProperty HideWhenZero;
    public AudioClip Aud_OnEnableClip;

    [NonSerialized] public ReactiveProperty<int> Value = new ReactiveProperty<int>();

    [Inject] private AudioController audioController;

    private int maximumValue = 99;

    private void Awake()
    {
      // Hides only when HideWhenZero is true and the value is zero or negative.
      this.HideWhenZero.CombineLatest(this.Value, (hideWhenZero, count) => hideWhenZero && count <= 0).Subscribe(hide =>
      {
        // Plays the clip only when the badge goes from hidden to shown, judged by the image's
        // enabled state before it changes (the text, where there is one, follows it).
        if (audioController != null && hide == false && Img_Badge.enabled == false)
        {
          audioController.PlaySfxOneShot(Aud_OnEnableClip);
        }

        if (this.Txt_Badge != null)
        {
          this.Txt_Badge.enabled = !hide;
        }
        this.Img_Badge.enabled = !hide;
      });

      if (Txt_Badge != null)
      {
        this.Value.Subscribe(v =>
        {
          // A maximum of zero or below turns the cap off; with 99, a value of 150 shows "99+".
          if (this.maximumValue > 0 && v > this.maximumValue)
            Txt_Badge.text = this.maximumValue.ToString() + "+";
          else
            Txt_Badge.text = v.ToString();
        });
      }
    }

    private void Start()
    {
      MonoInjectionExtension.Inject(this);
    }
  }
}
