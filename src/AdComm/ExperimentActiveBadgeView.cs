/*
 * Shows a badge with a radial fill for a timed experiment whose rewards include a given resource,
 * and hides it when nothing matches or time runs out. InitView drops earlier subscriptions and
 * hides the object. It then tracks existing matching experiments and watches the experiment map
 * for new ones. Only one experiment is tracked at a time, because each TrackExperiment disposes
 * the previous timer subscription, so the last match wins. Injection happens in Awake, so callers
 * can use InitView before Start.
 */
using System;
using Adic;
using UniRx;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class ExperimentActiveBadgeView : MonoBehaviour
    {
        [Inject]
        public ExperimentRunnerService experimentService;

        public Image Img_Mask;

        public string Resource = string.Empty;

        /// <summary>
        /// Start as Disposable.Empty so the first InitView or OnDestroy can dispose them without a
        /// null check.
        /// </summary>
        private IDisposable serviceDisposable = Disposable.Empty;
        private IDisposable experimentDisposable = Disposable.Empty;

        private void Awake()
        {
            this.Inject();
        }

        private void Start()
        {
            if (!string.IsNullOrEmpty(this.Resource))
            {
                this.InitView(Resources.Get(this.Resource));
            }
        }

        private void OnDestroy()
        {
            serviceDisposable.Dispose();
            experimentDisposable.Dispose();
        }

        public void InitView(string resource)
        {
            InitView(Resources.Get(resource));
        }

        public void InitView(Resources.ResourceModel resource)
        {
            serviceDisposable.Dispose();
            experimentDisposable.Dispose();

            // Stays hidden until a tracked experiment reports time remaining.
            gameObject.SetActive(false);

            foreach (var experiment in experimentService.TimedExperimentsMap.Values)
            {
                foreach (var experimentReward in experiment.Rewards)
                {
                    if (experimentReward.Resources.Contains(resource))
                    {
                        TrackExperiment(experiment);
                    }
                }
            }

            serviceDisposable = experimentService.TimedExperimentsMap
                .ObserveAdd()
                .Select(exp => exp.Value)
                .Where(e => e.Rewards.SelectMany(v => v.Resources).Contains(resource))
                .Subscribe(TrackExperiment);
        }

        private void TrackExperiment(ExperimentModel experiment)
        {
            experimentDisposable.Dispose();
            experimentDisposable = experiment.TimeRemaining.Subscribe(x =>
            {
                // Fill is the remaining time over lifetime times active count; for example, 30
                // remaining with lifetime 60 and count 2 gives 0.25.
                Img_Mask.fillAmount = x / (experiment.Lifetime * experiment.ActiveCount);
                // Deactivating the object does not end this subscription, so the badge reappears
                // if time remaining rises above zero.
                gameObject.SetActive(x > 0);
            });
        }
    }
}
