/*
 * Decides when manual generator starts in the currently shown currency group award a crate. Crates
 * are registered through WireCapsule. Each qualifying start raises run counts and may dispatch
 * GrantCapsuleCommand, and a grant resets every crate's run count. Daily counts reset when the
 * stored reset timestamp has passed; this is checked when the game starts and once a minute.
 * DailyReset then schedules the next reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdComm.Command;
using Adic;
using UniRx;
using PlayFab.ClientModels;
using Platforms;
using Platforms.Logger;

namespace AdComm
{
	public class CapsuleDropService : IDisposable, ICapsuleDropService
	{
		/// <summary>
		/// Represents a reward triggered by a crate.
		/// </summary>
		public struct DropEvent
		{
			public string CapsuleId;
			public ItemInstance Item;
		}

		[Inject]
		private IRandomGenerator randomGenerator;

		[Inject]
		private GameModel model;

		[Inject]
		private PlayFabWrapper playFab;

		[Inject]
		public ICommandDispatcher dispatcher;

		private Logger logger;

		private CompositeDisposable disposables = new CompositeDisposable();
		/// <summary>
		/// Kept apart from disposables because the interval subscription is not added to them;
		/// Dispose releases both.
		/// </summary>
		private IDisposable timerDisposable = Disposable.Empty;
		private List<CapsuleModel> capsules = new List<CapsuleModel>();
		/// <summary>
		/// Both the interval timer and every Now check use this scheduler, so they share one clock.
		/// </summary>
		private IScheduler scheduler = Scheduler.DefaultSchedulers.TimeBasedOperations;
		private string currentCurrency = string.Empty;

		[Inject]
		protected void PostConstruct()
		{
			logger = Logger.GetLogger(this);

			MessageBroker.Default.Receive<GeneratorRunnerService.GeneratorStartEvent>()
				.Where(evt => evt.Generator.ResourceType.Group == currentCurrency
						&& evt.Generator.GeneratorType == GeneratorData.Type.Manual)
				.Subscribe(evt => OnGeneratorActivated(evt.Generator))
				.AddTo(disposables);

			ReplayBroker.Default.Receive<GameController.GameStartedEvent>()
				.Where(_ => model.CrateResetTimestamp < scheduler.Now.UtcTicks)
				.Subscribe(_ => DailyReset())
				.AddTo(disposables);

			timerDisposable = Observable.Interval(TimeSpan.FromMinutes(1), scheduler)
				.Where(_ => model.CrateResetTimestamp < scheduler.Now.UtcTicks)
				.Subscribe(_ => DailyReset());

			// Keeps the currency group the generator filter compares against, updated on each
			// currency change.
			ReplayBroker.Default.Receive<CurrencyViewModel.CurrencyChangedEvent>().Subscribe(x => currentCurrency = x.ResourceGroup).AddTo(disposables);
		}

		public void Dispose()
		{
			disposables.Dispose();
			timerDisposable.Dispose();
		}

		public void WireCapsule(CapsuleModel crate)
		{
			capsules.Add(crate);
		}

		private void OnGeneratorActivated(GeneratorModel generator)
		{
			// Only crates with a positive LowerRunCount take part. They are visited in
			// registration order, and the break below lets at most one crate be granted per
			// generator start.
			var activeCapsules = capsules.Where(x => x.BaseData.LowerRunCount > 0);
			foreach (var capsule in activeCapsules)
			{
				if (capsule.DailyDropCount.Value >= capsule.BaseData.MaximumDailyDrops)
				{
					continue;
				}

				// The run count only goes up for crates under their cap. From LowerRunCount on,
				// RollDice decides.
				if (++capsule.CurrentRunCount.Value >= capsule.BaseData.LowerRunCount && RollDice(capsule))
				{
					// Returning, rather than continuing, skips the remaining crates, and the run
					// count already raised is kept.
					if (!playFab.IsClientLoggedIn())
					{
						logger.Warning("Crate [{0}] completed but user is not logged in so it cannot be granted.",
										capsule.BaseData.Id);
						return;
					}

					// The daily drop count is raised by this callback handed to
					// GrantCapsuleCommand, not directly here.
					Action awardAction = () =>
					{
						++capsule.DailyDropCount.Value;
					};

					dispatcher.Dispatch<GrantCapsuleCommand>(capsule.BaseData.Id, awardAction);
					// Every crate's run count is reset, not only the granted one.
					capsules.ForEach(x => x.CurrentRunCount.Value = 0);
					break;
				}
			}
		}

		/// <summary>
		/// Chance grows linearly between LowerRunCount and UpperRunCount. With lower 5, upper 10
		/// and run count 5, relative is 1 and total is 5, so the chance is 0.2. At run count 9,
		/// relative reaches 5 and the roll always succeeds. When upper equals lower, total is 0 and
		/// it returns true before any division.
		/// </summary>
		bool RollDice(CapsuleModel crate)
		{
			float relative = crate.CurrentRunCount.Value - crate.BaseData.LowerRunCount + 1;
			float total = crate.BaseData.UpperRunCount - crate.BaseData.LowerRunCount;

			if (relative >= total)
			{
				return true;
			}

			float result = randomGenerator.GetFloat();
			float chance = relative / total;

			return result < chance;
		}

		public void DailyReset()
		{
			capsules.ForEach(x =>
			{
				x.DailyDropCount.Value = 0;
				x.CurrentRunCount.Value = 0;
			});

			// The next reset is midnight after the scheduler's current date, stored as ticks and
			// compared against Now.UtcTicks in both checks.
			model.CrateResetTimestamp = scheduler.Now.Date.AddDays(1).Ticks;
		}
	}
}
