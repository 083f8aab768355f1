/*
 * Fills the generator panel for whichever resource group is selected. On each currency-changed
 * event it returns the pooled standard views, binds the group's first non-manual generator to the
 * fixed primary view and binds the rest to views taken from the pool. It also drives a sidebar
 * animator from the second generator's lock state. It keeps one condition monitor, which is
 * replaced on every group change and disposed on destroy.
 */
using System;
using System.Linq;
using Adic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class GeneratorCollectionPresenter : MonoBehaviour
    {
        public Transform StandardContainer;
        public GeneratorView PrimaryGenerator;
        public GameObject StandardPrefab;
        public Animator SidebarAnimator;
        public ScrollRect ScrollRect;

        public Vector3 Scale = Vector3.one;

        [Inject] private GameModel model;
        [Inject] private IConditionService conditionService;

        private PrefabObjectPool<GeneratorView> StandardGeneratorViewPool;
        private IDisposable sidebarAnimatorMonitor = Disposable.Empty;

        private void Awake()
        {
            // Removes every child placed under the container before any pooled views are added.
            StandardContainer.DestroyChildrenImmediate();
        }

        private void Start()
        {
            this.Inject();
            // The release callback hides a view, unbinds its generator, detaches it and resets its
            // scale, so a pooled view holds no data from the previous group.
            StandardGeneratorViewPool = new PrefabObjectPool<GeneratorView>(StandardPrefab, null, view =>
            {
                view.gameObject.SetActive(false);
                view.ViewModel.WireData(null);
                view.transform.SetParent(null);
                view.transform.localScale = Scale;
            });

            ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>()
                .Subscribe(evt => OnCurrencyChanged(evt.ResourceGroup))
                .AddTo(gameObject);
        }

        private void OnDestroy()
        {
            sidebarAnimatorMonitor.Dispose();
        }

        private void OnCurrencyChanged(string resourceGroup)
        {
            // Walks backwards because releasing detaches the child, which shrinks childCount and
            // would shift later indices.
            for (var i = StandardContainer.childCount - 1; i >= 0; i--)
            {
                var gen = StandardContainer.GetChild(i).GetComponent<GeneratorView>();
                if (gen != null) StandardGeneratorViewPool.Release(gen);
            }

            // Whatever is still parented after the release loop, such as children without a
            // GeneratorView, is destroyed.
            StandardContainer.DestroyChildren();

            var generators = model.Generators.Where(i => i.ResourceType.Group == resourceGroup && i.GeneratorType != GeneratorData.Type.Manual).ToArray();

            // The group needs at least one non-manual generator. Example: four matching generators
            // put the first on PrimaryGenerator and take three views from the pool.
            PrimaryGenerator.ViewModel.WireData(generators[0]);

            for (var i = 1; i < generators.Length; i++)
            {
                var genView = StandardGeneratorViewPool.Get();
                ConfigureView(genView.transform, StandardContainer);
                genView.ViewModel.WireData(generators[i]);
            }

            // Disposed before any new monitor, so the previous group's condition cannot fire the
            // Unlocking trigger.
            sidebarAnimatorMonitor.Dispose();
            if(generators.Length > 1 && SidebarAnimator != null)
            {
                var secondGenerator = generators[1];

                if (secondGenerator.Unlocked.Value.Has(UnlockState.Unlocked))
                {
                    SidebarAnimator.SetTrigger("Unlocked");
                }
                else
                {
                    SidebarAnimator.SetTrigger("Locked");
                    // Every emission of the condition stream fires Unlocking.
                    sidebarAnimatorMonitor = conditionService.MonitorCondition(secondGenerator.UnlockCondition)
                        .Subscribe(_ => SidebarAnimator.SetTrigger("Unlocking"));
                }
            }
        }

        private void ConfigureView(Transform trans, Transform targetParent)
        {
            trans.gameObject.SetActive(true);
            trans.SetParent(targetParent);
            trans.localScale = Scale;

            var rectTrans = trans.GetComponent<RectTransform>();
            // Anchors each view to its parent's top-left corner at zero offset.
            rectTrans.anchorMin = new Vector2(0, 1);
            rectTrans.anchorMax = rectTrans.anchorMin;
            rectTrans.anchoredPosition = Vector2.zero;
        }
    }
}
