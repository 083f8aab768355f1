/*
 * Saves the game data through every injected save extension enabled for the current platform.
 * PostConstruct builds one deferred save observable per enabled extension and joins them with
 * WhenAll. WireData must supply the data generator before Save does anything. Save takes the data
 * once and runs only the extensions whose location matches the request. While they run, it warns
 * every two seconds about any extension still working, then invokes all queued callbacks once
 * every extension has flushed. Calls made during a save only queue their callback, and Wipe waits
 * for a running save to end before asking the extensions to wipe.
 */
using System;
using Adic;
using UniRx;
using System.Collections.Generic;
using Platforms;
using System.Text;
using Platforms.Logger;
using AdComm.Service.Save.Extension;

namespace AdComm.Service.Save {
    public class SaveService : IDisposable {
        /// <summary>
        /// Bit flags so an extension's location can be masked against the requested one; All
        /// matches both Local and Remote.
        /// </summary>
        [Flags]
        public enum SaveLocation {
            Local    = 0x01,
            Remote   = 0x02,
            All      = Local | Remote
        }

        private IDisposable onQuitDisposable  = Disposable.Empty;
        private IDisposable monitorDisposable = Disposable.Empty;
        private const float SAVE_MONITOR_TIMER = 2F;

        /// <summary>
        /// Multicast delegate of callbacks waiting for the current save; cleared just before it is
        /// invoked.
        /// </summary>
        public Action SaveComplete;

        [Inject]
        public ISaveServiceExtension[] Extensions;

        [Inject]
        public PlatformAccount PlatformAccount;

        public bool IsSaving { get; private set; }

        /// <summary>
        /// Built once in PostConstruct; each subscription reruns the save of every enabled
        /// extension.
        /// </summary>
        private IObservable<Unit> executeSaveCommand;
        private Func<byte[]> generateDataFunction;
        /// <summary>
        /// Data taken once per save and handed to every extension, so all locations receive the
        /// same bytes.
        /// </summary>
        private byte[] dataToSave;
        private Logger logger;

        /// <summary>
        /// Location filter read by each extension observable when subscribed; Save sets it before
        /// subscribing.
        /// </summary>
        private SaveLocation runningSaveLocation = SaveLocation.All;
        /// <summary>
        /// Extensions whose flush callback hasn't fired yet, polled by the slow-save monitor.
        /// </summary>
        private List<ISaveServiceExtension> runningExtensions = new List<ISaveServiceExtension>();

        [Inject]
        public void PostConstruct() {
            logger = Logger.GetLogger(this);
            logger.Debug("Initializing...");

            var enabledText  = new StringBuilder("Enabled save extensions: \n");
            var disabledText = new StringBuilder("\nDisabled save extensions: \n");

            var commands = new List<IObservable<Unit>>();
            for(var i = 0; i < Extensions.Length; i++) {
                // If the extension is valid for our platform...
                if(Extensions[i].EnabledForPlatform(PlatformAccount.PlatformType)) {
                    enabledText.AppendFormat("\t[{0}]\n", Extensions[i].GetType());
                    var capture = Extensions[i];
                    // Initialize runs once here, only for platform-enabled extensions.
                    capture.Initialize(this, logger);
                    commands.Add(Observable.Create<Unit>(observer => {
                        // If the save location doesn't match...
                        if((capture.SaveLocation & runningSaveLocation) == 0) {
                            // Immediately complete.
                            observer.OnCompleted();
                            return Disposable.Empty;
                        }

                        // Add the extension to those running.
                        runningExtensions.Add(capture);
                        // WhenAll completes only after every extension calls back, so IsSaving
                        // stays true until the slowest one does.
                        capture.Save(dataToSave, () => {
                            // Remove the extension from those running.
                            runningExtensions.Remove(capture);

                            // Complete.
                            observer.OnCompleted();
                        });
                        
                        return Disposable.Empty;
                    }));
                } else {
                    disabledText.AppendFormat("\t[{0}] (Not valid for platform [{1}])\n", Extensions[i].GetType(), PlatformAccount.PlatformType);
                }
            }

            // Emits a single Unit once every inner observable completes, which is what the
            // subscription in Save waits for.
            executeSaveCommand = Observable.WhenAll(commands);

            if(enabledText.Length > 1) {
                // Drops the trailing newline of the disabled list before it is appended as a line.
                disabledText.Length -= 1;

                logger.Debug("Initialization complete.");
                logger.Info(enabledText.AppendLine(disabledText.ToString()).ToString());
            }
        }

