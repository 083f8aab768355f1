/*
 * Declares an import step with a per-platform enable check, an integer ordering value, and an
 * observable Go run against the current external data model.
 */
namespace AdComm.Extension.DataImport 
{
  using System;
  using Adic;
  using UniRx;
  
  public interface IDataImportExtension {
    Boolean EnabledForPlatform(Platforms.PlatformType platformType);
    Int32 ExecutionOrder { get; } 
    IObservable<Unit> Go(DataService.ExternalDataModel currentModel);
  }
}
