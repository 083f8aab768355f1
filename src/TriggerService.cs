/*
 * Turns trigger definitions from store data into boolean streams and reports when a set of them
 * turns true or false. WireData must supply the model, the store service and the medal service
 * before any monitoring starts, because the trigger sources read from them. MonitorTriggers
 * combines a set of triggers so that any true trigger makes the result true, and keeps the
 * subscription in disposables until Dispose clears it. Each trigger type maps to one source: rank
 * events, a bundle's purchase state, the claimed medal count, the session count, or the days since
 * the last spend.
 */
using System;
using System.Linq;
using AdComm;
using UniRx;

public class TriggerService
{
    public class TriggerData
    {
        public ETriggerType Type;
        public string Operator;
        public string Value;

        public static string GetPrefix()
        {
            // The prefix of every store id, prepended to a BundleExpired trigger value to form the
            // catalog item id.
            return AdComm.JsonData.StoreItemData.ANDROID_ID;
        }
    }

    public enum ETriggerType
    {
        None,
        SessionCount,
        RankUp,
        BundleExpired,
        UTCTime,
        MedalCount,
        DaysSinceLastSpend
    }

    private GameModel model;
    private StoreItemService storeService;
    private MedalService medalService;

    CompositeDisposable disposables = new CompositeDisposable();

    /// <summary>
    /// Its Now is the clock used for DaysSinceLastSpend; being public, it can be replaced to
    /// control that clock.
    /// </summary>
    public IScheduler DefaultScheduler = Scheduler.DefaultSchedulers.TimeBasedOperations;

    public void WireData(GameModel model, StoreItemService storeService, MedalService medalService)
    {
        this.model = model;
        this.storeService = storeService;
        this.medalService = medalService;
    }

    public void Dispose()
    {
        disposables.Clear();
    }

    /// <summary>
    /// No triggers reports true at once. Otherwise CombineLatest waits until every trigger has
    /// emitted once, so a RankUp trigger holds the result back until a rank event arrives. For
    /// example, "SessionCount &gt;= 5" false and "MedalCount &gt; 3" true give true, and the
    /// callback runs only when that value changes.
    /// </summary>
    public void MonitorTriggers(TriggerData[] triggerData, Action<bool> onComplete, double delay = 0.0)
    {
        if (triggerData == null || triggerData.Length == 0)
        {
            if (onComplete != null)
                onComplete(true);

            return;
        }

        var triggers = new IObservable<bool>[triggerData.Length];

        for (int i = 0; i < triggerData.Length; i++)
        {
            triggers[i] = MonitorTriggerInternal(triggerData[i]);
        }

        Observable.CombineLatest(triggers)
            .Select(x => x.Any(y => y == true))
            .DistinctUntilChanged()
            .Subscribe(x =>
            {
                if (onComplete != null)
                    onComplete(x);
            })
            .AddTo(disposables);
    }

    /// <summary>
    /// Unlike MonitorTriggers, this subscription is not added to disposables, so Dispose does not
    /// stop it.
    /// </summary>
    public void MonitorTrigger(TriggerData triggerData, Action<bool> onComplete, double delay = 0.0)
    {
        MonitorTriggerInternal(triggerData)
            .DistinctUntilChanged()
            .Subscribe(x =>
            {
                if (onComplete != null)
                    onComplete(x);
            });
    }

    private IObservable<bool> MonitorTriggerInternal(TriggerData triggerData)
    {
        var threshold = 0d;

        switch (triggerData.Type)
        {
            case ETriggerType.RankUp:
                // Emits true on each rank event and nothing before the first one.
                return MessageBroker.Default.Receive<RankEvent>().Select(_ => true);

            case ETriggerType.BundleExpired:
                var prefix = TriggerData.GetPrefix();
                // The catalog id is the prefix plus the trigger value, looked up in
                // AllCatalogItems, so the platform store must be ready by then or the trigger
                // stays false.
                var item = storeService.AllCatalogItems.FirstOrDefault(x => x.ItemId == prefix + triggerData.Value);
                if (item != null)
                {
                    return item.Purchased.Select(x => x == true);
                }
                break;

            case ETriggerType.MedalCount:
                if (double.TryParse(triggerData.Value, out threshold))
                {
                    // The claimed count is the left operand, so "> 3" is true once more than three
                    // medals are claimed.
                    return medalService.ClaimedCount.Select(x => Compare(triggerData.Operator, x, threshold));
                }
                break;

            case ETriggerType.SessionCount:
                if (double.TryParse(triggerData.Value, out threshold))
                {
                    return model.Stats["Game.Sessions.Total"].Select(x => Compare(triggerData.Operator, x, threshold));
                }
                break;

            case ETriggerType.DaysSinceLastSpend:
                if (double.TryParse (triggerData.Value, out threshold))
                {
                    // The stat holds a time in ticks, which CompareTime turns into whole days.
                    return model.Stats["Store.LastSpend.Date"].Select(x => CompareTime(x, triggerData.Operator, threshold));
                }
                break;
            case ETriggerType.None:
                return Observable.Return(true);
        }

        // Unparseable values, bundles missing from the catalog and unhandled types, UTCTime
        // included, stay false forever.
        return Observable.Return(false);
    }

    /// <summary>
    /// A zero tick value, meaning no recorded spend, is compared as 0 rather than converted.
    /// Otherwise elapsed days are floored: a spend 36 hours ago gives 1.5 days, so 1, and "&gt;= 1"
    /// is true.
    /// </summary>
    private bool CompareTime (double ticks, string op, double threshold)
    {
        if (ticks == 0)
            return Compare(op, ticks, threshold);

        var utc = DefaultScheduler.Now.Ticks;
        var diff = utc - ticks;
        var elapsed = TimeSpan.FromTicks((long)diff);
        var value = Math.Floor(elapsed.TotalDays);

        return Compare(op, value, threshold);
    }

    /// <summary>
    /// Supported operators are &lt;, &gt;, &lt;=, &gt;=, == and !=; any other string throws
    /// ArgumentException. The null checks can only apply when T is a reference type.
    /// </summary>
    private bool Compare<T>(string op, T left, T right) where T : IComparable<T>
    {
        if (left != null && right == null)
            return true;

        if (left == null)
            return false;

        switch (op)
        {
            case "<":
                return left.CompareTo(right) < 0;
            case ">":
                return left.CompareTo(right) > 0;
            case "<=":
                return left.CompareTo(right) <= 0;
            case ">=":
                return left.CompareTo(right) >= 0;
            case "==":
                return left.Equals(right);
            case "!=":
                return !left.Equals(right);
            default:
                throw new System.ArgumentException("Invalid comparison operator: {0}", op);
        }
    }
}
