/*
 * Sign-in prompt: Close dismisses it, while Sign In starts the close animation and then opens the
 * Kongregate mobile window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using AdComm;

public class KongregateModal : ModalBase
{
    public Button Btn_SignIn, Btn_Close;

    void Start()
    {
        Btn_Close.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
        Btn_SignIn.OnClickAsObservable().Subscribe(_ => OnClickSignIn()).AddTo(gameObject);
    }

    void OnClickSignIn()
    {
        CloseModal(Unit.Default);

        KongregateAPI.GetAPI().Mobile.OpenKongregateWindow();
    }
}
