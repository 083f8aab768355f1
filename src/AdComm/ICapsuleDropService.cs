/*
 * Declares two operations: wiring a CapsuleModel, and a parameterless daily reset.
 */
namespace AdComm 
{
  using Adic;
  
  public interface ICapsuleDropService {
    void WireCapsule(CapsuleModel crate);
    void DailyReset();
  }
}
