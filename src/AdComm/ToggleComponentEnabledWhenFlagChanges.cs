using System;
using System.Linq;

using UnityEngine;
using UniRx;
using Adic;

using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// Useful for toggling unityEngine components given a boolean game model flag
    /// </summary>
    public class ToggleComponentEnabledWhenFlagChanges : MonoBehaviour
    {
        public string FlagKeyToMonitor; /** The flag in game model flags that needs to be monitored for change. */
        public Behaviour[] ComponentsToEnable;
        public bool SetDisabledWhenFlagIsOnInstead;

        [Inject]
        private GameModel gameModel = null;

        private void Awake()
        {
            // Injection must happen before gameModel is used below.
            this.Inject();

            //monitor if flag changes. if it does, execute delegate
            gameModel.Flags
                .ObserveReplace()
                .Where(v => v.Key == FlagKeyToMonitor)
                .Subscribe(v => SetEnabled(v.NewValue))
                .AddTo(gameObject);

            // Both subscriptions come before the write below, so the initial off value reaches
            // SetEnabled.
            gameModel.Flags
                .ObserveAdd()
                .Where(v => v.Key == FlagKeyToMonitor)
                .Subscribe(v => SetEnabled(v.Value))
                .AddTo(gameObject);

            //add flag to game model if it does not exist
            if(!gameModel.Flags.ContainsKey(FlagKeyToMonitor))
            {
                gameModel.Flags.Add(FlagKeyToMonitor, GameModel.FLAG_OFF);
            }
            else
            {
                SetEnabled(gameModel.Flags[FlagKeyToMonitor]);
            }
        }

        private void SetEnabled(byte flagVal)
        {
            // Any value other than FLAG_ON counts as off.
            bool enabled = flagVal == GameModel.FLAG_ON;
            if (SetDisabledWhenFlagIsOnInstead)
                enabled = !enabled;

            // ComponentsToEnable must be assigned and hold no null entries.
            foreach(Behaviour comp in ComponentsToEnable)
                comp.enabled = enabled;
        }
    }
}
