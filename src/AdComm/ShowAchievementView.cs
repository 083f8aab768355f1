/*
 * A button that opens achievements through its view model and is shown only while the view model
 * reports a current link.
 */
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    [RequireComponent(typeof(Button))]
    public class ShowAchievementView : MonoBehaviour
    {
        [Inject]
        private ShowAchievementViewModel viewModel;

        private Button btn_Action;

        private void Start()
        {
            this.Inject();

            // When the feature is disabled the object stays hidden; returning here skips both the
            // link subscription and the click wiring.
            if (!this.viewModel.Enabled)
            {
                this.gameObject.SetActive(false);
                return;
            }

            this.viewModel.CurrentlyLinked.Subscribe(this.gameObject.SetActive);

            this.btn_Action = this.GetComponent<Button>();
            this.btn_Action.onClick.AsObservable().Subscribe(this.OnClick);
        }

        private void OnClick(UniRx.Unit click)
        {
            this.viewModel.ShowAchievements();
        }
    }
}
