/*
 * Asks the player to rate the game with three buttons. Rate sets the rated flag, opens the store
 * page and closes; No sets the never-rate flag and closes; Later only closes.
 */
using System;
using Adic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace AdComm
{
    public class RateModal : ModalBase
    {
        public static string RATED_FLAG_KEY = "Rated";
        public static string NEVER_RATE_FLAG_KEY = "NeverRate";

        public Button Btn_Rate;
        public Button Btn_Later;
        public Button Btn_No;

        [Inject]
        private GameModel gameModel;
        
        public override void Init(params object[] args)
        {
            base.Init(args);
            MonoInjectionExtension.Inject(this);

            Btn_Rate.OnClickAsObservable().Subscribe(_ => OnClickRateGameYes()).AddTo(gameObject);
            // Later passes the click's Unit straight to CloseModal and sets no flag.
            Btn_Later.OnClickAsObservable().Subscribe(CloseModal).AddTo(gameObject);
            Btn_No.OnClickAsObservable().Subscribe(_ => PermanentClose()).AddTo(gameObject);
        }

        public void OnClickRateGameYes()
        {
            // The flag is set before the store page opens.
            gameModel.Flags[RATED_FLAG_KEY] = GameModel.FLAG_ON;
            Application.OpenURL("market://details?id=com.example.mobile.adventurecommunist.google");

            CloseModal(Unit.Default);
        }

        private void PermanentClose()
        {
            gameModel.Flags[NEVER_RATE_FLAG_KEY] = GameModel.FLAG_ON;
            CloseModal(Unit.Default);
        }
    }
}
