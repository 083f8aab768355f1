/*
 * Celebration modal for one resource type, passed as a single string argument. It shows that
 * type's small icon and a translated message naming the resource, then closes on click.
 */
using System;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class IndustryCelebrationModal : ModalBase
{
	public override void Init(params object[] args)
	{
		base.Init(args);
		if (args.Length != 1)
		{
			Debug.LogError("Incorrect args for Industry Celebration Modal");
			CloseModal(Unit.Default);
			return;
		}

		var type = (args[0] as string).ToLower();
		Img_Icon.sprite = iconService.SmallIcon(type);
		Txt_Message.text = string.Format(Translate("industrycelebration.content.txt_title"), Translate(string.Format("resource.{0}.singular", type)));
		// The click handler is attached half a second after Init, so a click in that window does
		// not close the modal.
		Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ =>
		{
			Btn_Click.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
		}).AddTo(gameObject);
	}

	public override void CloseModal(Unit a)
	{
		base.CloseModal(a);
		Btn_Click.interactable = false;
	}

	public Image Img_Icon;

	public Button Btn_Click;

	public TextMeshProUGUI Txt_Message;

	[Inject]
	private AdComm.IconService iconService;
}
