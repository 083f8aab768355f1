using System.Text;
using System.Collections.Generic;
using System.Linq;
using Adic;
using Platforms;
using Platforms.Logger;
using UnityEngine;
using AdComm.Extension.DataImport;
using UniRx;
using System;

namespace AdComm.Command {
    /// <summary>
    /// Runs the platform-enabled import extensions one after another in ExecutionOrder, then
    /// post-processes the loaded data.
    /// </summary>
    public class DataImportCommand {
		const int WARNING_INTERVAL_SECONDS = 5;

		[Inject]
		public IDataImportExtension[] Extensions;

		[Inject]
		SavedDataPostProcessCommand postProcessCommand;

		List<IObservable<Unit>> observableList = new List<IObservable<Unit>>();
		private Logger logger;
		IDisposable timerDisposable = Disposable.Empty;

		public void Execute(DataService dataService, Action onComplete) {
			logger = Logger.GetLogger(this);
			var header = "Enabled data import extensions: \n";
			var log = new StringBuilder(header);
			var currentPlatform = Helper.GetPlatformType();

			foreach (var item in Extensions.Where(v => v.EnabledForPlatform(currentPlatform)).OrderBy(v => v.ExecutionOrder)) {
				log.AppendFormat("  [{0}]\n", item.GetType());
				observableList.Add(TimerObservable(item));
				// Each extension is preceded by a timer step, so the warning names whichever
				// extension is currently running.
				observableList.Add(item.Go(dataService.ExternalData));
			}

			// Log unchanged means no extension was enabled.
			if (log.Length == header.Length) {
				log.AppendLine("  [None]");
			}
			//remove extra newline character
			log.Length -= 1;
			logger.Debug(log.ToString());

			// onComplete only runs if every extension completes; an error or a stream that never
			// finishes means it is never called.
			Observable.Concat(observableList)
				.AsSingleUnitObservable()
				.DoOnError(_ => timerDisposable.Dispose())
				.Subscribe(_ => {
					timerDisposable.Dispose();
					if (postProcessCommand != null) {
						postProcessCommand.Execute(dataService.ExternalData);
					}
					if (onComplete != null) {
                        onComplete();
                    }
					
				});
		}

		IObservable<Unit> TimerObservable(IDataImportExtension extension) {
			return Observable.Create<Unit>(observer => {
				// Replacing the previous timer stops warnings for the extension that just
				// finished.
				timerDisposable.Dispose();
				timerDisposable = Observable.Interval(TimeSpan.FromSeconds(WARNING_INTERVAL_SECONDS)).Subscribe(_ =>
					logger.Warning("The [{0}] extension is taking awhile", extension));
				observer.OnCompleted();
				return Disposable.Empty;
			});
		}
    }
}
