/*
 * Carries a single field naming the kind of reset; a default struct holds NA, the zero value.
 */
namespace AdComm.Command 
{
  public struct HardResetEvent {
    public EType ResetType;
    public enum EType  : int {
      NA = 0x0,
      BalanceChange = 0x1,
      DataFormatChange = 0x2,
      Manual = 0x3,
    }
  }
}
