using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class ResourceHacksButtonView : MonoBehaviour
    {
        public Button Btn_Hacks;
        public GameObject Go_Hacks;
        void Start()
        {
            gameObject.SetActive(false);
            Go_Hacks.gameObject.SetActive(false);
            ReplayBroker.Default.Receive<HacksEvent>().Select(evt => evt.Enabled).Subscribe((e) =>
            {
                gameObject.SetActive(e);
                Btn_Hacks.OnClickAsObservable().Subscribe(_ =>
                {
                    Go_Hacks.SetActive(e);
                }).AddTo(gameObject);
            }).AddTo(gameObject);
        }
    }
}
