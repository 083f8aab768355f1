/*
 * Contract for a save backend. It has a per-platform enable check and a SaveLocation. Initialize
 * takes the SaveService and a logger, Save takes raw bytes with a completion callback, and Wipe
 * returns an observable.
 */
namespace AdComm.Service.Save.Extension 
{
  using System;
  using Platforms.Logger;
  using UniRx;

  public interface ISaveServiceExtension {
    bool EnabledForPlatform(Platforms.PlatformType platformType);
    SaveService.SaveLocation SaveLocation { get; } 
    void Initialize(SaveService saveService, Logger logger);
    void Save(byte[] data, Action onFlushComplete);
    IObservable<Unit> Wipe();
  }
}
