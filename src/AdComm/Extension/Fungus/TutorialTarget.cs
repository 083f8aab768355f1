/*
 * Keeps a static registry that maps string ids to GameObjects, so other code can look up a target
 * with Get. RegisterOn picks the lifecycle callback (Awake, Start or OnEnable) that adds the
 * object, or Manual leaves that to the caller. Destroying the object removes its entry.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AdComm.Extension.Fungus
{
    public class TutorialTarget : MonoBehaviour
    {
        /// <summary>
        /// The registry is shared by all instances. Register overwrites by Id, so when two objects
        /// use the same Id, the later one wins.
        /// </summary>
        public static Dictionary<string, GameObject> Targets = new Dictionary<string, GameObject>();

        public enum ERegisterOn
        {
            Awake,
            Start,
            /// <summary>
            /// Manual: no callback registers the object, so Register must be called directly.
            /// </summary>
            Manual,
            Enable,
        }

        public string Id;
        public ERegisterOn RegisterOn = ERegisterOn.Start;

        private void Awake()
        {
            if (RegisterOn == ERegisterOn.Awake)
                Register();
        }

        private void Start()
        {
            if (RegisterOn == ERegisterOn.Start)
                Register();
        }

        private void OnEnable()
        {
            if (RegisterOn == ERegisterOn.Enable)
                Register();
        }
        /// <summary>
        /// Only Enable mode unregisters on disable. In the other modes, inactive targets stay
        /// findable.
        /// </summary>
        private void OnDisable()
        {
            if (RegisterOn == ERegisterOn.Enable)
                Unregister();
        }

        private void OnDestroy()
        {
            // Removing an Id that was never registered does nothing.
            Unregister();
        }

        public void Register()
        {
            Targets[Id] = gameObject;
        }

        public void Unregister()
        {
            Targets.Remove(Id);
        }

        /// <summary>
        /// A missing id returns null. The error is logged only in play mode and when showError is
        /// true.
        /// </summary>
        public static GameObject Get(string id, bool showError = true)
        {
            try
            {
                return Targets[id];
            }
            catch (KeyNotFoundException)
            {
                if (Application.isPlaying)
                    if (showError)
                        Debug.LogErrorFormat("Unable to find TutorialTarget [{0}]", id);
            }
            return null;
        }
    }   
}
