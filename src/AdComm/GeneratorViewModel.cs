/*
 * Binds one GeneratorModel to a view. It works out how many units the current buy modifier lets
 * the player buy, clears the New unlock flag once the view is visible, and follows the generator's
 * chain of unclaimed unlocks to report progress. WireData must be called with a generator before
 * OnBuy or OnPriceCheck. Subscriptions sit in three holders: disposables, which WireData resets;
 * UnlockDisposables, which is swapped each time the current unlock changes; and
 * qtyChangedDisposable, which is replaced on each buy-modifier change.
 */
using System;
using System.Linq;
using Adic;
using Platforms.Logger;
using UniRx;

namespace AdComm {
    /// <summary>
    /// Connects Generator Data to a rendered window
    /// </summary>
    public class GeneratorViewModel : IDisposable {
        public GeneratorModel Generator;
        /// <summary>
        /// Assigned from outside. While it is null, the unlock animation filter lets nothing
        /// through.
        /// </summary>
        public IObservable<bool> IsVisable;

        [Inject] public GameModel Model;
        [Inject] public UnlockGalleryItemViewModel UnlockViewModel;

        public readonly ReplaySubject<GeneratorModel> DataWired = new ReplaySubject<GeneratorModel>(1);

        private readonly CompositeDisposable disposables = new CompositeDisposable();
        private CompositeDisposable UnlockDisposables = new CompositeDisposable();

        // Buy Stuff!
        private IDisposable qtyChangedDisposable = Disposable.Empty;
        /// <summary>
        /// Stays 1 for a proportional modifier and becomes the modifier's Qty for a hard one.
        /// </summary>
        public DoubleReactiveProperty MinimumBuyAmount = new DoubleReactiveProperty(1);
        public ReactiveProperty<float> UnlockProgress = new ReactiveProperty<float>();

        public void WireData(GeneratorModel generator) {
            // Clear disposes earlier subscriptions but keeps the collection usable for new ones.
            // qtyChangedDisposable is not touched here and is replaced only when OnBuyQtyChanged
            // runs.
            disposables.Clear();
            Generator = generator;
            if (generator == null) {
                // A null generator is published so the view can react, and no other subscription
                // is made.
                DataWired.OnNext(null);
                return;
            }

            // Buy Quantity
            ReplayBroker.Default.Receive<BuyModifierViewModel.BuyModifierChangedEvent>()
                .Subscribe(evt => {
                    OnBuyQtyChanged(evt.Modifier);
                }).AddTo(disposables);

            DataWired.OnNext(Generator);

            // Unlock Animation
            Generator.Unlocked
                .Where(x => x.Has(UnlockState.New) && IsVisable != null)
                .Take(1)
                .Subscribe(_ => {
                    // Only the first New state is handled, and the flag is cleared the first time
                    // the view reports visible after that.
                    IsVisable.Where(x => x).Take(1).Subscribe(__ => {
                            Generator.Unlocked.Value &= ~UnlockState.New;
                        }
                    ).AddTo(disposables);
                }).AddTo(disposables);

            // Indexing UnlockConditions[0] requires every unlock to have at least one condition.
            // Only unclaimed unlocks that target this generator's resource are kept.
            var generatorUnlock = Model.Unlocks
                .Where(unlock => unlock.UnlockConditions[0].ResourceModel == Generator.ResourceType &&
                                 unlock.State != AwardState.Claimed)
                .ToList();

            UnlockViewModel.WireData(generatorUnlock);
            UnlockViewModel.CurrentUnlock
                .Subscribe(OnCurrentUnlock, OnCurrentUnlockComplete)
                .AddTo(disposables);
        }

        /// <summary>
        /// Each new current unlock drops the previous claim and progress subscriptions. Claiming
        /// this exact unlock advances the unlock view model to the next one.
        /// </summary>
        private void OnCurrentUnlock(UnlockModel unlock) {
            UnlockDisposables.Clear();

            MessageBroker.Default.Receive<UnlockService.ClaimEvent>().Subscribe(evt => {
                if (evt.Unlock == unlock) {
                    UnlockViewModel.OnNextUnlock();
                }
            }).AddTo(UnlockDisposables);

            UnlockViewModel.CurrentUnlockProgress
                .Subscribe(progress => { UnlockProgress.Value = progress; })
                .AddTo(UnlockDisposables);
        }

