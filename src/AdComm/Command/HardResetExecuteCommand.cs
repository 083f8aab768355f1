using Adic;
using UnityEngine;
using UniRx;
using AdComm.Extension.HardReset;
using Platforms;

namespace AdComm.Command
{
    public class HardResetExecuteCommand : Adic.Command {

        [Inject]
        private TimerService timer = null;

        [Inject]
        private DataService data = null;

        [Inject]
        private IHardResetExtension[] extensions = null;

        [Inject]
        private PlatformAccount platformAccount = null;

        public override void Execute(params object[] parameters)
        {
            // The clock stops first so that nothing ticks progress while the reset is in flight.
            timer.StopClock();

            //Perform any platform specific hard reset logic
            var promiseQueue = new System.Collections.Generic.List<IObservable<Unit>>();
            foreach (var item in extensions)
            {
                // Only extensions enabled for the active platform run. All of them start before
                // any is awaited.
                if (item.EnabledForPlatform(platformAccount.PlatformType))
                    promiseQueue.Add(item.Execute());
            }

            //Wait until platformspecific reset logic has been completed before wiping the data service and closing the game.
            promiseQueue
                .WhenAll()
                .Subscribe(_ =>
                    {
                        // This runs once every queued observable has completed. An error from any
                        // extension means the wipe and quit never happen.
                        data.Reset();
                        Application.Quit();
                    });
        }
    }
}
