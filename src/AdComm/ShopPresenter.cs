/*
 * Switches the shop's visible panel by name by turning on one of the toggles in its list.
 */
using System.Collections.Generic;
using Adic;
using FullInspector;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AdComm
{
    public class ShopPresenter : BaseBehavior
    {
        public List<ExtensionsToggle> Toggles = new List<ExtensionsToggle>();

        private void Start()
        {
            this.Inject();
        }

        public void ShowPanel(string panelName)
        {
            // Gold, Science and Boost map to toggles 0, 1 and 2, so the list needs at least three
            // entries; any other name changes nothing.
            switch (panelName)
            {
                case "Gold":
                    this.Toggles[0].isOn = true;
                    break;
                case "Science":
                    this.Toggles[1].isOn = true;
                    break;
                case "Boost":
                    this.Toggles[2].isOn = true;
                    break;
            }
        }
    }
}