        private void OnCurrentUnlockComplete() {
            UnlockDisposables.Clear();
            // When the unlock chain completes, the progress value returns to 0.
            UnlockProgress.Value = 0;
        }

        public void OnDisable() {
            // The New flag is cleared on disable so the generator is not flagged new the next time
            // it is shown.
            if (Generator != null && Generator.Unlocked.Value.Has(UnlockState.New)) {
                Generator.Unlocked.Value &= ~UnlockState.New;
            }

            // Clear rather than Dispose, so a later WireData can add subscriptions again.
            disposables.Clear();
            UnlockDisposables.Clear();
            qtyChangedDisposable.Dispose();
        }

        //we want to dispose all observers when the view is destroyed
        public void Dispose() {
            disposables.Dispose();
            UnlockDisposables.Dispose();
            qtyChangedDisposable.Dispose();
        }

        //Buy Qty
        private void OnBuyQtyChanged(BuyModifier modifier) {
            // The previous cost subscription is dropped before streams for the new modifier are
            // built.
            qtyChangedDisposable.Dispose();

            //update buy qty
            MinimumBuyAmount.Value = !modifier.Hard ? 1 : modifier.Qty;

            IObservable<double>[] costStreams = new IObservable<double>[Generator.Cost.Length];
            for (int i = 0; i < Generator.Cost.Length; i++) {
                // Copying to a local makes each lambda keep its own cost entry; capturing i would
                // read the final loop value. Each stream gives how many units that one resource
                // pays for, so 250 held against a cost of 100 gives 2.
                var realCost = Generator.Cost[i];
                costStreams[i] =
                    Model.Resources[realCost.Resource]
                        .Select(v => Math.Floor(v / realCost.Qty));
            }

            // CombineLatest emits only after every cost stream has emitted. The minimum across
            // costs is the count that is affordable, so counts of 2 and 5 give 2.
            var maxBuyStream =
                Observable.CombineLatest(costStreams)
                    .Select(list => {
                        var min = list[0];

                        for (int i = 1; i < list.Count; i++) {
                            min = Math.Min(min, list[i]);
                        }

                        return min;
                    });

            if (modifier.Hard) {
                qtyChangedDisposable = maxBuyStream
                    .Subscribe(v => {
                        // A hard modifier buys exactly Qty or nothing: with Qty 10, an affordable
                        // 7 gives 0.
                        Generator.QtyToPurchase.Value = v >= modifier.Qty ? modifier.Qty : 0;
                    });
                return;
            }

            qtyChangedDisposable = maxBuyStream
                .Subscribe(v => {
                    // Here Qty acts as a fraction of the affordable count: 7 with Qty 0.25 floors
                    // 1.75 to 1. For 3 with Qty 0.25, 0.75 floors to 0 and is raised to 1, because
                    // one unit is affordable.
                    var buy = Math.Floor(v * modifier.Qty);
                    if (buy == 0 && v >= 1)
                        buy = 1;

                    Generator.QtyToPurchase.Value = buy;
                });
        }

        public struct GeneratorBuyEvent {
            public GeneratorModel Generator;

            public double Qty;

            public GeneratorBuyEvent(GeneratorModel generator, double qty) {
                Generator = generator;
                Qty = qty;
            }
        }

        public void OnBuy(double purchaseQty) {
            foreach (var costData in Generator.RealCost) {
                // Uses RealCost, not Cost, so 3 units at a per-unit cost of 4 take 12 from that
                // resource.
                Model.Resources[costData.Resource].Value -= costData.Qty * purchaseQty;
            }

            Model.Resources[Generator.ResourceType].Value += purchaseQty;
            ReplayBroker.Default.Publish(new GeneratorBuyEvent(Generator, purchaseQty));
        }

        // Price Check
        public struct PriceCheckEvent {
            public string Name;
            /// <summary>
            /// Carries the live QtyToPurchase property, so receivers see later quantity changes.
            /// </summary>
            public IObservable<double> QtyStream;
            public GeneratorData.CostData[] Cost;
            public GeneratorModel Generator;
        }


        public void OnPriceCheck() {
            ReplayBroker.Default.Publish(new PriceCheckEvent {
                Name = Generator.Name,
                Generator = Generator,
                QtyStream = Generator.QtyToPurchase,
                Cost = Generator.RealCost,
            });
        }
    }
}
