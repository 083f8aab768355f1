/*
 * Import extension that reports itself disabled for every platform; its Go throws
 * NotSupportedException, so callers must check EnabledForPlatform before calling it.
 */
using System;
using static AdComm.DataService;
using Platforms;
using UniRx;

namespace AdComm.Extension.DataImport
{
    public class DataImportNull : IDataImportExtension
    {
        public bool EnabledForPlatform ( PlatformType platformType )
        {
            return false;
        }

        public int ExecutionOrder { get { return 0; } }

        public IObservable<Unit> Go ( ExternalDataModel currentModel )
        {
            throw new NotSupportedException ();
        }
    }
}
