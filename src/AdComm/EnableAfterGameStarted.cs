/*
 * Hides every child object in Awake and shows them again once a GameController.GameStartedEvent
 * arrives through ReplayBroker, then calls OnIntro on each child that has a Window component. The
 * subscription ends with this GameObject through AddTo.
 */
using UniRx;
using UnityEngine;

namespace AdComm
{
    public class EnableAfterGameStarted : MonoBehaviour
    {
        // Use this for initialization
        private void Awake()
        {
            foreach ( Transform child in transform )
            {
                child.gameObject.SetActive ( false );
            }

            ReplayBroker
                .Default
                .Receive<GameController
                    .GameStartedEvent> ()
                .Subscribe ( _ => OnGameStarted () )
                .AddTo ( gameObject );
        }

        private void OnGameStarted ()
        {
            foreach ( Transform child in transform )
            {
                child.gameObject.SetActive ( true );

                var window = child.GetComponent<Window> ();
                if ( window != null )
                {
                    window.OnIntro ();
                }
            }
        }
    }
}
