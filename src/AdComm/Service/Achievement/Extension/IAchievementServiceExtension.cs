/*
 * Declares an extension identified by a string key that reports a Double progress value for an
 * achievement id.
 */
namespace AdComm.Service.Achievement.Extension 
{
  using System;
  using Adic;
  
  public interface IAchievementServiceExtension {
    String ServiceKey { get; } 
    void ReportProgress(String achievementId, Double progress);
  }
}
