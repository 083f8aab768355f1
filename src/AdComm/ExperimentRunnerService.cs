/*
 * Applies and undoes experiment rewards on generators, resources and autoclickers, and counts down
 * timed experiments on each timer tick. WireGenerators and WireResources must run before any
 * experiment is wired, since the reward handlers look up entries in those dictionaries.
 * WireExperiment routes by lifespan to ApplyExperimentBonus, which dispatches each reward by type
 * and registers non-OneTime experiments as active. OnTick shortens timed experiments, calls
 * RemoveExperimentBonus when one reaches zero, and publishes autoclicker completions through
 * MessageBroker. ActiveCount holds the number of stacks and decides whether a removal fully
 * unregisters an experiment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Adic;
using Platforms.Logger;
using UnityEngine;
using UniRx;
using Logger = Platforms.Logger.Logger;

namespace AdComm {
	public class ExperimentRunnerService: IDisposable {
		/// <summary>
		/// Per-experiment autoclicker state: Qty is the stacked count, RealCompletionTime is the
		/// reward value divided by Qty, and TimeBeforeNextClick counts down to the next completion.
		/// </summary>
		public class AutoclickerExperimentContainer {
			public IntReactiveProperty Qty;
			public float RealCompletionTime;
			public float TimeBeforeNextClick;
			public ExperimentModel Experiment;
			public Resources.ResourceModel[] Resources;
		}
		/// <summary>
		/// Published on ReplayBroker with enabled true when a RunAll reward is applied and false
		/// when it is removed.
		/// </summary>
		public class RunAllEvent {
			public bool enabled;
		}
		/// <summary>
		/// Qty here is the number of completions in one tick, not the autoclicker's stack count.
		/// </summary>
		public struct AutoclickerCompleteEvent {
			public int Qty;
			public ExperimentModel Experiment;
			public Resources.ResourceModel[] Resources;
		}

		/// <summary>
		/// Holds non-OneTime experiments currently applied; the map and the list are added to and
		/// removed from together.
		/// </summary>
		public Dictionary<string, ExperimentModel> ActiveExperimentsMap = new Dictionary<string, ExperimentModel>();
		public List<ExperimentModel> ActiveExperimentsList = new List<ExperimentModel>();
		/// <summary>
		/// The list is what OnTick iterates; the map guards against wiring the same Id twice.
		/// </summary>
		public ReactiveDictionary<string, ExperimentModel> TimedExperimentsMap = new ReactiveDictionary<string, ExperimentModel>();
		public List<ExperimentModel> TimedExperimentsList = new List<ExperimentModel>();
		public ReactiveDictionary<string, ExperimentModel> PermanentExperimentsMap = new ReactiveDictionary<string, ExperimentModel>();
		public ReactiveCollection<AutoclickerExperimentContainer> AutoclickerExperimentsList = new ReactiveCollection<AutoclickerExperimentContainer>();
		/// <summary>
		/// These totals only move for Permanent experiments; PostConstruct creates an entry for
		/// every enum value so indexing by type cannot miss.
		/// </summary>
		public Dictionary<ExperimentModel.EType, ReactiveProperty<double>> PermanentTotalPayoutMultiplierByType = new Dictionary<ExperimentModel.EType, ReactiveProperty<double>>();
		public Dictionary<ExperimentModel.EType, ReactiveProperty<float>> PermanentTotalSpeedMultiplierByType = new Dictionary<ExperimentModel.EType, ReactiveProperty<float>>();
		/// <summary>
		/// Entries are created on first use through TryGetAddValue, keyed by the experiment's
		/// RewardPool.
		/// </summary>
		public Dictionary<string, ReactiveProperty<double>> PermanentTotalPayoutMultiplierByGroup = new Dictionary<string, ReactiveProperty<double>>();

		[Inject(TimerService.Timer.Standard)]
		IObservable<TimeSpan> timer;
		[Inject]
		TimerService timerService;

		/// <summary>
		/// Null until WireResources runs; ApplyResourceQuantity indexes it without a guard, so an
		/// unknown resource throws KeyNotFoundException.
		/// </summary>
		Dictionary<Resources.ResourceModel, ReactiveProperty<double>> resources;
		/// <summary>
		/// Keyed by each generator's ResourceType and replaced wholesale by WireGenerators.
		/// </summary>
		Dictionary<Resources.ResourceModel, GeneratorModel> generators = new Dictionary<Resources.ResourceModel, GeneratorModel>();

		private Logger logger;
		// Subscriptions to be disposed after use
		private CompositeDisposable disposables = new CompositeDisposable();

		[Inject]
		public void PostConstruct() {
			logger = Logger.GetLogger(this);
			logger.Debug("Initializing...");

			// OnTick treats each emitted TimeSpan as the seconds elapsed since the previous tick.
			timer.Select(ts => (float)ts.TotalSeconds)
			     .Subscribe(OnTick)
			     .AddTo(disposables);

			foreach(var type in (ExperimentModel.EType[])Enum.GetValues(typeof(ExperimentModel.EType))) {
				PermanentTotalPayoutMultiplierByType.Add(type, new ReactiveProperty<double>());
				PermanentTotalSpeedMultiplierByType.Add(type, new ReactiveProperty<float>());
			}

			logger.Debug("Initialization complete.");
		}

		public void Dispose() {
			disposables.Dispose();
		}

		public void WireGenerators(List<GeneratorModel> generators) {
			// ToDictionary throws if two generators share a ResourceType.
			this.generators = generators.ToDictionary(v => v.ResourceType, v => v);
		}

		public void WireResources(Dictionary<Resources.ResourceModel, ReactiveProperty<double>> resources) {
			this.resources = resources;
		}

		/// <summary>
		/// rewardMultiplier is the number of stacks being added; ActiveCount grows by it for every
		/// lifespan, OneTime included.
		/// </summary>
		public void WireExperiment(ExperimentModel experiment, int rewardMultiplier) {
			switch(experiment.Lifespan) {
				case ExperimentModel.ELifespan.Timed:
					WireTimedExperiment(experiment, experiment.Lifetime, rewardMultiplier);
					break;
				case ExperimentModel.ELifespan.OneTime:
					ApplyExperimentBonus(experiment, rewardMultiplier);
					break;
				case ExperimentModel.ELifespan.Permanent:
					WirePermanentExperiment(experiment, rewardMultiplier);
					break;
			}
			experiment.ActiveCount += rewardMultiplier;
		}

		public void WirePermanentExperiment(ExperimentModel experiment, int rewardMultiplier) {
			if(!PermanentExperimentsMap.ContainsKey(experiment.Id)) {
				PermanentExperimentsMap.Add(experiment.Id, experiment);
			}
			ApplyExperimentBonus(experiment, rewardMultiplier);
		}

		/// <summary>
		/// Only the first wiring of an Id adds it to the timed collections; later wirings stack the
		/// bonus unless the type is Ad, and every wiring extends TimeRemaining. Example: an Ad with
		/// 30 s lifetime wired twice gets its bonus once and 60 s remaining.
		/// </summary>
		public void WireTimedExperiment(ExperimentModel experiment, float lifetime, int rewardMultiplier) {
			bool wired = false;
			if(!TimedExperimentsMap.ContainsKey(experiment.Id)) {
				TimedExperimentsMap.Add(experiment.Id, experiment);
				TimedExperimentsList.Add(experiment);
				wired = true;
			}
			if(wired || experiment.Type != ExperimentModel.EType.Ad) {
				ApplyExperimentBonus(experiment, rewardMultiplier); // Don't stack ads, they are equivalent resource surges
			}
			experiment.TimeRemaining.Value += lifetime;
		}

		/// <summary>
		/// Returns the remaining seconds of every timed experiment, sorted ascending, or an empty
		/// list when none are wired.
		/// </summary>
		public List<float> ExpirationTimes() {
			if(TimedExperimentsMap.Count == 0) {
				return new List<float>();
			}

			return TimedExperimentsMap
				.Select(v => v.Value)
				.OrderBy(v => v.TimeRemaining.Value)
				.Select(v => v.TimeRemaining.Value)
				.ToList();
		}

		void OnTick(float seconds) {
			// Timed list
			for(var i = TimedExperimentsList.Count - 1; i >= 0; i--) {
				var experiment = TimedExperimentsList[i];
				experiment.TimeRemaining.Value -= seconds;
				if(experiment.TimeRemaining.Value <= 0f) {
					// Passing ActiveCount removes every stack, which meets the ActiveCount <=
					// rewardMultiplier test and unregisters the experiment.
					RemoveExperimentBonus(experiment, experiment.ActiveCount);
					experiment.TimeRemaining.Value = 0f;
				}
			}

			// Autoclicker list
			for(var autoclick = 0; autoclick < AutoclickerExperimentsList.Count; autoclick++) {
				AutoclickerExperimentContainer autoclicker = AutoclickerExperimentsList[autoclick];

				// A tick shorter than the countdown only shortens it; otherwise completions are
				// counted across the leftover time. Example: RealCompletionTime 2,
				// TimeBeforeNextClick 0.5, seconds 5 gives leftover 4.5, completions 1 + 2 = 3,
				// and next countdown 2 - 0.5 = 1.5.
				if(seconds < autoclicker.TimeBeforeNextClick) {
					autoclicker.TimeBeforeNextClick -= seconds;
				} else {
					float timeLeftover = seconds - autoclicker.TimeBeforeNextClick;
					int completions = 1 + Mathf.FloorToInt(timeLeftover / autoclicker.RealCompletionTime);
					autoclicker.TimeBeforeNextClick = autoclicker.RealCompletionTime - (timeLeftover % autoclicker.RealCompletionTime);

					MessageBroker.Default.Publish<AutoclickerCompleteEvent>(new AutoclickerCompleteEvent { Qty = completions, Experiment = autoclicker.Experiment, Resources = AutoclickerExperimentsList[autoclick].Resources });
				}
			}
		}

		void ApplyExperimentBonus(ExperimentModel experiment, int rewardMultiplier) {
			foreach(var reward in experiment.Rewards) {
				switch(reward.Type) {
					case ExperimentModel.ERewardType.PayoutMultiplier:
						ApplyExperimentPayoutMultiplierBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.SpeedMultiplier:
						ApplyExperimentSpeedMultiplierBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.Autoclick:
						ApplyExperimentAutoclickBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.ResourceSurge:
						ApplyResourceSurge(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.ResourceQuantity:
						ApplyResourceQuantity(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.GeneratorBaseOutput:
						ApplyExperimentBaseOutputBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.RunAll:
						ApplyExperimentRunAll();
						break;
				}
			}

			// The Active flag guards the Add, which would throw on a duplicate Id; only the first
			// apply of a non-OneTime experiment registers it.
			if(experiment.Lifespan != ExperimentModel.ELifespan.OneTime && !experiment.Active.Value) {
				ActiveExperimentsMap.Add(experiment.Id, experiment);
				ActiveExperimentsList.Add(experiment);
				experiment.Active.Value = true;
			}
		}

		/// <summary>
		/// A resource without a generator is logged and skipped; the permanent totals are still
		/// increased by the full value.
		/// </summary>
		void ApplyExperimentPayoutMultiplierBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier){
			for(int i = 0; i < reward.Resources.Count; i++) {
				try {
					GeneratorModel generator = generators[reward.Resources[i]];
					generator.AddPayoutMultiplier(experiment.RewardPool, reward.Value * rewardMultiplier);
				} catch(KeyNotFoundException) {
					Debug.LogErrorFormat("KeyNotFoundException: The given key [{0}] for experiment [{1}] was not present in the generators dictionary.", reward.Resources[i], experiment.Name);
				}
			}

			if(experiment.Lifespan == ExperimentModel.ELifespan.Permanent) {
				PermanentTotalPayoutMultiplierByType[experiment.Type].Value += reward.Value * rewardMultiplier;
				// TryGetAddValue creates the group entry on first use, so the subtraction in the
				// remove path finds it.
				PermanentTotalPayoutMultiplierByGroup.TryGetAddValue(experiment.RewardPool).Value += reward.Value * rewardMultiplier;
			}
		}

		/// <summary>
		/// The reward value is narrowed to float before being multiplied by the stack count.
		/// </summary>
		void ApplyExperimentSpeedMultiplierBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			for(int i = 0; i < reward.Resources.Count; i++) {
				try {
					GeneratorModel generator = generators[reward.Resources[i]];
					generator.AddSpeedMultiplier((float)reward.Value * rewardMultiplier);
				} catch(KeyNotFoundException) {
					Debug.LogErrorFormat("KeyNotFoundException: The given key [{0}] for experiment [{1}] was not present in the generators dictionary.", reward.Resources[i], experiment.Name);
				}
			}

			if(experiment.Lifespan == ExperimentModel.ELifespan.Permanent) {
				PermanentTotalSpeedMultiplierByType[experiment.Type].Value += (float)reward.Value * rewardMultiplier;
			}
		}

		/// <summary>
		/// One container exists per experiment, and stacking divides the completion time. Example:
		/// reward 10, first apply gives Qty 1, RealCompletionTime 10, countdown 10; a second apply
		/// gives Qty 2, RealCompletionTime 5, and the countdown drops by 5, so 7 remaining becomes
		/// 2.
		/// </summary>
		void ApplyExperimentAutoclickBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			AutoclickerExperimentContainer autoclicker = AutoclickerExperimentsList.FirstOrDefault(v => v.Experiment == experiment);
			if(autoclicker == null) {
				autoclicker = new AutoclickerExperimentContainer() {
					Qty = new IntReactiveProperty(0),
					RealCompletionTime = (float)reward.Value,
					TimeBeforeNextClick = (float)reward.Value, // start as far away as possible to cause max delay on first complete
					Experiment = experiment,
					Resources = experiment.Rewards.SelectMany(v => v.Resources).ToArray(),
				};
				AutoclickerExperimentsList.Add(autoclicker);
			}

			autoclicker.Qty.Value += rewardMultiplier;
			float prevCompletionTime = autoclicker.RealCompletionTime;
			autoclicker.RealCompletionTime = (float)reward.Value / autoclicker.Qty.Value;
			autoclicker.TimeBeforeNextClick -= (prevCompletionTime - autoclicker.RealCompletionTime);
		}

		void ApplyExperimentRunAll() {
			ReplayBroker.Default.Publish<RunAllEvent>(new RunAllEvent { enabled = true });
		}

		void ApplyResourceSurge(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			// Hands the scaled seconds and the experiment's Lifetime to TimerService for the
			// Generator timer; RemoveExperimentBonus has no matching case for surges.
			timerService.AddTimeOverTime(TimerService.Timer.Generator, TimeSpan.FromSeconds(reward.Value * rewardMultiplier), experiment.Lifetime);
		}

		/// <summary>
		/// Adds directly to the wired resource values; RemoveExperimentBonus has no case to take
		/// this back.
		/// </summary>
		void ApplyResourceQuantity(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			foreach(var r in reward.Resources) {
				resources[r].Value += reward.Value * rewardMultiplier;
			}
		}

		void ApplyExperimentBaseOutputBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			for(int i = 0; i < reward.Resources.Count; i++) {
				try {
					GeneratorModel generator = generators[reward.Resources[i]];
					generator.AddGenerationQty(reward.Value * rewardMultiplier);
				} catch(KeyNotFoundException) {
					Debug.LogErrorFormat("KeyNotFoundException: The given key [{0}] for experiment [{1}] was not present in the generators dictionary.", reward.Resources[i], experiment.Name);
				}
			}
		}

		/// <summary>
		/// Returns early unless the experiment is in ActiveExperimentsList, so OneTime experiments,
		/// which are never registered, are never reversed.
		/// </summary>
		public void RemoveExperimentBonus(ExperimentModel experiment, int rewardMultiplier) {
			if(!ActiveExperimentsList.Contains(experiment)) {
				return;
			}

			foreach(var reward in experiment.Rewards) {
				switch(reward.Type) {
					case ExperimentModel.ERewardType.PayoutMultiplier:
						RemoveExperimentPayoutMultiplierBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.SpeedMultiplier:
						RemoveExperimentSpeedMultiplierBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.Autoclick:
						RemoveExperimentAutoclickBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.GeneratorBaseOutput:
						RemoveExperimentBaseOutputBonus(experiment, reward, rewardMultiplier);
						break;
					case ExperimentModel.ERewardType.RunAll:
						RemoveExperimentRunAll();
						break;
				}
			}

			if(experiment.Lifespan != ExperimentModel.ELifespan.OneTime) {
				// Example: ActiveCount 3 with rewardMultiplier 1 leaves 2 stacks registered;
				// rewardMultiplier 3 unregisters the experiment, drops it from the timed
				// collections if Timed, and zeroes ActiveCount.
				if(experiment.ActiveCount <= rewardMultiplier) {
					ActiveExperimentsList.Remove(experiment);
					ActiveExperimentsMap.Remove(experiment.Id);
	
					if(experiment.Lifespan == ExperimentModel.ELifespan.Timed) {
						TimedExperimentsMap.Remove(experiment.Id);
						TimedExperimentsList.Remove(experiment);
					}
	
					experiment.Active.Value = false;
					experiment.ActiveCount = 0;
				} else {
					experiment.ActiveCount = Math.Max(0, experiment.ActiveCount - rewardMultiplier);
				}
			}
		}

		/// <summary>
		/// Mirrors the apply path, subtracting the same scaled value from each generator and, for
		/// Permanent experiments, from the type and group totals.
		/// </summary>
		void RemoveExperimentPayoutMultiplierBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			for(int i = 0; i < reward.Resources.Count; i++) {
				// A null generator is logged through the NullReferenceException handler instead of
				// stopping the loop.
				var generator = generators.TryGetValue(reward.Resources[i]);
				try {
					generator.RemovePayoutMultiplier(experiment.RewardPool, reward.Value * rewardMultiplier);
				} catch(NullReferenceException) {
					Debug.LogErrorFormat("NullReferenceException removing experiment [{0}] from resource [{1}]", experiment.Id, reward.Resources[i].Id);
				}
			}

			if(experiment.Lifespan == ExperimentModel.ELifespan.Permanent) {
				PermanentTotalPayoutMultiplierByType[experiment.Type].Value -= reward.Value * rewardMultiplier;
				PermanentTotalPayoutMultiplierByGroup.TryGetAddValue(experiment.RewardPool).Value -= reward.Value * rewardMultiplier;
			}
		}

		void RemoveExperimentSpeedMultiplierBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			for(int i = 0; i < reward.Resources.Count; i++) {
				// A null generator is skipped silently here, unlike the payout and base-output
				// removals, which log it.
				var generator = generators.TryGetValue(reward.Resources[i]);
				if(generator != null) generator.RemoveSpeedMultiplier((float)reward.Value * rewardMultiplier);
			}

			if(experiment.Lifespan == ExperimentModel.ELifespan.Permanent) {
				PermanentTotalSpeedMultiplierByType[experiment.Type].Value -= (float)reward.Value * rewardMultiplier;
			}
		}

		void RemoveExperimentAutoclickBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			AutoclickerExperimentContainer autoclicker = AutoclickerExperimentsList.FirstOrDefault(v => v.Experiment == experiment);
			if(autoclicker == null) {
				Debug.LogErrorFormat("Unable to remove autoclicker experiment [{0}] [{1}], it is not currently active", experiment.Id, experiment.Name);
				return;
			}
			// Removing as many stacks as remain drops the container; otherwise only the completion
			// time is recomputed and the pending countdown is left unchanged.
			if(autoclicker.Qty.Value <= rewardMultiplier) {
				AutoclickerExperimentsList.Remove(autoclicker);
			} else {
				autoclicker.Qty.Value -= rewardMultiplier;
				autoclicker.RealCompletionTime = (float)reward.Value / autoclicker.Qty.Value;
			}
		}

		/// <summary>
		/// Mirrors ApplyExperimentBaseOutputBonus, removing the scaled generation quantity from
		/// each listed generator.
		/// </summary>
		void RemoveExperimentBaseOutputBonus(ExperimentModel experiment, ExperimentRewardModel reward, int rewardMultiplier) {
			for(int i = 0; i < reward.Resources.Count; i++) {
				var generator = generators.TryGetValue(reward.Resources[i]);
				try {
					generator.RemoveGenerationQty(reward.Value * rewardMultiplier);
				} catch(NullReferenceException) {
					Debug.LogErrorFormat("NullReferenceException removing experiment [{0}] from resource [{1}]", experiment.Id, reward.Resources[i].Id);
				}
			}
		}

		/// <summary>
		/// Publishes the disabled RunAllEvent that undoes the one sent by ApplyExperimentRunAll.
		/// </summary>
		void RemoveExperimentRunAll() {
			ReplayBroker.Default.Publish<RunAllEvent>(new RunAllEvent { enabled = false });
		}
	}
}
