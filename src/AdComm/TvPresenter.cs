/*
 * Switches the shown TV show to match the currency's resource group. On start, every prefab under
 * Resources "Prefabs/Shows" is instantiated hidden into ShowContainer and given the conditions of
 * the injected TvModel whose Id matches the prefab name. Each currency-changed event from
 * ReplayBroker hides the current show, shows the show mapped to the event's resource group, and
 * flashes the static overlay for 0.25 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace AdComm
{
    public class TvPresenter : MonoBehaviour
    {
        public Transform ShowContainer;
        public MaskableGraphic Static;

        [Inject] private List<TvModel> tvs;

        private GameObject currentShow;

        /// <summary>
        /// Keyed by prefab name with the default case-sensitive comparer, unlike conditionMap,
        /// which ignores case.
        /// </summary>
        private Dictionary<string, GameObject> showMap = new Dictionary<string, GameObject>();

        private IDisposable staticDisposabe = Disposable.Empty;

        private void Start()
        {
            this.Inject();

            // ToDictionary throws if two TvModels share an Id that differs only in case.
            var conditionMap = this.tvs.ToDictionary(show => show.Id, show => show.Conditions, StringComparer.OrdinalIgnoreCase);

            var resourceList = UnityEngine.Resources.LoadAll<GameObject>("Prefabs/Shows");

            foreach (var showPrefab in resourceList)
            {
                var go = Instantiate(showPrefab, this.ShowContainer);
                var rect = go.GetComponent<RectTransform>();
                rect.localScale = Vector3.one;

                // A show prefab with no matching TvModel Id throws here and stops Start.
                var data = conditionMap[showPrefab.name];

                var presenter = go.GetComponent<TvShowPresenter>();
                presenter.WireConditions(data);

                go.SetActive(false);

                this.showMap.Add(showPrefab.name, go);
            }

            // The static overlay is moved to the last sibling so it draws over every show.
            this.Static.transform.SetAsLastSibling();
            this.ShowStatic();

            WireBroker();
        }

        private void WireBroker()
        {
            ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>()
                .Subscribe(evt =>
                {
                    OnCurrencyChange(evt.ResourceGroup);
                }).AddTo(gameObject);
        }

        private void OnCurrencyChange(string resourceGroup)
        {
            this.ShowStatic();

            if (this.currentShow != null)
            {
                currentShow.SetActive(false);
            }

            try
            {
                // On a missing key, currentShow still points at the previous show, which was
                // hidden above, so no show stays visible.
                currentShow = this.showMap[resourceGroup];
                currentShow.SetActive(true);
            }
            catch (KeyNotFoundException)
            {
                Debug.LogErrorFormat("Unable to find TV Show [{0}], verify it exists in the resources folder.", resourceGroup);
            }
        }

        private void ShowStatic()
        {
            // Disposing the pending timer first means rapid changes restart the 0.25 second static
            // window.
            this.staticDisposabe.Dispose();
            this.Static.enabled = true;
            this.staticDisposabe = Observable.Timer(TimeSpan.FromSeconds(0.25d)).Subscribe(_ => this.Static.enabled = false);
        }
    }
}
