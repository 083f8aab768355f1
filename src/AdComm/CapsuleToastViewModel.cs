/*
 * Fills a capsule toast's header and button text in singular or plural form from a capsule count.
 * Its call-to-action loads a capsule window prefab from Resources and opens it through the
 * navigation service.
 */
using Adic;
using UniRx;
using UnityEngine;

namespace AdComm
{
	public class CapsuleToastViewModel : ToastViewModel
	{
		private const string defaultHeader = "New Capsule";
		private const string defaultPluralHeader = "{0} New Capsules";
		private const string defaultButtonText = "Claim Capsule{0}";

		[Inject]
		private ICapsuleDropService crateDropService;

		[Inject]
		private IconService iconService;

		[Inject]
		private NavigationService navService;

		private readonly ReactiveProperty<int> count = new ReactiveProperty<int>();

		public override string StandardButtonKey { get { return "Standard Blue Button"; } }
		public override string CircleButtonKey { get { return "Circle Blue Button"; } }

		public CapsuleToastViewModel()
		{
		}

		public override void Init()
		{
		}

		protected override void UpdateView()
		{
			Header.Value = count.Value <= 1 ? defaultHeader : string.Format(defaultPluralHeader, count);
			// A count of 1 or less gives an empty suffix and "Claim Capsule"; a count of 3 gives
			// "s" and "Claim Capsules".
			ButtonCopy.Value = string.Format(defaultButtonText, count.Value <= 1 ? string.Empty : "s");
		}

		public override void OnCtaActionClicked()
		{
			var prefab = UnityEngine.Resources.Load<GameObject>("Prefabs/Windows/Capsules Mobile");
			// If the prefab is not found, no window opens and the click has no effect.
			if (null != prefab)
			{
				navService.CreateWindow(prefab);
			}
		}
	}
}
