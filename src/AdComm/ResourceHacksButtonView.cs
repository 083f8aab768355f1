/*
 * Hides the button and the hacks panel at start, and shows the button whenever a HacksEvent
 * enables it. A click sets the panel active to the latest event's Enabled value.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class ResourceHacksButtonView : MonoBehaviour
    {
        public Button Btn_Hacks;
        public GameObject Go_Hacks;
        private IDisposable clickDisposable = Disposable.Empty;
        void Start()
        {
            gameObject.SetActive(false);
            Go_Hacks.gameObject.SetActive(false);
            ReplayBroker.Default.Receive<HacksEvent>().Select(evt => evt.Enabled).Subscribe((e) =>
            {
                gameObject.SetActive(e);
                // Drops the previous click handler so that only the latest value applies.
                clickDisposable.Dispose();
                clickDisposable = Btn_Hacks.OnClickAsObservable().Subscribe(_ =>
                {
                    Go_Hacks.SetActive(e);
                }).AddTo(gameObject);
            }).AddTo(gameObject);
        }
    }
}
