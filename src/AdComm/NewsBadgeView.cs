/*
 * Sets its inherited badge value to the number of unseen news items each time the news last-viewed
 * timestamp changes.
 */
using System;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;

namespace AdComm {
    public class NewsBadgeView : NumberBadgeView
    {
        [Inject]
        private NewsService newsService;

        private void Start()
        {
            this.Inject();

            newsService.LastViewedTimeStamp.Subscribe(_ => UpdateCount())
                                            .AddTo(gameObject);
        }

        private void UpdateCount()
        {
			Value.Value = newsService.GetNewNewsCount();
        }
	}
}
