/*
 * One experiment reward: its type, numeric value, text and the resources it targets.
 */
using System;
using System.Collections.Generic;

namespace AdComm
{
    public class ExperimentRewardModel
    {
        public ExperimentModel.ERewardType Type;

        public double Value;

        public string Description;

        public List<Resources.ResourceModel> Resources;
    }
}
