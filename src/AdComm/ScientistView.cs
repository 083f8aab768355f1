/*
 * Two views fed by injected view models. The scientist counter fills its label with the "SC"
 * resource, using the label's authored text as the format. Each value change replays a starburst
 * tween, and a localization change re-reads the format and redraws the label. The settings panel
 * loads three volume sliders from the model and sends their changes back. It also fills a version
 * label and shows the login's PlayFab ID, which it copies to the clipboard on click with a
 * floating confirmation.
 */
using System;
using Adic;
using DG.Tweening;
using FullInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class ScientistView : BaseBehavior
    {
        public TMPro.TextMeshProUGUI Txt_Scientists;
        public Image Img_Starburst;
        public float fadeTime;
        private Sequence sequence;
        public Vector3 endRotation = Vector3.forward * 180;

        [Inject]
        private ScientistViewModel viewModel;

        private string defaultFormat;

        private void Start()
        {
            this.Inject();

            // The authored label text is the format, with {0} for the count, so it is captured
            // before any update overwrites it.
            this.defaultFormat = this.Txt_Scientists.text;

            this.viewModel.Model.Resources[Resources.GetByCurrency("SC")]
                .Subscribe(this.OnUpdateScientists)
                .AddTo(this.gameObject);

            LocalizationService.Instance.LocalizationChangedSecond.Subscribe(
                    (service) =>
                    {
                        // Takes the label's current text as the new format; if that text has no
                        // {0} placeholder, string.Format returns it unchanged and no count is
                        // shown.
                        this.defaultFormat = this.Txt_Scientists.text;

                        this.Txt_Scientists.text = string.Format(this.defaultFormat,
                            this.viewModel.Model.Resources[Resources.GetByCurrency("SC")].Value.CurrencyString());
                    })
                .AddTo(this.gameObject);

            // The sequence is created even without a starburst image, so OnUpdateScientists can
            // always rewind and play it; it is then just empty.
            this.sequence = DOTween.Sequence();
            if (this.Img_Starburst)
            {
                this.Img_Starburst.transform.localScale = new Vector3(0.1f, 0.1f, 1);
                // With fadeTime 0.5, the image fades to white over 0–0.5 s and to clear over 0.5–1
                // s. From time 0, it grows from 0.1 to full scale and rotates to endRotation, and
                // the label punches, each over 1 s. Auto-kill is off so the finished sequence can
                // be replayed, and Rewind leaves it paused at the start.
                this.sequence.Append(this.Img_Starburst.DOColor(Color.white, this.fadeTime))
                    .Append(this.Img_Starburst.DOColor(Color.clear, this.fadeTime))
                    .Insert(0,
                        this.Img_Starburst.transform.DOScale(Vector3.one, this.fadeTime * 2))
                    .Insert(0, this.Txt_Scientists.transform.DOPunchScale(Vector2.one * 0.3f, this.fadeTime * 2, 1, 1))
                    .Insert(0, this.Img_Starburst.transform.DORotate(this.endRotation, this.fadeTime * 2))
                    .SetAutoKill(false)
                    .Rewind();
            }
        }

        private void OnUpdateScientists(double scientists)
        {
            this.Txt_Scientists.text = string.Format(defaultFormat, scientists.CurrencyString());
            // Rewinding first restarts the burst from the beginning, even while an earlier
            // update's burst is still playing.
            this.sequence.Rewind(false);
            this.sequence.PlayForward();
        }
    }

    public class SettingsView : MonoBehaviour
    {
        public Slider Sld_MasterVolume;

        public Slider Sld_MusicVolume;

        public Slider Sld_SfxVolume;

        public TMPro.TextMeshProUGUI Txt_PlayFabId;

        public TMPro.TextMeshProUGUI Txt_GameVersion;

        [Inject]
        private SettingsViewModel viewModel;
        [Inject]
        private Platforms.PlatformAccount platformAccount;

        private void Start()
        {
            this.Inject();

            // The sliders are set before their change handlers subscribe, so these initial values
            // are not sent back as volume changes.
            this.Sld_MasterVolume.value = this.viewModel.Model.MasterVolume.Value;
            this.Sld_MusicVolume.value = this.viewModel.Model.MusicVolume.Value;
            this.Sld_SfxVolume.value = this.viewModel.Model.SfxVolume.Value;

            this.Sld_MasterVolume.onValueChanged.AsObservable()
                .Subscribe(v => { this.viewModel.OnVolumeChanged("master", v); });

            this.Sld_MusicVolume.onValueChanged.AsObservable()
                .Subscribe(v => { this.viewModel.OnVolumeChanged("music", v); });

            this.Sld_SfxVolume.onValueChanged.AsObservable()
                .Subscribe(v => { this.viewModel.OnVolumeChanged("sfx", v); });

            // The label's text is the format; {0} gets the application version, the build
            // artifact's version and the first eight characters of its commit, written as
            // app.build-commit.
            this.Txt_GameVersion.text = string.Format(this.Txt_GameVersion.text,
                $"{Application.version}.{WelveFen.BuildArtifact.Load().version}-{WelveFen.BuildArtifact.Load().commit.Substring(0, 8)}");

            this.Txt_PlayFabId.GetComponent<Selectable>().OnPointerClickAsObservable()
                .Subscribe(_ => this.OnPlayFabIdClicked());
            // The label's authored text is the format for every login.
            var playFabIdFormat = this.Txt_PlayFabId.text;
            this.platformAccount.OnLogin
                .SubscribeToText(this.Txt_PlayFabId, v => string.Format(playFabIdFormat, v.PlayFabId))
                .AddTo(this.gameObject);
        }

        private void OnPlayFabIdClicked()
        {
            // Before any login with an ID there is nothing to copy, so the click is ignored.
            if (string.IsNullOrEmpty(this.platformAccount.LastLoginResult.PlayFabId))
            {
                return;
            }

            UniPasteBoard.SetClipBoardString(this.platformAccount.LastLoginResult.PlayFabId);
            // The confirmation is a clone of the ID label under the same parent, so it keeps the
            // label's styling. Raycasting is off so it cannot catch clicks.
            var particle = GameObject.Instantiate(this.Txt_PlayFabId.gameObject).GetComponent<TMPro.TextMeshProUGUI>();
            particle.transform.SetParent(this.Txt_PlayFabId.transform.parent);
            particle.transform.localScale = Vector2.one;
            particle.text = "Copied to clipboard";
            particle.alignment = TMPro.TextAlignmentOptions.Center;
            particle.raycastTarget = false;

            var textRect = this.Txt_PlayFabId.GetComponent<RectTransform>();
            var rect = particle.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(textRect.anchoredPosition.x - 150, textRect.anchoredPosition.y);
            rect.sizeDelta = textRect.sizeDelta;

            // It rises 40 units from its start over one second while fading linearly, and it is
            // destroyed when the rise ends.
            rect.DOMoveY(40, 1).SetRelative().OnComplete(() =>
            {
                Destroy(particle.gameObject);
            });
            DOTween.To(() => Color.white, x => particle.color = x, new Color(255, 255, 255, 0), 1)
                .SetEase(Ease.Linear);
        }
    }
}
