/*
 * Asks the player to confirm a hard reset in a question modal. A No answer runs the optional
 * cancel callback and stops there. Any other answer shows a loading modal, publishes a manual
 * HardResetEvent and hands off to HardResetExecuteCommand, which wipes the data and quits.
 */
using Adic;
using UnityEngine;
using UniRx;

namespace AdComm.Command
{
    public class HardResetConfirmCommand : Adic.Command {

        [Inject]
        private HardResetExecuteCommand executeCommand = null;

        [Inject]
        private NavigationService navService = null;

        System.Action onCancel = null;

        public override void Execute(params object[] parameters)
        {
            // The first parameter is optional, but when it is given it must be a System.Action, or
            // the cast throws.
            onCancel = parameters.Length > 0 ? (System.Action)parameters[0] : null;

            string title = "Hard Reset";
            string body = "This will reset all progress, and any gold you spent real-world money on will be returned."
                +"\n\n<size=+20>Are you sure?</size>";

            navService.CreateModal<QuestionModal>("Prefabs/Modals/QuestionModal", new QuestionModal.AskModel { Header = title, Question = body }).OnClick
                .Subscribe(OnUserAnswer)
                ;
        }

        private void OnUserAnswer(QuestionModal.ClickedButton answer)
        {
            if (answer == QuestionModal.ClickedButton.No)
            {
                if (onCancel != null)
                    onCancel();
                // On cancel, no loading modal is shown and no reset event is published.
                return;
            }

            // The loading modal and the reset event come before Execute, which stops the clock and
            // later quits the application.
            navService.CreateModal("Prefabs/Modals/LoadingModal");
            ReplayBroker.Default.Publish(new HardResetEvent { ResetType = HardResetEvent.EType.Manual });
            executeCommand.Execute();
        }
    }
}
