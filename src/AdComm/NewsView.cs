/*
 * Lists the title news items that NewsService holds and shows the build version and the player's
 * PlayFab ID, which the player can tap to copy. Start() fills the labels, builds one NewsItemView
 * per item and then moves the service's last-viewed timestamp to now. Because the items are
 * compared with the timestamp before it is moved, each visit marks as new only the items posted
 * since the previous visit.
 */
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using PlayFab.ClientModels;
using System;
using Platforms;

namespace AdComm
{
  public class NewsView : MonoBehaviour
  {
    public GameObject NewsItemPrefab;
    public Transform Trn_NewsItemParent;
    public TextMeshProUGUI Txt_PlayFabId;
    public TextMeshProUGUI Txt_GameVersion;

    [Inject] private NewsService newsService;
    [Inject] private PlatformAccount platformAccount;

    private void Start()
    {
      MonoInjectionExtension.Inject(this);

      Txt_PlayFabId.GetComponent<Selectable>().OnPointerClickAsObservable().Subscribe(_ => OnPlayFabIdClicked());

      // The label's own text is the format string. For example, app version 1.2, artifact version
      // 45 and commit abcdef1234 give "1.2.45-abcdef12".
      Txt_GameVersion.text = string.Format(Txt_GameVersion.text, Application.version + "." + WelveFen.BuildArtifact.Load().version + "-" + WelveFen.BuildArtifact.Load().commit.Substring(0, 8));

      // The label's own text is kept as the format string, so every login fills the placeholder.
      var playFabIdFormat = Txt_PlayFabId.text;
      platformAccount.OnLogin.SubscribeToText(Txt_PlayFabId, v => string.Format(playFabIdFormat, v.PlayFabId)).AddTo(this);

      // This must run before the timestamp is updated below, or no item would count as new.
      CreateNewsItems(newsService.NewsItems);

      newsService.LastViewedTimeStamp.Value = DateTime.UtcNow;
    }

    private void CreateNewsItems(List<TitleNewsItem> news)
    {
      foreach (TitleNewsItem item in news)
      {
        var newsItem = Instantiate(NewsItemPrefab).GetComponent<NewsItemView>();
        // SetParent keeps the world transform by default, so the scale is reset to one afterwards
        // to undo any change from the parent's scale.
        newsItem.transform.SetParent(Trn_NewsItemParent);
        newsItem.transform.localScale = Vector3.one;
        // An item counts as new when its timestamp is at or after the last view. For example, a
        // last view at 10:00 and an item at 10:05 make Compare return a negative value, so the
        // item is new.
        newsItem.WireNews(item, DateTime.Compare(newsService.LastViewedTimeStamp.Value, item.Timestamp) <= 0);
      }
    }

    private void OnPlayFabIdClicked()
    {
      // With no login or no PlayFab ID, the tap does nothing.
      if (string.IsNullOrEmpty(platformAccount.LastLoginResult.PlayFabId))
      {
        return;
      }
      // Copy to user clipboard
      UniPasteBoard.SetClipBoardString(platformAccount.LastLoginResult.PlayFabId);

      // Create a visual effect
      var particle = Instantiate(Txt_PlayFabId.gameObject).GetComponent<TextMeshProUGUI>();
      particle.transform.SetParent(Txt_PlayFabId.transform.parent);
      particle.transform.localScale = Vector2.one;
      particle.text = "Copied to clipboard";
      particle.alignment = TextAlignmentOptions.Center;
      particle.raycastTarget = false;
      var idRectTransform = Txt_PlayFabId.GetComponent<RectTransform>();
      var particleRectTransform = particle.GetComponent<RectTransform>();
      particleRectTransform.anchoredPosition = idRectTransform.anchoredPosition;
      particleRectTransform.sizeDelta = idRectTransform.sizeDelta;
      // The copy of the ID label floats 30 units up over one second and is destroyed when it
      // finishes. The fade below runs over the same second.
      particleRectTransform.DOMoveY(30, 1).SetRelative().OnComplete(() => Destroy(particle.gameObject));

      DOTween.To(() => Color.white,
        x => particle.color = x,
        new Color(255, 255, 255, 0),
        1).SetEase(Ease.Linear);
    }
  }
}
