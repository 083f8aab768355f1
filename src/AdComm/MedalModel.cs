/*
 * Describes one medal through its display data, its unlock conditions and an award state whose
 * text form is kept in StateString.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AdComm
{
    public class MedalModel
    {
        /// <summary>
        /// MemberwiseClone copies fields only, so the copy shares the condition array, the sprites
        /// and the Achievement dictionary.
        /// </summary>
        public MedalModel ShallowCopy()
        {
            return (MedalModel) MemberwiseClone();
        }

        public string Id;
        public string Name;
        public string StateString { get; private set; }

        public Resources.ResourceModel Group;
        public ConditionModel[] UnlockConditions;
        public Sprite TopSprite;
        public Sprite BottomSprite;
        public Sprite ResourceSprite;
        public AwardState State
        {
            get { return state; }
            set {
                // Returns early on an unchanged value, so StateString stays null until State first
                // moves off its default.
                if (value == state) return;
                state = value;
                StateString = value.ToString();
            }
        }
        public Dictionary<string, string> Achievement;

#pragma warning disable 0169
        public class AchievementData
        {
            public string Steam;
            public string GameCenter;
            public string GooglePlay;
        }
#pragma warning restore 0169
        AwardState state;
    }

}
