/*
 * Yes/no/cancel prompt. Init fills the texts from an AskModel and registers the modal. Each button
 * press publishes its choice on OnClick and then closes the modal, so callers subscribe to OnClick
 * to learn the answer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TMPro;

namespace AdComm
{
    public class QuestionModal : ModalBase
    {
        public TMP_Text Txt_Header, Txt_Message;
        public Button Btn_Yes;
        public TMP_Text Txt_Yes;
        public Button Btn_No;
        public TMP_Text Txt_No;
        public Button Btn_Cancel;

        [NonSerialized]
        public Subject<ClickedButton> OnClick = new Subject<ClickedButton>();

        public enum ClickedButton
        {
            Yes,
            No,
            Cancel
        }

        void Start()
        {
            Btn_Yes.onClick.AsObservable().Subscribe(_ => OnButtonClicked(ClickedButton.Yes));
            Btn_No.onClick.AsObservable().Subscribe(_ => OnButtonClicked(ClickedButton.No));
            Btn_Cancel.onClick.AsObservable().Subscribe(_ => OnButtonClicked(ClickedButton.Cancel));
        }

        public override void Init(params object[] args)
        {
            // If args[0] is not an AskModel, nothing happens: the texts stay unchanged and the
            // modal is never activated or registered.
            AskModel m = args[0] as AskModel;

            if(m != null)
            {
                Txt_Header.text = m.Header;
                Txt_Message.text = m.Question;
                Txt_Yes.text = m.YesButton;
                Txt_No.text = m.NoButton;

                gameObject.SetActive(true);
                base.Init(args);
            }
        }

        void OnButtonClicked(ClickedButton button)
        {
            // The answer is published before the close animation starts, so subscribers get it
            // while the modal is still open.
            OnClick.OnNext(button);
            CloseModal(Unit.Default);
        }

        public class AskModel
        {
            public string Header;
            public string Question;
            public string YesButton = "yes";
            public string NoButton = "no";
            public bool CancelIsNo = true;
        }
    }
}
