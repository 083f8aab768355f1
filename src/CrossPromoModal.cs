/*
 * Promo modal whose close and play buttons both just close it; the play button animates only after
 * the intro finishes.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class CrossPromoModal : ModalBase
{
	private void Start()
	{
		Btn_Close.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
		Btn_Play.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
	}

	public override void OnIntroFinished()
	{
		Btn_Play.animator.enabled = true;
	}

	public Button Btn_Play;

	public Button Btn_Close;
}
