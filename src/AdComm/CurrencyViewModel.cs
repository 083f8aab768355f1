/*
 * Keeps a CurrencyChangedEvent for one currency's group and republishes it on ReplayBroker each
 * time OnCurrencyChanged is called. Wire must run first; otherwise the published event is the
 * struct default, with a null ResourceGroup.
 */
using System;
using Adic;
using UniRx;

namespace AdComm {
	public class CurrencyViewModel : IDisposable {
		[Inject]
		public GameModel Model;
		
		public struct CurrencyChangedEvent
		{
			public string ResourceGroup;

			public CurrencyChangedEvent(string resourceGroup)
			{
				ResourceGroup = resourceGroup;
			}
		}
		
		private CurrencyChangedEvent cachedCurrencyChangedEvent;

		private CompositeDisposable disposables = new CompositeDisposable();
		
		public CurrencyViewModel()
		{
		}
		
		public void Wire(Resources.ResourceModel currency)
		{
			cachedCurrencyChangedEvent = new CurrencyChangedEvent(currency.Group);
		}
		
		public void Dispose()
        {
            disposables.Dispose();
        }
		
		public void OnCurrencyChanged()
		{
			ReplayBroker.Default.Publish(cachedCurrencyChangedEvent);
		}
	}
}
