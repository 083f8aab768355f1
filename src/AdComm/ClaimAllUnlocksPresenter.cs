/*
 * Claims every unlocked award in one click. On press it snapshots the unlocks whose state is
 * Unlocked and runs the reward command for each one. On success the unlock is marked Claimed and a
 * claim event is published; on failure only an error is logged, so that unlock stays Unlocked for
 * the next press.
 */
using System.Linq;
using AdComm.Command;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    [RequireComponent(typeof(Button))]
    public class ClaimAllUnlocksPresenter : MonoBehaviour
    {
        [Inject] private GameModel game;

        [Inject] private GrantRewardCommand command;

        private void Start()
        {
            this.Inject();

            GetComponent<Button>()
                .onClick.AsObservable()
                .Subscribe(_ =>
                {
                    // The array fixes the set at click time, before any success callback changes
                    // an unlock's state.
                    var unlocked = game.Unlocks.Where(u => u.State == AwardState.Unlocked).ToArray();
                    foreach (var unlock in unlocked)
                    {
                        UnlockModel unlockToClaim = unlock;
                        command.Execute(unlock.Reward, () =>
                        {
                            unlockToClaim.State = AwardState.Claimed;
                            MessageBroker.Default.Publish(new UnlockService.ClaimEvent {Unlock = unlockToClaim});
                        },
                            () => { Debug.LogErrorFormat("Unable to grant reward for unlock [{0}]", unlockToClaim.Id); });
                    }
                });
        }
    }
}
