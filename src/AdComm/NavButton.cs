using System;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// Component controlling the view
    /// Buttons are mainly used in the main menu to push windows/modals
    /// onto the navService stack.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class NavButton : MonoBehaviour
	{
        [Inject]
        private NavigationService navService;

        public GameObject Prefab;

        public bool IsModal;

        private Button button;

        /// <summary>
        /// With no prefab assigned the button is left inert and no injection happens.
        /// </summary>
        private void Start()
        {
            if (Prefab == null)
            {
                return;
            }

            this.Inject();
            
            button = GetComponent<Button>();

            // The subscription is not tied to this object, so it lives as long as the Button's
            // click stream.
            button.OnClickAsObservable().Subscribe(_ => OnClick());
        }

        private void OnClick()
        {
            if (IsModal)
            {
                navService.CreateModal(Prefab);
            }
            else
            {
                navService.CreateWindow(Prefab);
            }
        }
    }
}
