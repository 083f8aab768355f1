/*
 * Three award states, stored in a byte as the values 0, 1 and 2.
 */
namespace AdComm 
{
  public enum AwardState : byte {
    Locked = 0x0,
    Unlocked = 0x1,
    Claimed = 0x2,
  }
}
