using UnityEngine;

namespace Adic.Commander.Behaviours {
    /// <summary>
    /// Timed command dispatch.
    /// </summary>
    [AddComponentMenu("Adic/Commander/Timed command dispatch")]
    public class TimedCommandDispatch : CommandDispatch {
        
        /// <summary>
        /// The timer.
        /// </summary>
        public float timer;

        /// <summary>
        /// Each enable schedules one dispatch after timer seconds. Invoke finds the method by its
        /// name string.
        /// </summary>
        protected void OnEnable() {

            Invoke("DispatchCommand", timer);
        }
    }
}
