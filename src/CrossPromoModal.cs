using UniRx;
using UnityEngine;
using UnityEngine.UI;

// Token: 0x02000034 RID: 52
public class CrossPromoModal : ModalBase
{
	// Token: 0x060000D6 RID: 214 RVA: 0x00004E3C File Offset: 0x0000303C
	private void Start()
	{
		Btn_Close.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
		// Play also just closes the modal; the click does nothing else in this class.
		Btn_Play.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
	}

	// Token: 0x060000D7 RID: 215 RVA: 0x00004E78 File Offset: 0x00003078
	public override void OnIntroFinished()
	{
		// The Play button's animator is started only after the intro finishes, so its animation
		// does not run during the intro.
		Btn_Play.animator.enabled = true;
	}

	// Token: 0x040000D0 RID: 208
	public Button Btn_Play;

	// Token: 0x040000D1 RID: 209
	public Button Btn_Close;
}
