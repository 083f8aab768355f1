/*
 * Gives an extension one hook that receives a KongregateAnalyticService to attach its data to.
 */
namespace AdComm.Analytic.Kongregate 
{
  using Adic;
  using UnityEngine;
  
  public interface IKongregateAnalyticExtension {
    void WireData(KongregateAnalyticService service);
  }
}
