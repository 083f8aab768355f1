/*
 * Opens a hidden code-entry panel after the hack buttons are clicked in a fixed order of indices.
 * It then sends the typed code to a PlayFab cloud script. If the script returns true, it publishes
 * a HacksEvent with Enabled set and closes the panel. Each click moves codeIndex along cheatCode.
 * Both ending the edit and clicking the validate button send the input text for validation.
 */
using System;
using System.Collections.Generic;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Platforms;
using PlayFab.ClientModels;

namespace AdComm
{
    public class EnableHacksPresenter : MonoBehaviour
    {
        public GameObject CodeRedemtionView;
        public Button Btn_ValidateCode;
        public Button Btn_CancelCode;
        public InputField Input;
        public List<Button> Btn_EnableHacks = new List<Button>();
        [Inject] private PlayFabWrapper playFab;
        /// <summary>
        /// Indices into Btn_EnableHacks that must be clicked one after another.
        /// </summary>
        private readonly List<int> cheatCode = new List<int> { 0, 2, 1, 3, 0, 2, 1, 3 };
        /// <summary>
        /// Position in cheatCode of the next expected click.
        /// </summary>
        private int codeIndex = 0;
        
        private Platforms.Logger.Logger logger;
        
        private const string CLOUD_SCRIPT_FUNCTION = "ValidateEnableHacksCode";

        private void Start()
        {
            this.Inject();
            this.logger = Platforms.Logger.Logger.GetLogger(this);
            CodeRedemtionView.SetActive(false);
            for (var i = 0; i < Btn_EnableHacks.Count; ++i)
            {
                // Copies the loop variable so that each click handler keeps its own button index.
                var index = i;
                Btn_EnableHacks[i].OnClickAsObservable().Subscribe(_ => OnClick(index)).AddTo(this);
            }

            Input.OnEndEditAsObservable().Subscribe(ValidateCode).AddTo(this);
            Btn_CancelCode.OnClickAsObservable().Subscribe(_ => CodeRedemtionView.SetActive(false)).AddTo(this);
            Btn_ValidateCode.OnClickAsObservable().Subscribe(_ => ValidateCode(Input.text)).AddTo(this);
        }

        private void OnClick(int index)
        {
            // A wrong click resets progress to zero, and that click does not count as the start of
            // a new attempt even if it matches the first entry.
            if (index == cheatCode[codeIndex])
            {
                if (++codeIndex == cheatCode.Count)
                {
                    CodeRedemtionView.SetActive(true);
                    // Reset after a full match, so the panel can only be opened again by entering
                    // the whole sequence.
                    codeIndex = 0;
                }
            }
            else
            {
                codeIndex = 0;
            }
        }

        private void ValidateCode(string code)
        {
            // Validate code with server here
            var args = new { Code = code };
            // The first callback handles a received result and the second handles a failed
            // request; both only log on error.
            playFab.ExecuteCloudScript(CLOUD_SCRIPT_FUNCTION, args, (response) =>
            {
                var shouldSucceed = true;
                if (response.Error != null)
                {
                    logger.Error("Error enabling hacks:: [{0}]", response.Error.StackTrace);
                    return;
                }

                if (response.FunctionResult == null)
                {
                    logger.Error("Error enabling hacks:: [{0}]", "FunctionResult is null");
                    return;
                }

                // Only a boolean true closes the panel; false or any other result type leaves it
                // open without logging.
                if (response.FunctionResult is bool && (bool) response.FunctionResult == shouldSucceed)
                {
                    // Publish global hacks enabled event
                    ReplayBroker.Default.Publish(new HacksEvent() {Enabled = true});

                    // Close redemption view
                    CodeRedemtionView.SetActive(false);
                }
            }, (error) =>
            {
                logger.Error("Error enabling hacks: [{0}]", error.ToString());
            });
        }
    }
}
