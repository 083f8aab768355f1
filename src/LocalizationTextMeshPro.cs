using System;
using UniRx;

public class LocalizationTextMeshPro : LocalizationBase<TMPro.TMP_Text>
{
	// Token: 0x06000032 RID: 50 RVA: 0x00002ACC File Offset: 0x00000CCC
	private void Awake()
	{
		// Applies the current table at once, so a label created after SetLanguage has run is not
		// left blank until the next change.
		OnLanguageChanged(AdComm.LocalizationService.Instance);
		// The subscription is kept so OnDestroy can end it; the service is a long-lived singleton
		// and would otherwise keep calling into a destroyed label.
		disposable = AdComm.LocalizationService.Instance.LocalizationChangedFirst.Subscribe(OnLanguageChanged);
	}

	// Token: 0x06000033 RID: 51 RVA: 0x00002AF0 File Offset: 0x00000CF0
	private void OnLanguageChanged(AdComm.LocalizationService service)
	{
		component.text = service.TranslateToken(token);
	}

	// Token: 0x06000034 RID: 52 RVA: 0x00002B09 File Offset: 0x00000D09
	public override bool AllowDuplicates()
	{
		return false;
	}

	// Token: 0x06000035 RID: 53 RVA: 0x00002B19 File Offset: 0x00000D19
	private void OnDestroy()
	{
		disposable.Dispose();
	}

	// Token: 0x04000026 RID: 38
	private IDisposable disposable = UniRx.Disposable.Empty;
}
