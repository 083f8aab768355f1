/*
 * Derives each experiment's Unlocked and CanAfford flags from game state and keeps a count of
 * affordable Industry experiments. WireExperiments needs the injected GameModel, and every
 * subscription lives until Dispose.
 */
using System;
using System.Collections.Generic;
using UniRx;
using System.Linq;
using Adic;
using AdComm;

public class ExperimentAvailabilityService : IDisposable
{
	[Inject] GameModel gameModel;

	readonly CompositeDisposable disposables = new CompositeDisposable();

	public readonly ReactiveProperty<int> AffordableExperimentsCount = new IntReactiveProperty (0);

	public ExperimentAvailabilityService()
	{
		
	}


	public void WireExperiments( List<ExperimentModel> experiments )
	{
		experiments.ForEach( WireExperiment );
	}

	public void Dispose()
	{
		disposables.Dispose ();
	}

	void WireExperiment(ExperimentModel experiment)
	{
		GeneratorModel generator;
		if (experiment.Type == ExperimentModel.EType.Industry)
		{
			// Industry experiments follow their generator's Unlocked flag; other types are
			// unlocked at once.
			generator = gameModel.GeneratorMap[AdComm.Resources.Get (experiment.UnlockGenerator)];
			generator.Unlocked.Select (x => x.Has (AdComm.UnlockState.Unlocked)).SubscribeToProperty (experiment.Unlocked).AddTo (disposables);
		}
		else
		{
			experiment.Unlocked.Value = true;
		}

		experiment.CanAfford.Subscribe(_ => UpdateCount()).AddTo (disposables);

		var resource = AdComm.Resources.GetByCurrency( experiment.Currency );
		gameModel.Resources[resource]
			.CombineLatest( experiment.Unlocked, experiment.Active, ( value, unlocked, active ) =>
			{
				// Affordable when unlocked, when the balance reaches Cost, and when the experiment
				// is inactive or multi-purchase.
				return unlocked && value >= experiment.Cost && (!active || (active && experiment.MultiPurchase == true));
			} ).SubscribeToProperty( experiment.CanAfford ).AddTo( disposables );
	}

	void UpdateCount()
	{
		// Counts every experiment in GameModel, not only those passed in, and only the Industry
		// ones.
		AffordableExperimentsCount.Value = gameModel.Experiments.Count( x => x.Type == ExperimentModel.EType.Industry && x.CanAfford.Value == true );
	}
}
