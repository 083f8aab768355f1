/*
 * Shows how many experiments are affordable on a badge and hides the badge while that count is
 * zero.
 */
using Adic;
using UniRx;
using UnityEngine;
using TMPro;

namespace AdComm
{
	public class ResearchBadgeView : MonoBehaviour
	{
		public TextMeshProUGUI Txt_NumResearch;

		[Inject] private ExperimentAvailabilityService experimentAvailablityService;

		private void Start()
		{
			this.Inject();
			experimentAvailablityService.AffordableExperimentsCount.Subscribe(UpdateCount).AddTo(gameObject);
		}

		private void UpdateCount(int count)
		{
			Txt_NumResearch.text = count.ToString();
			gameObject.SetActive(count > 0);
		}
	}
}
