/*
 * Reports each capsule drop from the message broker as an "economy_transactions" event of type
 * "CapsuleDrop". The class name is the offer context, and the summary is "+1 " followed by the
 * capsule id.
 */
using UniRx;
using System.Collections.Generic;
using System;

namespace AdComm.Analytic.Kongregate
{
	public class CrateDropped: IKongregateAnalyticExtension
	{
		const string KEY = "economy_transactions";

		KongregateAnalyticService service;

		public void WireData(KongregateAnalyticService service)
		{
			this.service = service;

			MessageBroker.Default.Receive<CapsuleDropService.DropEvent>()
				.Subscribe(OnCrateDropEvent)
				.AddTo(this.service.Disposables);
		}

		void OnCrateDropEvent(CapsuleDropService.DropEvent evt)
		{
			var obj = new Dictionary<string, object>
			{
				{ "type", "CapsuleDrop" },
				{ "context_of_offer", GetType().Name },
				{ "resources_summary", $"+1 {evt.CapsuleId}" }
			};
			
			service.SendEvent(KEY, obj);
		}
	}
}
