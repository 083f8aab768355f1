/*
 * Declares a reset step with a per-platform enable check and an Execute that returns an observable
 * of Unit.
 */
namespace AdComm.Extension.HardReset 
{
  using System;
  using Adic;
  using UniRx;
  
  public interface IHardResetExtension {
    Boolean EnabledForPlatform(Platforms.PlatformType platform);
    IObservable<Unit> Execute();
  }
}
