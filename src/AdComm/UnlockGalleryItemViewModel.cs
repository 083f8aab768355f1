/*
 * Steps through a queue of unlocks one at a time, exposing the current unlock, its award state and
 * its condition progress to a view. WireData copies the list into a queue and shows the first
 * unlock. Each successful claim through the unlock service advances to the next, and an empty
 * queue completes CurrentUnlock. Per-unlock subscriptions live in one composite that is cleared on
 * each advance.
 */
using Adic;
using UniRx;
using Platforms;
using System;
using System.Linq;
using System.Collections.Generic;

namespace AdComm {

    public class UnlockGalleryItemViewModel : IDisposable {

        /// <summary>
        /// A buffer of one lets a view that subscribes late still receive the current unlock.
        /// </summary>
        public ReplaySubject<UnlockModel> CurrentUnlock = new ReplaySubject<UnlockModel>(1);
        public ReactiveProperty<AwardState> CurrentUnlockState = new ReactiveProperty<AwardState>();
        /// <summary>
        /// This observable is replaced on each advance and existing subscribers are not moved to
        /// the new one. It is assigned before CurrentUnlock emits, so reading it in that handler
        /// gives the new unlock's progress.
        /// </summary>
        public IObservable<float> CurrentUnlockProgress;

        [Inject] private IConditionService conditionService;
        [Inject] private ICommandDispatcher dispatcher;
        [Inject] private UnlockService unlockService;

        private UnlockModel currentUnlock;

        private Queue<UnlockModel> unlocks;
        private CompositeDisposable currentUnlockUnlocked = new CompositeDisposable();
        
        public void WireData(List<UnlockModel> unlocks) {

            this.unlocks = new Queue<UnlockModel>(unlocks);
            OnNextUnlock();
        }

        public void OnNextUnlock() {

            if(unlocks.Count == 0) {
                OnAllUnlocksClaimed();
                return;
            }

            UnlockModel unlock = unlocks.Dequeue();

            currentUnlock = unlock;
            // Clear disposes the previous unlock's subscription, so its state events stop feeding
            // CurrentUnlockState.
            currentUnlockUnlocked.Clear();

            MessageBroker.Default.Receive<UnlockService.UnlockEvent>()
                .Where(evt => evt.Unlock == unlock)
                .Select(evt => evt.Unlock.State).SubscribeToProperty(CurrentUnlockState)
                .AddTo(currentUnlockUnlocked);

            CurrentUnlockProgress = conditionService.MonitorConditionsProgress(unlock.UnlockConditions);

            CurrentUnlockState.Value = unlock.State;

            CurrentUnlock.OnNext(unlock);
        }

        public void OnClaim(Action onClaimFailed) {
            // On success, OnClaimComplete moves to the next unlock; on failure, the caller's
            // action runs and the current unlock stays.
            unlockService.ClaimUnlock(currentUnlock, OnClaimComplete, onClaimFailed);
        }

        private void OnClaimComplete() {
            OnNextUnlock();
        }

        private void OnAllUnlocksClaimed() {
            CurrentUnlock.OnCompleted();
        }
        
        public void Dispose() {
            currentUnlockUnlocked.Dispose();
        }
    }
}
