/*
 * Turns generator unlock events into toast items, skipping the comrade generator, and keeps each
 * item only while its generator still carries the New unlock flag. For manual generators that flag
 * is cleared on the first currency change in the generator's resource group, which removes the
 * item. A prestige event clears every item. Each change in the item count updates readiness, the
 * icon taken from the first item, and the header and button text. The header token is shared
 * state: the latest unlock sets it, and UpdateView reads it.
 */
using System.Linq;
using Adic;
using UniRx;
using UniRx.Triggers;

namespace AdComm
{
	public class GeneratorToastViewModel : ToastViewModel
	{
		private const string defaultHeaderId = "GeneratorToastHeader";
		private const string defaultButtonCopyId = "GeneratortToastButtonCopy";

		private string headerId = string.Empty;

		[Inject]
		private IconService iconService;

		public override string StandardButtonKey { get { return "Standard Green Button"; } }
		public override string CircleButtonKey { get { return "Circle Green Button"; } }

		public GeneratorToastViewModel()
		{
		}

		public override void Init()
		{
			ReplayBroker.Default.Receive<GeneratorRunnerService.GeneratorUnlockEvent>()
				.Where(x => x.Generator.ResourceType.Id != "comradegenerator")
				.Select(ev => ev.Generator)
				.Subscribe(OnGeneratorUnlocked)
				.AddTo(disposables);

			MessageBroker.Default.Receive<PrestigeEvent>()
				.Subscribe(_ => { Items.Clear(); })
				.AddTo(disposables);

			Items.ObserveCountChanged()
				.Subscribe(x =>
				{
					// When the list empties, only readiness drops; the icon and text keep their
					// last values.
					IsReady.Value = (x > 0);
					if (x > 0)
					{
						// Items[0] is the oldest item still listed, so the icon does not follow
						// newer unlocks.
						Icon.Value = Items[0].Icon;
						UpdateView();
					}
				})
				.AddTo(disposables);
		}

		public override void OnToastClicked()
		{
			// Hides the toast without clearing items, unlike the call-to-action.
			IsReady.Value = false;
		}

		public override void OnCtaActionClicked()
		{
			Items.Clear();
		}

		protected override void UpdateView()
		{
			Header.Value = Translate(headerId);
			ButtonCopy.Value = Translate(defaultButtonCopyId);
		}

		private void OnGeneratorUnlocked(GeneratorModel generator)
		{
			var displayType = generator.GeneratorType == GeneratorData.Type.Manual ? Translate("Big Button") : generator.ResourceType.Singular;
			// This overwrites the token on every unlock, so the header follows the latest
			// generator, even one that adds no item.
			headerId = generator.GeneratorType == GeneratorData.Type.Manual ? "New Industry" : defaultHeaderId;

			// Only a generator whose flags still include New gets an item; one already seen adds
			// nothing.
			if ((generator.Unlocked.Value & UnlockState.New) == UnlockState.New)
			{
				var itemData = new ToastItemData
				{
					Header = generator.ResourceType.Singular,
					Body = string.Format(Translate("{0} produces {1}"), displayType, generator.Generate.Resource.Plural),
					Value = string.Empty,
					Icon = iconService.SmallIcon(generator.ResourceType.Id),
					Generator = generator.ResourceType.Id
				};
				Items.Add(itemData);

				// A one-shot watch removes this exact item the first time the New bit is gone from
				// the generator's flags.
				generator.Unlocked
						 .Where(x => (x & UnlockState.New) != UnlockState.New)
						 .Take(1)
						 .Subscribe(_ => { Items.Remove(itemData); })
						 .AddTo(disposables);
			}

			if (generator.GeneratorType == GeneratorData.Type.Manual)
				ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>()
					.Where(x => x.ResourceGroup == generator.ResourceType.Group)
					.Take(1)
					.Subscribe(_ => { generator.Unlocked.Value &=~ UnlockState.New; })
					.AddTo(disposables);
		}

		private string Translate(string token)
		{
			return LocalizationService.Instance.TranslateToken(token);
		}
	}
}
