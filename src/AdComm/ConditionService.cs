/*
 * Turns designer-configured game conditions into UniRx observables that finish once each condition
 * holds. MonitorConditionInternal maps each condition type to a stream of booleans built from
 * resources, generators, stats, flags, UI targets, timers or broker events. The public monitors
 * reduce these streams to completion signals, either per condition, for all in any order, for all
 * in sequence, or for all at the same moment. A parallel set of methods reports fractional
 * progress, and the Check methods take a synchronous snapshot. WireData must run before any
 * monitor or check, because every path reads the model or the experiment map it supplies.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;

using AdComm.Extension.Fungus;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;

namespace AdComm
{
    public class ConditionService : IConditionService
    {
        public GameModel Model;
        public DataService.ExternalDataModel ExternalData;
        /// <summary>
        /// Gates the error logging for missing UI targets and unsupported condition types; the
        /// fallback results are returned either way.
        /// </summary>
        public bool Log = true;

        /// <summary>
        /// Used only by the Delay condition's timer.
        /// </summary>
        public IScheduler DefaultScheduler = Scheduler.DefaultSchedulers.TimeBasedOperations;

        /// <summary>
        /// Keyed by experiment id; an entry means the experiment already counts as researched for
        /// Experiment conditions.
        /// </summary>
        private IDictionary<string, ExperimentModel> activeExperimentsMap;

        public void WireData(GameModel model, DataService.ExternalDataModel externalData, IDictionary<string, ExperimentModel> activeExperimentsMap)
        {
            this.Model = model;
            this.ExternalData = externalData;
            this.activeExperimentsMap = activeExperimentsMap;
        }

        /// <summary>
        /// TakeWhile ends the stream on the first true, and AsSingleUnitObservable turns that
        /// completion into a single Unit, so a condition already true on subscription completes at
        /// once.
        /// </summary>
        public IObservable<Unit> MonitorCondition(ConditionModel condition)
        {
            return MonitorConditionInternal(condition)
                .TakeWhile(v => !v)
                .AsSingleUnitObservable();
        }

        /// <summary>
        /// CombineLatest emits nothing until every source has produced a value, and First then
        /// waits for a tuple where all are true together; a click condition is true only until the
        /// next frame, so the others must already hold when it fires.
        /// </summary>
        public IObservable<Unit> MonitorConditionsSimultaneous(ConditionModel[] conditions)
        {
            var array = new IObservable<bool>[conditions.Length];
            for (var i = 0; i < conditions.Length; i++)
            {
                array[i] = MonitorConditionInternal(conditions[i]);
            }

            return array
                .CombineLatest()
                .First(v => v.All(j => j))
                .AsSingleUnitObservable();
        }

        /// <summary>
        /// Emits true while the condition holds and false otherwise, and callers react only to the
        /// first true; a null condition counts as met.
        /// </summary>
        private IObservable<bool> MonitorConditionInternal(ConditionModel condition)
        {
            if (condition == null) return Observable.Return(true);

            var threshold = condition.Threshold;
            var conditionType = condition.ConditionType;

            switch (conditionType)
            {
                case ConditionModel.EConditionType.ResourceQuantity:
                {
                    return Model.Resources[condition.ResourceModel]
                        .Select(v => v >= threshold);
                }

                case ConditionModel.EConditionType.ResourceQuantityLessThan:
                {
                    return Model.Resources[condition.ResourceModel]
                        .Select(v => v < threshold);
                }

                case ConditionModel.EConditionType.AnyClick:
                {
                    return Observable.EveryUpdate()
                        .Select(_ => Input.GetMouseButtonDown(0));
                }

                case ConditionModel.EConditionType.TutorialTargetInteractionClick:
                {
                    try
                    {
                        var tutorialTarget = TutorialTarget.Get(condition.ConditionId, true);
                        var button = tutorialTarget.GetComponent<Button>();
                        var onClickUnitObservable = button.onClick.AsObservable();

                        // The click emits true, and one frame after the last click the throttled
                        // copy emits false, so the true state lasts for a single frame.
                        return onClickUnitObservable.Select(_ => true)
                            .Merge(
                                onClickUnitObservable
                                .ThrottleFrame(1)
                                .Select(_ => false)
                            );
                    }
                    catch (NullReferenceException)
                    {
                        // If the target or its Button is null, the member access throws and lands
                        // here; reporting true keeps a missing target from blocking forever.
                        if (Log) Debug.LogErrorFormat(
                            "Unable to find button [{0}] to satisfy condition type [TutorialTargetInteractionClick]",
                            condition.ConditionId);
                        return Observable.Return(true);
                    }
                }

                case ConditionModel.EConditionType.TutorialTargetToggleOn:
                {
                    try
                    {
                        var tutorialTarget = TutorialTarget.Get(condition.ConditionId, true);
                        var toggle = tutorialTarget.GetComponent<Toggle>();
                        // When the toggle is already on, the result is true immediately; otherwise
                        // each new toggle value is emitted, so switching off yields false.
                        if (toggle != null) return toggle.isOn
                            ? Observable.Return(true)
                            : toggle.onValueChanged.AsObservable();

                        var extToggle = tutorialTarget.GetComponent<ExtensionsToggle>();
                        return extToggle.isOn
                            ? Observable.Return(true)
                            : extToggle.onValueChanged.AsObservable();
                    }
                    catch (NullReferenceException)
                    {
                        if (Log) Debug.LogErrorFormat(
                            "Unable to find toggle [{0}] to satisfy condition type [ToggleOn]",
                            condition.ConditionId);
                        return Observable.Return(true);
                    }
                }
                case ConditionModel.EConditionType.Delay:
                {
                    return Observable.Timer(TimeSpan.FromSeconds(threshold), DefaultScheduler)
                        .Select(_ => true);
                }

                case ConditionModel.EConditionType.GeneratorComplete:
                {
                    return MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorCompleteEvent>()
                        .Where(evt => evt.Generator.ResourceType == condition.ResourceModel)
                        .Select(_ => (threshold -= 1) <= 0);
                }

                case ConditionModel.EConditionType.GeneratorUpgradeLevel:
                {
                    return Model.GeneratorMap[condition.ResourceModel].UpgradeLevel
                        .Select(v => v >= threshold);
                }

                case ConditionModel.EConditionType.GeneratorUnlocked:
                {
                    return Model.GeneratorMap[condition.ResourceModel].Unlocked
                        .Select(v => v.Has(UnlockState.Unlocked));
                }

                case ConditionModel.EConditionType.Statistic:
                {
                    return Model.Stats[condition.ConditionId]
                        .Select(v => v >= threshold);
                }

                case ConditionModel.EConditionType.FlagValue:
                {
                    // Flag values are compared as bytes, and a missing key reads as FLAG_OFF
                    // before the initial comparison.
                    var thresholdValue = (byte)threshold;

                    var value = Model.Flags.TryGetValue(condition.ConditionId, GameModel.FLAG_OFF);

                    if (value == thresholdValue) return Observable.Return(true);

                    // After the initial check, only replacements and additions on this key are
                    // watched, each emitting whether the new value matches.
                    var replaceCondition = Model.Flags.ObserveReplace()
                        .Where(v => v.Key == condition.ConditionId)
                        .Select(v => v.NewValue == thresholdValue);

                    var addCondition = Model.Flags.ObserveAdd()
                        .Where(v => v.Key == condition.ConditionId)
                        .Select(v => v.Value == thresholdValue);

                    return Observable.Merge(replaceCondition, addCondition);
                }

                case ConditionModel.EConditionType.Experiment:
                {
                    if (activeExperimentsMap.ContainsKey(condition.ConditionId)) return Observable.Return(true);

                    return MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
                        .Where(evt => evt.Experiment.Id == condition.ConditionId)
                        .Select(_ => true);
                }

                case ConditionModel.EConditionType.MedalUnlocked:
                {
                    var medal = Model.Medals.Find(v => v.Id == condition.ConditionId);
                    // Any medal state other than Locked counts as unlocked.
                    if (medal.State != AwardState.Locked) return Observable.Return(true);

                    // Unlock events for other medals emit false, which callers treat as not yet
                    // met.
                    return MessageBroker.Default.Receive<MedalService.UnlockEvent>()
                        .Select(evt => evt.Medal.Id == condition.ConditionId);
                }

                case ConditionModel.EConditionType.Never:
                    return Observable.Never<bool>();

                case ConditionModel.EConditionType.None:
                    return Observable.Return(true);
            }

            // Any unlisted type is logged and treated as met, so it never blocks a sequence.
            if (Log) Debug.LogErrorFormat(
                "Unsupported condition [{0}], ask your programmer to add it in.", condition.ConditionType);
            return Observable.Return(true);
        }

        public IObservable<Unit> MonitorConditions(ConditionModel[] conditions)
        {
            // An empty array completes at once with one Unit.
            if (conditions.Length == 0) return Observable.ReturnUnit();

            var array = new IObservable<Unit>[conditions.Length];
            for (var i = 0; i < conditions.Length; i++)
            {
                array[i] = MonitorCondition(conditions[i]);
            }

            // WhenAll completes once every condition has been met at some point, not necessarily
            // at the same time.
            return Observable.WhenAll(array);
        }

        public IObservable<Unit> MonitorConditionsOrdered(ConditionModel[] conditions)
        {
            if (conditions.Length == 0) return Observable.ReturnUnit();

            var array = new IObservable<Unit>[conditions.Length];
            for (var i = 0; i < conditions.Length; i++)
            {
                array[i] = MonitorCondition(conditions[i]);
            }

            // Concat subscribes to each condition only after the previous one completes, so a
            // click after a delay counts only clicks made once the delay is over.
            return Observable.Concat(array).AsSingleUnitObservable();
        }

        /// <summary>
        /// Emits the current value divided by the threshold and stops once the condition holds,
        /// with no clamping; for ResourceQuantity with threshold 200, a value of 50 gives 0.25 and
        /// a value of 300 gives 1.5 and ends.
        /// </summary>
        public IObservable<float> MonitorConditionProgress(ConditionModel condition)
        {
            if (condition == null) return Observable.Return(1f);

            var threshold = condition.Threshold;

            switch (condition.ConditionType)
            {
                case ConditionModel.EConditionType.ResourceQuantity:
                {
                    return Model.Resources[condition.ResourceModel]
                        .TakeUntil(v => v >= condition.Threshold)
                        .Select(v => (float)(v / condition.Threshold));
                }

                case ConditionModel.EConditionType.ResourceQuantityLessThan:
                {
                    return Model.Resources[condition.ResourceModel]
                        .TakeUntil(v => v < condition.Threshold)
                        .Select(v => 1f - (float)(v / condition.Threshold));
                }

                case ConditionModel.EConditionType.GeneratorComplete:
                {
                    // This reports the completions done over the original threshold. With a
                    // threshold of 4 it gives 0.25, 0.5, 0.75 and 1, then ends when the count
                    // reaches 0.
                    return MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorCompleteEvent>()
                        .Where(evt => evt.Generator.ResourceType == condition.ResourceModel)
                        .Select(_ => threshold -= 1)
                        .TakeUntil(v => v <= 0)
                        .Select(v => 1f - (float)(v / condition.Threshold));
                }

                case ConditionModel.EConditionType.GeneratorUpgradeLevel:
                {
                    return Model.GeneratorMap[condition.ResourceModel].UpgradeLevel
                        .TakeUntil(v => v >= condition.Threshold)
                        .Select(v => (float)(v / condition.Threshold));
                }

                case ConditionModel.EConditionType.Statistic:
                {
                    return Model.Stats[condition.ConditionId]
                        .TakeUntil(v => v >= condition.Threshold)
                        .Select(v => (float)(v / condition.Threshold));
                }

                case ConditionModel.EConditionType.Experiment:
                {
                    if (activeExperimentsMap.ContainsKey(condition.ConditionId)) return Observable.Return(1f);

                    return MessageBroker.Default.Receive<ExperimentItemViewModel.ExperimentResearchedEvent>()
                        .Where(evt => evt.Experiment.Id == condition.ConditionId)
                        .Select(_ => 1f)
                        .StartWith(0f);
                }

                case ConditionModel.EConditionType.Never:
                    // Emits nothing and never completes.
                    return Observable.Never(0f);

                case ConditionModel.EConditionType.None:
                    return Observable.Return(1f);
            }

            if (Log) Debug.LogErrorFormat(
                "Unsupported condition [{0}], ask your programmer to add it in.", condition.ConditionType);

            return Observable.Return(1f);
        }

        /// <summary>
        /// Averages the latest value of each condition, but only after every one has emitted at
        /// least once; inputs of 1, 0.5 and 0 give 0.5.
        /// </summary>
        public IObservable<float> MonitorConditionsProgress(ConditionModel[] conditions)
        {
            if (conditions.Length == 0) return Observable.Return(1f);

            // A single condition skips CombineLatest and is passed straight through.
            if (conditions.Length == 1) return MonitorConditionProgress(conditions[0]);

            var array = new IObservable<float>[conditions.Length];
            for (var i = 0; i < conditions.Length; i++)
            {
                array[i] = MonitorConditionProgress(conditions[i]);
            }

            return array.CombineLatest().Select(v => v.Sum()/v.Count);
        }

        /// <summary>
        /// Subscribes and disposes at once, so the result is true only if MonitorCondition
        /// completes during Subscribe, as when the source emits a satisfying value synchronously;
        /// event-driven conditions such as GeneratorComplete give false here.
        /// </summary>
        public bool CheckCondition(ConditionModel condition)
        {
            var result = false;
            var subscription = MonitorCondition(condition).Subscribe(_ => result = true);
            subscription.Dispose();
            return result;
        }

        /// <summary>
        /// Same synchronous snapshot over all conditions; an empty array gives true because
        /// MonitorConditions completes immediately.
        /// </summary>
        public bool CheckConditions(ConditionModel[] conditions)
        {
            var result = false;
            var subscription = MonitorConditions(conditions).Subscribe(_ => result = true);
            subscription.Dispose();
            return result;
        }
    }
}
