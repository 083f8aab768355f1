/*
 * Fills one news entry from a PlayFab title news item: the title, the body and the timestamp as a
 * short date, with the new marker shown only when isNew is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm {
    public class NewsItemView : MonoBehaviour
    {
        public TextMeshProUGUI Txt_Title;
        public TextMeshProUGUI Txt_Date;
        public TextMeshProUGUI Txt_Body ;
        public GameObject Go_New;
    
        public void WireNews(PlayFab.ClientModels.TitleNewsItem item, bool isNew)
        {
            Txt_Title.text = item.Title;
            Txt_Date.text = item.Timestamp.ToShortDateString();
            Txt_Body.text = item.Body;
            Go_New.SetActive(isNew);
        }
    }
}
