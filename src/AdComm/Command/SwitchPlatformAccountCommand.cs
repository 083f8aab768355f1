/*
 * Stops the clock and makes the given extension the active platform account. It then wipes the
 * save, resets the data service and dispatches RebootCommand. If a save is running, the wipe waits
 * for SaveComplete.
 */
using Adic;
using Platforms;
using AdComm.Service.Save;

namespace AdComm.Command
{
    public class SwitchPlatformAccountCommand : Adic.Command {

        [Inject]
        private TimerService timer = null;

        [Inject]
        private PlatformAccount account = null;

        [Inject]
        private DataService data = null;

        [Inject]
        private SaveService save = null;

        public override void Execute(params object[] parameters)
        {
            timer.StopClock();

            // The first parameter is required and must be an IPlatformAccountExtension.
            var extension = (IPlatformAccountExtension)parameters[0];
            account.SetActiveExtension(extension);

            //Wait for a running save to finish before wiping
            if (save.IsSaving)
                save.SaveComplete += WipeAndReboot;
            else
                WipeAndReboot();
        }

        private void WipeAndReboot()
        {
            // The data reset and reboot run only inside the wipe's completion callback.
            save.Wipe(true, () =>
                {
                    data.Reset();
                    dispatcher.Dispatch<RebootCommand>();
                });
        }
    }
}
