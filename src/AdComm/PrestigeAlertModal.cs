/*
 * Alerts the player about prestige. "View" closes the modal and opens the Prestige window. The
 * close button is wired only after half a second.
 */
using Adic;
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
	
public class PrestigeAlertModal : ModalBase
{
  public Button Btn_ViewPrestige;
  public Button Btn_Close;

  private void Start()
  {
    Btn_ViewPrestige.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(_ =>
      {
        CloseModal(UniRx.Unit.Default);
        navService.CreateWindow(UnityEngine.Resources.Load<GameObject>("Prefabs/Windows/Prestige"));
      });

    // Until this delay ends, taps on the close button are ignored.
    Observable.Timer(TimeSpan.FromSeconds(0.5)).TakeUntilDestroy(this).Subscribe(_ =>
    {
      Btn_Close.OnClickAsObservable().TakeUntilDestroy(this).Subscribe(CloseModal);
    });
  }
}
}
