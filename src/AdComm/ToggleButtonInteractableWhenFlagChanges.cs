using System;
using System.Linq;

using UnityEngine;
using UniRx;
using Adic;

using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// Useful if we need to change the state of a button (usually called from other scripts but here we monitor a flag)
    /// </summary>
    public class ToggleButtonInteractableWhenFlagChanges : MonoBehaviour
    {
        public string FlagKeyToMonitor; /** The flag in game model flags that needs to be monitored for change. */
        public Button ButtonToToggle; /** The button whose interactable state is toggled */
        public bool SetNotInteractableWhenFlagIsOnInstead;
        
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
                .Subscribe(v => SetInteractable(v.NewValue))
                .AddTo(gameObject);

            // Replace and add are both subscribed before the write below, so either branch reaches
            // SetInteractable.
            gameModel.Flags
                .ObserveAdd()
                .Where(v => v.Key == FlagKeyToMonitor)
                .Subscribe(v => SetInteractable(v.Value))
                .AddTo(gameObject);

            //add flag to game model if it does not exist
            if(!gameModel.Flags.ContainsKey(FlagKeyToMonitor))
            {
                gameModel.Flags.Add(FlagKeyToMonitor, GameModel.FLAG_OFF);
            }
            else
            {
                SetInteractable(gameModel.Flags[FlagKeyToMonitor]);
            }
        }

        private void SetInteractable(byte flagVal)
        {
            // Any value other than FLAG_ON counts as off.
            bool interactable = flagVal == GameModel.FLAG_ON;
            if (SetNotInteractableWhenFlagIsOnInstead)
                interactable = !interactable;

            // A missing button is ignored.
            if(ButtonToToggle != null)
                ButtonToToggle.interactable = interactable;
        }
    }
}
