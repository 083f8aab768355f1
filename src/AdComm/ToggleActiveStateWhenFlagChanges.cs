using System;
using System.Linq;

using UnityEngine;
using UniRx;
using Adic;

namespace AdComm
{
    /// <summary>
    /// Useful for toggling display of gameobjects or UI elements by boolean game model flags
    /// </summary>
    public class ToggleActiveStateWhenFlagChanges : MonoBehaviour
    {
        public string FlagKeyToMonitor; /** The flag in game model flags that needs to be monitored for change. */
        public bool SetInactiveWhenFlagIsOnInstead;

        [Inject]
        private GameModel gameModel = null;
        
        private bool ActiveState = true;

        private void Awake()
        {
            // Injection must happen before gameModel is used below.
            this.Inject();

            //monitor if flag changes. if it does, change whether the gameObject is active or not
            gameModel.Flags
                .ObserveReplace()
                .Where(v => v.Key == FlagKeyToMonitor)
                .Subscribe(v => SetActiveState(v.NewValue))
                .AddTo(gameObject);

            gameModel.Flags
                .ObserveAdd()
                .Where(v => v.Key == FlagKeyToMonitor)
                .Subscribe(v => SetActiveState(v.Value))
                .AddTo(gameObject);

            //add flag to game model if it does not exist
            if(!gameModel.Flags.ContainsKey(FlagKeyToMonitor))
            {
                gameModel.Flags.Add(FlagKeyToMonitor, GameModel.FLAG_OFF);
            }
            else
            {
                // An existing flag raises no add or replace event here, so its value is applied
                // directly.
                SetActiveState(gameModel.Flags[FlagKeyToMonitor]);
            }
        }

        private void SetActiveState(byte flagVal)
        {
            // Any value other than FLAG_ON counts as off.
            ActiveState = flagVal == GameModel.FLAG_ON;
            if (SetInactiveWhenFlagIsOnInstead)
                ActiveState = !ActiveState;

            gameObject.SetActive(ActiveState);
        }

        private void LateUpdate()
        {
            //enforce active state every frame
            if(gameObject.activeSelf != ActiveState)
                gameObject.SetActive(ActiveState);
        }
    }
}
