/*
 * Reports each generator unlock received from ReplayBroker as an "economy_transactions" milestone
 * event. The class name is the offer context, and the summary is the generator's name followed by
 * "unlocked". The subscription ends when the service's Disposables are disposed.
 */
using UniRx;
using System.Collections.Generic;
using System;
using Platforms;

namespace AdComm.Analytic.Kongregate
{
	public class GeneratorUnlocked: IKongregateAnalyticExtension
	{
		const string KEY = "economy_transactions";

		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			ReplayBroker.Default.Receive<GeneratorRunnerService.GeneratorUnlockEvent>()
				.Subscribe(OnGeneratorUnlocked)
				.AddTo(this.service.Disposables);
		}

		void OnGeneratorUnlocked(GeneratorRunnerService.GeneratorUnlockEvent evt)
		{
			var obj = new Dictionary<string, object>
			{
				{ "type", "Milestone" },
				{ "context_of_offer", GetType().Name },
				{ "resources_summary", $"{evt.Generator.Name} unlocked" }
			};
			
			service.SendEvent(KEY, obj);
		}
	}
}
