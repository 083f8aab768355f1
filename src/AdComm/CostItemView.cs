/*
 * Holds editor-assigned icon and value label references for one cost entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace AdComm
{
  public class CostItemView : MonoBehaviour
  {
    public Image Img_ResourceIcon;
    public TextMeshProUGUI Txt_Value;
  }
}
