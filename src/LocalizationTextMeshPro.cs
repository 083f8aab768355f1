/*
 * Keeps a TextMeshPro text showing the translation of its token. The text is set once on Awake and
 * again whenever the first localization change stream fires, and the subscription is disposed on
 * destroy.
 */
using System;
using UniRx;

public class LocalizationTextMeshPro : LocalizationBase<TMPro.TMP_Text>
{
	private void Awake()
	{
		OnLanguageChanged(AdComm.LocalizationService.Instance);
		disposable = AdComm.LocalizationService.Instance.LocalizationChangedFirst.Subscribe(OnLanguageChanged);
	}

	private void OnLanguageChanged(AdComm.LocalizationService service)
	{
		component.text = service.TranslateToken(token);
	}

	public override bool AllowDuplicates()
	{
		return false;
	}

	private void OnDestroy()
	{
		disposable.Dispose();
	}

	private IDisposable disposable = UniRx.Disposable.Empty;
}
