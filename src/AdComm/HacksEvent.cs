/*
 * Message published during PlayFab import with the parsed read-only hacks flag.
 */
namespace AdComm
{
    public class HacksEvent
    {
        public bool Enabled;
    }
}
