/*
 * Gives an extension one hook that receives the StatisticService to attach its data to.
 */
namespace AdComm.Extension.Statistic 
{
  using Adic;
  
  public interface IStatisticExtension {
    void WireData(StatisticService service);
  }
}
