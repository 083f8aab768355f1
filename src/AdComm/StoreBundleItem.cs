using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    /// <summary>
    /// An item that is contained in the store item background
    /// </summary>
    public class StoreBundleItem : MonoBehaviour
    {
        /// <summary>
        /// The image that represents the item
        /// </summary>
        public Image Img_Icon;

        /// <summary>
        /// The quantity of the item represented
        /// </summary>
        public TMPro.TextMeshProUGUI Txt_Value;

        /// <summary>
        /// The description of the item (optional)
        /// </summary>
        public TMPro.TextMeshProUGUI Txt_Description;


        /// <summary>
        /// Given an icon and a value, display the icon
        /// </summary>
        /// <param name="sprite">icon from sprite sheet</param>
        /// <param name="value">amount of resource</param>
        /// <param name="description">text to describe item</param>
        public void WireItem(Sprite sprite, string value, string description = "")
        {
            this.Img_Icon.sprite = sprite;
            this.Txt_Value.text = value;
            // The description label is optional, so a missing one is skipped.
            if (null != this.Txt_Description)
            {
                this.Txt_Description.text = description;
            }
        }
    }
}
