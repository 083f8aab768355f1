/*
 * Reports each researched experiment as an "economy_transactions" purchase event. Its summary
 * shows the cost spent in its currency and the experiment gained.
 */
using UniRx;
using System.Collections.Generic;
using System;

namespace AdComm.Analytic.Kongregate
{
	public class ExperimentResearched: IKongregateAnalyticExtension
	{
		const string KEY = "economy_transactions";

		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
				.Subscribe(OnExperimentResearched)
				.AddTo(this.service.Disposables);
		}

		void OnExperimentResearched(ExperimentItemViewModel.ExperimentResearchedEvent evt)
		{
			var experiment = evt.Experiment;

			// The negated cost goes into hard_currency_change only for currency "GO" and into
			// soft_currency_change only for "SC"; any other currency leaves both at 0. For
			// example, cost 50 in "GO" gives -50 hard and 0 soft.
			var obj = new Dictionary<string, object>
			{
				{ "type", "Purchase" },
				{ "context_of_offer", GetType().Name },
				{ "resources_summary", $"-{experiment.Cost} {evt.Experiment.Currency}, +1 {evt.Experiment.Name}" },
				{ "hard_currency_change", (evt.Experiment.Currency == "GO"? -experiment.Cost : 0) },
				{ "soft_currency_change", (evt.Experiment.Currency == "SC"? -experiment.Cost : 0) }
			};
			
			service.SendEvent(KEY, obj);
		}
	}
}
