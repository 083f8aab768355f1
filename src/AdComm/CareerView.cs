/*
 * Drives the career panel from the injected prestige service: rank texts, rank icons, medal
 * progress and a portrait chosen by gender, all loaded from Resources. Start first captures the
 * texts set in the editor as format templates, then subscribes to rank changes, medal progress and
 * the progress fraction. It then calls OnRankUpdated once with the current and next tiers, so the
 * panel is filled before any event arrives. OnRankUpdated stores the portrait format in
 * spriteName, and the gender toggle handler reuses it, so the handler can only build a full
 * portrait path after that first rank update.
 */
using System.Collections.Generic;
using Adic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class CareerView : MonoBehaviour
    {
        [Inject]
        private GameModel gameModel;
        
        [Inject]
        private PrestigeService prestigeService;

        public GameObject Go_Progress;
        public TextMeshProUGUI Txt_MedalsToNextRank;
        public TextMeshProUGUI Txt_RankTitle;
        public TextMeshProUGUI Txt_RankName;
        public TextMeshProUGUI Txt_CurrentRank;
        public List<TextMeshProUGUI> Txt_NextRank;
        public TextMeshProUGUI Txt_MedalsEarned;
        public Image Img_RankProgress;
        public Image Img_RankMax;
        public List<Image> Img_CurrentRanks;
        public List<Image> Img_NextRanks;
        public Image Img_Portrait;
        public GameObject Go_Max;
        public Image Img_PortraitWell;
        
        /// <summary>
        /// Format string for the portrait path, filled with "woman" or "man"; lower-cased from the
        /// current tier and empty until OnRankUpdated runs.
        /// </summary>
        private string spriteName = string.Empty;

        public Toggle Tgl_Gender;
        
        private string defaultMedalsToNextRankText;
        private string defaultMedalsEarnedText;
        private string defaultLeaderRankText;

        private void Start()
        {
            this.Inject();
            // Captured before any update overwrites the labels, because every later update formats
            // from these templates and would lose the placeholders if it read the live text
            // instead.
            defaultMedalsToNextRankText = Txt_MedalsToNextRank.text;
            defaultMedalsEarnedText = Txt_MedalsEarned.text;
            // Takes the localization token rather than the visible text, so OnRankUpdated can
            // translate the title again on each rank change.
            defaultLeaderRankText = Txt_RankTitle.GetComponent<LocalizationTextMeshPro>().Token;
            
            prestigeService.RankChanged.Subscribe(evt =>
            {
                OnRankUpdated(evt.CurrentRank, evt.NextRank);
            }).AddTo(this);

            // Both counts are made relative to the current tier's medal total. For example, a tier
            // at 100 with progress 150 and requirement 300 gives 50 and 200. CombineLatest emits
            // only after both streams have a value, and it reads CurrentTier at that moment.
            prestigeService.NextTierProgress.CombineLatest(prestigeService.NextTierRequirement, (p, r) => new Tuple<int, int>(p - prestigeService.CurrentTier.Value.Medals, r - prestigeService.CurrentTier.Value.Medals))
                .Subscribe(result =>
                {
                    Txt_MedalsEarned.text = string.Format(defaultMedalsEarnedText, result.Item1, result.Item2);
                }).AddTo(this);

            prestigeService.NextTierPercentage.Subscribe(percent =>
            {
                // Unity clamps fillAmount to 0–1, so the value is treated as a fraction of the way
                // to the next tier.
                Img_RankProgress.fillAmount = percent;
            }).AddTo(this);

            // The gender toggle is optional on this panel.
            if (this.Tgl_Gender != null)
            {
                // Set before subscribing, so this initial sync is not written back through the
                // handler.
                this.Tgl_Gender.isOn = gameModel.IsFemale.Value;
                this.Tgl_Gender.OnValueChangedAsObservable().Subscribe(x =>
                {
                    // Writes the choice into the model, then rebuilds the portrait path from the
                    // last stored spriteName.
                    gameModel.IsFemale.Value = x;
                    this.Img_Portrait.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/Career Portraits/" +
                                          string.Format(spriteName,
                                              gameModel.IsFemale.Value ? "woman" : "man"));
                }).AddTo(this);
            }
            
            // Fills the panel from the current state, because RankChanged only reports later
            // changes.
            OnRankUpdated(prestigeService.CurrentTier.Value, prestigeService.NextTier.Value);
        }

        private void OnRankUpdated(PrestigeTierModel currentRank, PrestigeTierModel nextRank)
        {
            // The top rank is detected when the current and next tiers compare equal; at that
            // point the progress group is swapped for the max group.
            var max = currentRank == nextRank;
            Go_Progress.SetActive(!max);
            Go_Max.SetActive(max);
            // The title template is translated first and then given the rank number.
            Txt_RankTitle.text =
                string.Format(LocalizationService.Instance.TranslateToken(defaultLeaderRankText),
                    currentRank.Rank);
            // The rank name token is built from the number; for example, rank 3 looks up "rank3".
            Txt_RankName.text =
                LocalizationService.Instance.TranslateToken(string.Format("rank{0}", currentRank.Rank));
            Txt_CurrentRank.text = currentRank.Rank.ToString();
            foreach (var txt in Txt_NextRank)
            {
                txt.text = nextRank.Rank.ToString();
            }
            // Restores the unformatted template on every rank change.
            Txt_MedalsToNextRank.text = defaultMedalsToNextRankText;
            // For example, rank 3 loads "Sprites/Rank Icons/icon-rank-3" into every current-rank
            // image.
            Img_CurrentRanks.ForEach(x =>
                x.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/Rank Icons/" +
                                                  string.Format("icon-rank-{0}", currentRank.Rank)));
            Img_NextRanks.ForEach(x =>
                x.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/Rank Icons/" +
                                                  string.Format("icon-rank-{0}", nextRank.Rank)));
            spriteName = currentRank.SpriteName.ToLower();
            // The portrait is optional on this panel.
            if (this.Img_Portrait != null)
            {    
                this.Img_Portrait.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/Career Portraits/" +
                                                                  string.Format(spriteName,
                                                                      gameModel.IsFemale.Value ? "woman" : "man"));
            }

            if (max)
            {
                if (Img_PortraitWell != null)
                {
                    this.Img_PortraitWell.sprite = UnityEngine.Resources.Load<Sprite>("Sprites/bg-avatar-gold");
                }
                // Reuses the first current-rank icon, so at max rank Img_CurrentRanks needs at
                // least one entry.
                Img_RankMax.sprite = Img_CurrentRanks[0].sprite;
            }
        }
    }
}
