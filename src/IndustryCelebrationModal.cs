using System;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

// Token: 0x020000E2 RID: 226
public class IndustryCelebrationModal : ModalBase
{
	// Token: 0x06000697 RID: 1687 RVA: 0x000272C0 File Offset: 0x000254C0
	public override void Init(params object[] args)
	{
		base.Init(args);
		if (args.Length != 1)
		{
			Debug.LogError("Incorrect args for Industry Celebration Modal");
			CloseModal(Unit.Default);
			return;
		}

		// The argument must be a non-null string; anything else throws here. It is lowercased to
		// build the icon and resource keys.
		var type = (args[0] as string).ToLower();
		Img_Icon.sprite = iconService.SmallIcon(type);
		Txt_Message.text = string.Format(Translate("industrycelebration.content.txt_title"), Translate(string.Format("resource.{0}.singular", type)));
		// The click handler is attached after half a second, so a tap still landing from the
		// previous screen cannot close the celebration straight away.
		Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ =>
		{
			Btn_Click.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
		}).AddTo(gameObject);
	}

	// Token: 0x06000698 RID: 1688 RVA: 0x00027373 File Offset: 0x00025573
	public override void CloseModal(Unit a)
	{
		base.CloseModal(a);
		// Disabling the button after closing blocks repeated taps from closing the modal twice.
		Btn_Click.interactable = false;
	}

	// Token: 0x04000325 RID: 805
	public Image Img_Icon;

	// Token: 0x04000326 RID: 806
	public Button Btn_Click;

	// Token: 0x04000327 RID: 807
	public TextMeshProUGUI Txt_Message;

	// Token: 0x04000328 RID: 808
	[Inject]
	private AdComm.IconService iconService;
}
