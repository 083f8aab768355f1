/*
 * Drives a price-tag panel for one generator at a time. Each price-check event from the replay
 * broker rebuilds the cost rows, heading and buy state, and buy-modifier events change the
 * fallback quantity used in the cost math. Per-check subscriptions live in qtyDisposables and are
 * cleared on each new check, while the two broker subscriptions live in disposables until Dispose.
 * The panel reads its outputs through the public subjects and reactive properties, and OnClickBuy
 * and OnClose assume a price check has already arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using Adic.Container;
using static AdComm.Resources;
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class PriceTagPresenter : IDisposable
    {
        [Inject]
        protected GameModel model;
        [Inject]
        protected IInjectionContainer injectionContainer;

        /// <summary>
        /// Used in place of the quantity when the stream reports zero or less. It is 1 by default,
        /// or the modifier's quantity when the buy modifier is hard.
        /// </summary>
        public double minimumBuyAmount = 1;

        public Subject<List<CostItemModel>> OnNewCost = new Subject<List<CostItemModel>>();
        public StringReactiveProperty Heading = new StringReactiveProperty();
        /// <summary>
        /// Replays the latest resource to late subscribers, so a panel opened after the check still
        /// gets it.
        /// </summary>
        public ReplaySubject<ResourceModel> ItemResource = new ReplaySubject<ResourceModel>(1);
        public BoolReactiveProperty CanBuy = new BoolReactiveProperty();
        public DoubleReactiveProperty BuyQty = new DoubleReactiveProperty();
        public Subject<Unit> ClosePriceTag = new Subject<Unit>();

        private GeneratorViewModel generatorViewModel;

        private CompositeDisposable qtyDisposables = new CompositeDisposable();
        private readonly CompositeDisposable disposables = new CompositeDisposable();

        [Inject]
        void WireBrokers()
        {
            ReplayBroker.Default.Receive<GeneratorViewModel.PriceCheckEvent>()
                .Subscribe(OnPriceCheck)
                .AddTo(disposables);

            ReplayBroker.Default.Receive<BuyModifierViewModel.BuyModifierChangedEvent>()
                .Subscribe(evt => OnBuyQtyChanged(evt.Modifier))
                .AddTo(disposables);
        }

        void OnDestroy()
        {
            qtyDisposables.Dispose();
        }

        void OnPriceCheck(GeneratorViewModel.PriceCheckEvent evt)
        {
            // Clear disposes the previous check's subscriptions but leaves the collection usable
            // for the new ones added below.
            qtyDisposables.Clear();

            evt.QtyStream.Subscribe(qty =>
            {
                // A quantity of 0 still shows as 1 in the heading.
                var safeQty = Math.Max(1, qty);
                var qtyString = NumberFormat.Convert(safeQty);
                Heading.Value = $"{qtyString} {evt.Generator.ResourceType.ToString(safeQty)}";
            }).AddTo(qtyDisposables);

            ItemResource.OnNext(evt.Generator.ResourceType);

            var outputCost = new List<CostItemModel>();

            foreach (var costData in evt.Cost)
            {
                var res = costData.Resource;
                var cost = costData.Qty;

                var costItemModel = new CostItemModel();
                costItemModel.Resource = res;
                costItemModel.Quantity.Value = cost;

                // Each row's cost is quantity times unit cost; for example, quantity 0 with
                // minimumBuyAmount 1 and unit cost 5 gives 5. CombineLatest waits for both the
                // quantity and the owned amount before the first update.
                evt.QtyStream.Select(v => (v > 0 ? v : minimumBuyAmount) * cost)
                    .CombineLatest(model.Resources[res], (l, r) => new UniRx.Tuple<double, double>(l, r) )
                    .Subscribe(tpl =>
                    {
                        costItemModel.Quantity.Value = tpl.Item1;
                        // Ratio of cost to amount owned. A cost of 200 against 100 owned is 2,
                        // red; 50 against 100 is 0.5, gold; 10 against 100 is 0.1, green. Zero
                        // owned with a positive cost gives infinity, which is red.
                        var division = tpl.Item1 / tpl.Item2;
                        costItemModel.Color.Value = division > 1
                            ? AdCommColors.RedText
                            : division >= 0.25 ? AdCommColors.GoldText : AdCommColors.GreenText;
                        costItemModel.QuantityAfterPurchase.Value = tpl.Item2 - tpl.Item1;
                    })
                    .AddTo(qtyDisposables);

                outputCost.Add(costItemModel);
            }

            // The old generator is released before the new one is flagged, so checking the same
            // generator twice leaves its flag true.
            if (generatorViewModel != null)
            {
                generatorViewModel.Generator.IsPriceChecking.Value = false;
                generatorViewModel.Dispose();
            }

            var generator = evt.Generator;
            generator.IsPriceChecking.Value = true;

            generatorViewModel = injectionContainer.Resolve<GeneratorViewModel>();
            generatorViewModel.WireData(evt.Generator);

            generator.QtyToPurchase.Subscribe((qty) =>
            {
                BuyQty.Value = qty;
            }).AddTo(qtyDisposables);

            generator.QtyToPurchase.Subscribe(v => CanBuy.Value = v > 0)
                .AddTo(qtyDisposables);

            OnNewCost.OnNext(outputCost);
        }

        public void OnClickBuy()
        {
            generatorViewModel.OnBuy(generatorViewModel.Generator.QtyToPurchase.Value);
        }

        void OnBuyQtyChanged(BuyModifier modifier)
        {
            minimumBuyAmount = modifier.Hard ? modifier.Qty : 1;

            if (generatorViewModel != null)
            {
                // Re-emits the unchanged value so every subscriber to QtyToPurchase, including the
                // ones feeding BuyQty and CanBuy, runs again.
                generatorViewModel.Generator.QtyToPurchase.SetValueAndForceNotify(generatorViewModel.Generator.QtyToPurchase.Value);
            }
        }

        public void OnClose()
        {
            generatorViewModel.Generator.IsPriceChecking.Value = false;
            ClosePriceTag.OnNext(Unit.Default);
        }

        public void Dispose()
        {
            disposables.Dispose();
            qtyDisposables.Dispose();
        }
    }
}
