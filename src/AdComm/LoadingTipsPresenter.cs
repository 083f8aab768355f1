/*
 * Translates every tip token once at start. Every three seconds it shows the current tip and
 * advances the index, wrapping to zero after the last. The first tip appears only on the first
 * three-second tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;

namespace AdComm
{
	public class LoadingTipsPresenter : MonoBehaviour
	{
		private void Start()
		{
			List<string> hints = new List<string>();
			foreach (string tipId in this.LocalizationIds)
			{
				hints.Add(LocalizationService.Instance.TranslateToken(tipId));
			}
			int tipIndex = UnityEngine.Random.Range(0, this.LocalizationIds.Count - 1);
			Observable.Interval(TimeSpan.FromSeconds(3.0)).Subscribe(delegate(long _)
			{
				this.Txt_Tips.text = hints[tipIndex];
				tipIndex = ++tipIndex % this.LocalizationIds.Count<string>();
			}).AddTo(this.gameObject);
		}

		public TextMeshProUGUI Txt_Tips;

		public List<string> LocalizationIds = new List<string>();
	}
}