        public void WireData(Func<byte[]> generateDataFunction) {
            this.generateDataFunction = generateDataFunction;
        }

        public void Save(Action onComplete, SaveLocation saveLocation = SaveLocation.All) {
            // Until PostConstruct and WireData have both run, the call does nothing, not even
            // queuing onComplete.
            if(executeSaveCommand == null || generateDataFunction == null) {
                return;
            }

            if(onComplete != null) {
                // Queued even while a save is running, so it fires when that save ends.
                SaveComplete += onComplete;
            }

            // If we're already saving, just wait for it to finish before calling onComplete.
            if(IsSaving) {
                return;
            }
            IsSaving = true;

            // Generated after the IsSaving check, so the data is built only once per actual save
            // run.
            dataToSave = generateDataFunction();

            // Monitor anything acting for too long...
            runningSaveLocation = saveLocation;
            // Each tick pairs every still-running extension with elapsed time: tick 0 gives
            // (0+1)*2 = 2 seconds, tick 1 gives 4, so a stuck extension is reported at 2, 4, 6
            // seconds.
            monitorDisposable = Observable.Interval(TimeSpan.FromSeconds(SAVE_MONITOR_TIMER))
                .SelectMany(_ => runningExtensions, (intervalCount, extension) => Tuple.Create((intervalCount + 1) * SAVE_MONITOR_TIMER, extension)) // Get all running extensions...
                .Subscribe(tuple => logger.Warning("[{0}] has been running for over [{1}] seconds.", tuple.Item2, tuple.Item1));

            //Execute the command and send us back when it completes.
            executeSaveCommand.Subscribe(_ => {
                // Cleared before callbacks run, so a callback that calls Save starts a new save
                // instead of being queued.
                IsSaving = false;
                monitorDisposable.Dispose();

                // Copied and nulled first, so callbacks added while these run belong to the next
                // save.
                var saveCompleteCopy = SaveComplete;
                SaveComplete = null;
                if(saveCompleteCopy != null) {
                    saveCompleteCopy();
                }
            });
        }

        public void Wipe(Action onComplete) {
            Wipe(false, onComplete);
        }

        public void Wipe(bool localOnly, Action onComplete) {
            // If we're already saving, just wait for it to finish before calling onComplete.
            if(IsSaving) {
                // Queued behind the running save; when it fires, Wipe retries with the same
                // arguments.
                SaveComplete += () => Wipe(localOnly, onComplete);
                return;
            }

            var commands = new List<IObservable<Unit>>();

            for(var i = 0; i < Extensions.Length; i++) {
                // If the extension is valid for our platform...
                if(Extensions[i].EnabledForPlatform(PlatformAccount.PlatformType)) {
                    // If this is a local wipe and the extension isn't local...
                    if(localOnly && (Extensions[i].SaveLocation & SaveLocation.Local) == 0) {
                        continue;
                    }

                    // Extensions whose location includes Local are wiped even when localOnly is
                    // true, since All also has the Local bit.
                    commands.Add(Extensions[i].Wipe());
                }
            }

            // A failed wipe completes too, as a failed save flushes, so the caller goes on.
            Observable.WhenAll(commands.ToArray()).Subscribe(_ => onComplete(), _ => onComplete());
        }

        /// <summary>
        /// Stops the slow-save monitor if a save is still running.
        /// </summary>
        public void Dispose() {
            onQuitDisposable.Dispose();
            monitorDisposable.Dispose();
        }
    }
}
