/*
 * Sends a milestone event each time the total comrades earned reaches a new power of ten. The next
 * exponent to report is stored in the model's Flags under FLAG_KEY, so milestones already sent are
 * not repeated after a reload. It starts at 5, which is 100,000 comrades. The stat is sampled
 * every 10 seconds, so only the latest value in each window is checked.
 */
using UniRx;
using System.Collections.Generic;
using System;

namespace AdComm.Analytic.Kongregate
{
	public class ComradeMilestone: IKongregateAnalyticExtension
	{
		const string KEY = "economy_transactions";
		const int SAMPLE_RATE_SECONDS = 10;
		const byte STARTING_VALUE = 5;
		const byte ANALYTIC_CUTOFF = 255;
		const string FLAG_KEY = "Kongralitic-ComMile";

		KongregateAnalyticService service;

		byte nextReport;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			nextReport = service.Model.Flags.TryGetValue<string, byte>(FLAG_KEY, STARTING_VALUE);

			// A stored value of 255 is the cutoff, and no subscription is made. TakeWhile ends the
			// stream once nextReport reaches it.
			if(nextReport < ANALYTIC_CUTOFF)
			{
				service.Model.Stats["Generator.Comrade.Earned.Total"]
					.Sample(TimeSpan.FromSeconds(SAMPLE_RATE_SECONDS))
					.TakeWhile(v => nextReport < ANALYTIC_CUTOFF)
					.Where(v => Math.Floor(Math.Log10(v)) >= nextReport)
					.Subscribe(OnComradeMilestone)
					.AddTo(this.service.Disposables);
			}
		}

		void OnComradeMilestone(double qty)
		{
			var exponent = Math.Floor(Math.Log10(qty));

			var obj = new Dictionary<string, object>
			{
				{ "type", "Milestone" },
				{ "context_of_offer", GetType().Name },
				{ "resources_summary", $"1e{exponent} comrades" }
			};

			// Example: a sample of 3,400,000 gives exponent 6, so "1e6 comrades" is sent and 7 is
			// stored. A jump past several powers reports only the highest. Zero never reaches this
			// method, because its log is negative infinity.
			service.Model.Flags[FLAG_KEY] = nextReport = (byte)Math.Min(exponent + 1, ANALYTIC_CUTOFF);

			service.SendEvent(KEY, obj);
		}
	}
}
