/*
 * Pairs a string Id with an array of condition models.
 */
namespace AdComm
{
    public class TvModel
    {
        public string Id;
        public ConditionModel[] Conditions;
    }
}
