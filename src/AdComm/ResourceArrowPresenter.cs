/*
 * Shows a pointing arrow when the player has fewer than ten of the manual resource for the current
 * resource group and no tutorial is running. Each group change replaces the single tracked
 * subscription, and OnDestroy disposes the last one.
 */
using System;
using System.Linq;
using Adic;
using static AdComm.Resources;
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class ResourceArrowPresenter : MonoBehaviour
    {
        [Inject] private GameModel model;
        [Inject] public GameController Game;
        public FTUEController FTUEController;

        public Animator ArrowAnimator;

        private GeneratorModel[] manualGenerators;

        private IDisposable disposable = Disposable.Empty;

        private ResourceModel resource;
        private const int RESOURCE_THRESHOLD = 10;

        private void Start()
        {
            MonoInjectionExtension.Inject(this);
            
            // Cached once; only manual generators are considered when mapping a group to its
            // resource.
            manualGenerators = model.Generators
                .Where(v => v.GeneratorType == GeneratorData.Type.Manual)
                .ToArray();
            
            Game.CurrentResourceGroup.Subscribe(OnResourceChanged).AddTo(gameObject);
        }

        private void OnDestroy() {
            disposable.Dispose();
        }

        void OnResourceChanged(string resourceGroup)
        {
            // Empty on the first call, so disposing does nothing then.
            disposable.Dispose();

            // Takes the first manual generator whose output belongs to the group; First throws if
            // none does.
            resource = manualGenerators.First(i => i.Generate.Resource.Group == resourceGroup).ResourceType;
            
            disposable = model.Resources[resource]
                .Select(x => x < RESOURCE_THRESHOLD)
                .DistinctUntilChanged()
                .CombineLatest(
                    FTUEController.RunningTutorial.Select(x => x == null), 
                    (l, r) => l && r)
                .Subscribe(CheckToDisplayArrow);
        }

        private void CheckToDisplayArrow(bool shouldShow)
        {
            ArrowAnimator.gameObject.SetActive(shouldShow);
            
            if (shouldShow)
            {
                ArrowAnimator.SetTrigger("Top");
            }
        }
    }
}
