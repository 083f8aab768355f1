/*
 * Implements the capsule drop service with methods that do nothing, so no capsule is wired and
 * daily resets have no effect.
 */
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class DisabledCapsuleDropService : ICapsuleDropService
    {
        public DisabledCapsuleDropService() { }

        public void WireCapsule(CapsuleModel crate) { }

        public void DailyReset() { }
    }
}
