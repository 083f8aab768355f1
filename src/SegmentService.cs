/*
 * Tracks which player segments are active and publishes the id of the highest-priority active one,
 * or "None". WireData must run first. For each segment it combines the latest result of every
 * trigger, each one comparing a prestige rank or a store statistic against a threshold. The
 * segment's IsActive is set to whether all of them hold. Any IsActive change recomputes
 * CurrentSegment across all segments.
 */
using AdComm;
using Gamelogic.Extensions.Algorithms;
using System;
using System.Linq;
using UniRx;

public class SegmentService {
    public ReactiveProperty<string> CurrentSegment = new ReactiveProperty<string>("None");

    private GameModel             model;
    private PrestigeService       prestigeService;
    private DataService           dataService;
    private CompositeDisposable   disposables = new CompositeDisposable();

    public void WireData(GameModel model, PrestigeService prestigeService, DataService dataService) {
        this.model           = model;
        this.prestigeService = prestigeService;
        this.dataService     = dataService;

        this.dataService.Segments.ForEach(x => {
            MonitorSegments(x);
            x.IsActive.Subscribe(_ => OnSegmentActive()).AddTo(disposables);
        });
    }

    public void Dispose() {
        disposables.Dispose();
    }

    private void OnSegmentActive() {
        var activeSegments = dataService.Segments.Where(x => x.IsActive.Value);

        // MaxBy picks the highest Priority; with active segments of priority 1 and 5, the id of
        // the priority 5 segment is published.
        CurrentSegment.Value = activeSegments.Any() ? activeSegments.MaxBy(x => x.Priority).Id : "None";
    }

    public void MonitorSegments(SegmentModel segment) {
        // A segment with no triggers is never subscribed, so its IsActive keeps whatever value it
        // already had.
        if(segment.Triggers.Count == 0)
            return;

        var observables = new IObservable<bool>[segment.Triggers.Count];
        for(int i = 0; i < segment.Triggers.Count; i++)
            observables[i] = MonitorTriggerInternal(segment.Triggers[i]);

        // CombineLatest emits only after every trigger has produced a value, then on each change;
        // the segment is active only while all triggers are true.
        Observable.CombineLatest(observables).Subscribe(x => segment.IsActive.Value = x.All(y => y == true)).AddTo(disposables);
    }

    private IObservable<bool> MonitorTriggerInternal(SegmentModel.SegmentTriggerData triggerData) {
        switch(triggerData.Type) {
            case SegmentModel.SegmentTriggerData.ESegmentType.Rank:
                // Rank is compared as a double against the trigger's threshold.
                return prestigeService.CurrentTier.Select(x => Compare<double>(triggerData.Operator, x.Rank, triggerData.Value));

            case SegmentModel.SegmentTriggerData.ESegmentType.DaysSinceLastSpend:
                // The stat holds the last spend time in UTC ticks; the days since then are floored
                // to whole days, e.g. 1.9 days counts as 1.
                return model.Stats["Store.LastSpend.Date"].Select(x => Compare(triggerData.Operator, Math.Floor(new TimeSpan(DateTime.UtcNow.Ticks - (long)x).TotalDays), triggerData.Value));

            case SegmentModel.SegmentTriggerData.ESegmentType.NumberOfPurchases:
                // Purchase count and real-money total are compared directly against the threshold.
                return model.Stats["Store.Bundle.Purchased"].Select(x => Compare(triggerData.Operator, x, triggerData.Value));

            case SegmentModel.SegmentTriggerData.ESegmentType.TotalSpent:
                return model.Stats["Store.RealMoney.Spent"].Select(x => Compare(triggerData.Operator, x, triggerData.Value));

            default:
                // Unknown trigger types always pass, so they never block a segment.
                return Observable.Return(true);
        }
    }

    /// <summary>
    /// Returns whether "left op right" holds, e.g. op "&gt;=" with left 3 and right 2 gives true.
    /// </summary>
    private bool Compare<T>(string op, T left, T right) where T : System.IComparable<T> {
        // Consider null less than a value and the opposite greater.
        if(left != null && right == null) return true;
        if(left == null)                  return false;

        switch(op) {
            case "<":  return left.CompareTo(right) <  0;
            case ">":  return left.CompareTo(right) >  0;
            case "<=": return left.CompareTo(right) <= 0;
            case ">=": return left.CompareTo(right) >= 0;
            // Equality uses Equals rather than CompareTo, so exact matches are required.
            case "==": return left.Equals(right);
            case "!=": return !left.Equals(right);

            default:
                // Any operator string other than the six above throws.
                throw new ArgumentException("Invalid comparison operator: {0}", op);
        }
    }
}
