/*
 * Loads the game's balance data at startup and holds the player's external state. Init runs one
 * download at a time: a cloud script returns a config that names a title-data key, and the data is
 * then read from a versioned file cache or fetched, decompressed and cached. The text is then
 * passed to ProcessGameDataCommand. Errors in the download stream are resubscribed by Retry(2),
 * while a processing failure wipes the cache and goes straight to the callers. The stored config
 * lets UpdateLocalization fetch per-language text later. ExternalData holds save data, currency
 * and inventory, which the mutators change while publishing item events on the UniRx message
 * broker.
 */
using System;
using System.Collections.Generic;
using Ionic.Zlib;
using Platforms;
using Platforms.Logger;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using AdComm.Command;
using System.IO;
using static Platforms.PlatformAccount;
using AdComm.JsonData;
using UniRx;
using Adic;

namespace AdComm
{
    public class DataService
    {
        public const string GAME_DATA_RESOURCE_PATH = "Data/StandaloneGameData";
        public const string DATA_VERSION_RESOURCE = "data-version";
        public const string CLOUD_SCRIPT_FUNCTION = "DataConfig";

        private const float CATALOG_TIMEOUT_SECONDS = 30f;

        private static DataService _instance;
        public static DataService Instance
        {
            // Created on first read and reused for every later access.
            get { return _instance = _instance ?? new DataService(); }
        }

        /// <summary>
        /// Per-player state; LoadTime is stamped when an instance is built, so Reset renews it as
        /// well.
        /// </summary>
        public class ExternalDataModel
        {
            public SaveGameModel SaveGameModel;
            public bool MigratingSteamData = false;

            public DateTimeOffset LoadTime = new DateTimeOffset(DateTime.UtcNow);

            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();

            public List<ItemInstance> Inventory = new List<ItemInstance>();

            public Dictionary<string, float> Volumes = new Dictionary<string, float>();

            public List<string> PlayerSegments = new List<string>();

            public void ConsumeBytes(byte[] bytes)
            {
                ConsumeByteBuffer(new FlatBuffers.ByteBuffer(bytes));
            }

            public void ConsumeByteBuffer(FlatBuffers.ByteBuffer byteBuffer)
            {
                // A buffer without the save-model identifier is ignored rather than read as a
                // save.
                if (!SaveGameModel.SaveGameModelBufferHasIdentifier(byteBuffer))
                {
                    return;
                }

                SaveGameModel saveGameModel = SaveGameModel.GetRootAsSaveGameModel(byteBuffer);

                // Only current edition of save data should be kept in memory
                if (saveGameModel.SaveVersion > this.SaveGameModel.SaveVersion)
                {
                    // Equal versions keep the held model: held 4 with incoming 4 changes nothing,
                    // while incoming 5 replaces it.
                    this.SaveGameModel = saveGameModel;
                }
            }
        }

        public readonly List<Resources.ResourceModel> Resources = new List<Resources.ResourceModel>();
        public readonly List<GeneratorData> Generators = new List<GeneratorData>();
        public readonly List<MedalModel> Medals = new List<MedalModel>();
        public readonly List<CapsuleData> Crates = new List<CapsuleData>();
        public readonly List<TvModel> Tvs = new List<TvModel>();

        public readonly List<StoreItemData> Store = new List<StoreItemData>();
        public readonly List<SegmentModel> Segments = new List<SegmentModel>();
        public readonly List<ExperimentModel> Experiments = new List<ExperimentModel>();
        public readonly List<UnlockModel> Unlocks = new List<UnlockModel>();
        public readonly List<AdModel> Ads = new List<AdModel>();
        public readonly List<PrestigeTierModel> PrestigeTiers = new List<PrestigeTierModel>();
        public readonly List<MedalRewardModel> MedalRewards = new List<MedalRewardModel>();

        public ExternalDataModel ExternalData = new ExternalDataModel();

        [Inject] private PlayFabWrapper playFab;
        [Inject] private IPlatformStore platformStore;

        private ProcessGameDataCommand processGameDataCommand;

        /// <summary>
        /// Non-null while a download runs or after it succeeded; Init queues callers on it, and a
        /// failure clears it.
        /// </summary>
        private Action onComplete;
        private Action<Exception> onError;

        private Platforms.Logger.Logger logger;

        private string dataVersion;

        /// <summary>
        /// Set only when GetGameData completes without error.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Taken from the config before the balance key is checked, so it is set even when the
        /// download fails afterwards.
        /// </summary>
        public string MinimumClientVersion;

        /// <summary>
        /// Set by GetGameDataStream; UpdateLocalization treats null as no config having been
        /// downloaded.
        /// </summary>
        private TitleDataConfigModel titleDataConfig;

        public string DataVersion
        {
            // Read once from the bundled text asset and then cached. GetGameDataStream reads this
            // before any localization can run, which fills the field that UpdateLocalization uses
            // directly.
            get { return dataVersion = dataVersion ?? UnityEngine.Resources.Load<TextAsset>(DATA_VERSION_RESOURCE).text; }
        }

        public DataService()
        {
            logger = Platforms.Logger.Logger.GetLogger(this);
            ExternalData.SaveGameModel = GetEmptySaveGameModel();
            processGameDataCommand = new ProcessGameDataCommand();
        }

        /// <summary>
        /// Runs the download once: a call during it is answered when it ends, a call after it
        /// completes at once, and a call after a failed download starts a new one.
        /// </summary>
        public void Init(Action onComplete, Action<Exception> onError)
        {
            if (initialized)
            {
                onComplete();
                return;
            }

            if (this.onComplete != null)
            {
                this.onComplete += onComplete;
                this.onError += onError;
                return;
            }

            logger.Debug("Initializing...");

            this.onError = onError;
            this.onComplete = () =>
            {
                logger.Debug("Initialization complete.");
                onComplete();
            };

            // Completion comes through this.onComplete so the log line is written before the
            // caller's callback. Only loaded data marks the service initialized; a failure clears
            // this.onComplete, so the next call downloads again.
            GetGameData().AsSingleUnitObservable().Subscribe(_ => { initialized = true; this.onComplete(); }, exception => { this.onComplete = null; this.onError(exception); });
        }

        private IObservable<Unit> GetGameData()
        {
            return Observable.Create<Unit>(observer =>
            {
                // Deletes every cached .gamedata file on a processing failure, so the next Init
                // downloads fresh data instead of reading the same cache again.
                Action<Exception> commandErrorWrapper = (exception) =>
                {
                    WipeCachedGameData();
                    observer.OnError(exception);
                };

                // Retry(2) resubscribes after a stream error, so a failed cloud-script call or
                // download gets one more attempt, and each attempt starts again from the cloud
                // script.
                return GetGameDataStream().Retry(2).Subscribe(
                    (json) =>
                    {
                        // An error reported through the wrapper has ended the stream, so the
                        // completion below is not passed on.
                        processGameDataCommand.Execute(this, json, commandErrorWrapper);
                        observer.OnNext(Unit.Default);
                        observer.OnCompleted();
                    }, observer.OnError);
            });
        }

        private IObservable<string> GetGameDataStream()
        {
            // Sends the bundled data version as the cloud script's only argument.
            var args = new Dictionary<string, string>
            {
                {"DataVersion", DataVersion}
            };
            return Observable.Create<string>(observer =>
            {
                logger.Debug("Downloading game data config for data version [{0}]", DataVersion);
                playFab.ExecuteCloudScript(CLOUD_SCRIPT_FUNCTION, args, result =>
                {
                    // A missing or empty function result counts as an error, which the retry in
                    // GetGameData resubscribes to.
                    if (result.FunctionResult == null || result.FunctionResult.ToString() == string.Empty)
                    {
                        observer.OnError(new Exception(string.Format("Unable to find game configuration data for data version [{0}]", DataVersion)));
                        return;
                    }

                    logger.Trace("Processing game data config [{0}]", result.FunctionResult);
                    try
                    {
                        titleDataConfig = JsonWrapper.DeserializeObject<TitleDataConfigModel>(result.FunctionResult.ToString());
                    }
                    catch (Exception exception)
                    {
                        observer.OnError(exception);
                        observer.OnCompleted();
                        return;
                    }

                    MinimumClientVersion = titleDataConfig.MinVersion;

                    if (string.IsNullOrEmpty(titleDataConfig.GameBalanceKey))
                    {
                        observer.OnError(new Exception(string.Format("Key [{0}] not found in title data", titleDataConfig.GameBalanceKey)));
                        return;
                    }

                    // The name joins the balance key, bundled version and config data version. For
                    // example, key "balance", bundled "5" and config "12" give
                    // "balance-5-12.gamedata" under persistentDataPath, so a change to any of the
                    // three misses the cache.
                    string resourcePath = string.Format("{0}/{1}-{2}-{3}.gamedata", Application.persistentDataPath, titleDataConfig.GameBalanceKey, DataVersion, titleDataConfig.DataVersion);

                    // The cached text is already decompressed, so it is emitted as read.
                    if (File.Exists(resourcePath))
                    {
                        string gameDataCache = File.ReadAllText(resourcePath);

                        logger.Debug("Using cached game data for config [{0}]", titleDataConfig.GameBalanceKey);
                        logger.Trace("Cached data for config [{0}]: [{1}]", resourcePath, gameDataCache);
                        observer.OnNext(gameDataCache);
                        observer.OnCompleted();
                    }
                    else
                    {
                        logger.Debug("Downloading game data for config [{0}]", titleDataConfig.GameBalanceKey);

                        playFab.GetTitleData(titleDataConfig.GameBalanceKey, dataResult =>
                        {
                            try
                            {
                                // The indexer throws if the key is absent; the catch turns that,
                                // bad base64 or a bad gzip stream into a stream error.
                                string base64Result = dataResult.Data[titleDataConfig.GameBalanceKey];

                                logger.Trace("Processing game data: [{0}]", base64Result);

                                string data = GZipStream.UncompressString(Convert.FromBase64String(base64Result));

                                // Stores the decompressed text, which is the form the cache branch
                                // reads back.
                                File.WriteAllText(resourcePath, data);
                                observer.OnNext(data);
                                observer.OnCompleted();
                            }
                            catch (Exception exception)
                            {
                                observer.OnError(exception);
                            }
                        }, error => observer.OnError(error.ToException()));
                    }
                }, error => observer.OnError(error.ToException()));
                // Unsubscribing cancels nothing; the PlayFab callbacks still run and call the
                // observer.
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Fetches one language's text only after a config has been downloaded, and the versioned
        /// download file marks that this version was already applied. onLanguageUpdated runs only
        /// when new text is written. It does not run on the cached or skipped paths, or when title
        /// data has no entry for the language.
        /// </summary>
        public void UpdateLocalization(SystemLanguage language, Action onLanguageUpdated)
        {
            if (titleDataConfig == null)
            {
                logger.Debug("Looks like data config wasn't downloaded, ignoring remote localization.");
                return;
            }

            string streamingPath = LocalizationService.GetPathForLanguage(language);
            // With streaming path P, bundled version "5" and localization version "3", this gives
            // "P-5-3.localization".
            string downloadPath = string.Format("{0}-{1}-{2}.localization", streamingPath, dataVersion, titleDataConfig.LocalizationVersion);

            if (File.Exists(downloadPath))
            {
                logger.Trace("Using cached localization [{0}] for language [{1}]", downloadPath, language);
                return;
            }

            GetLocalizationDataStream(language).Subscribe(localizationData =>
            {
                // Localization title data is base64 of gzip-compressed text, decoded the same way
                // as the game data.
                string data = GZipStream.UncompressString(Convert.FromBase64String(localizationData));

                File.WriteAllText(downloadPath, data);
                // Also overwrites the path LocalizationService reports for this language, not only
                // the versioned copy.
                File.WriteAllText(streamingPath, data);
                if (language == SystemLanguage.English)
                {
                    // For English, the fallback localizations are initialized again after its file
                    // changes.
                    LocalizationService.Instance.InitializeFallbackLocalizations();
                }

                onLanguageUpdated();
            });
        }

        private IObservable<string> GetLocalizationDataStream(SystemLanguage language)
        {
            return Observable.Create<string>(observer =>
            {
                // The key uses the bundled data version and the lower-cased enum name, e.g.
                // "localization-5-english".
                string titleKey = string.Format("localization-{0}-{1}", DataVersion, language.ToString().ToLower());
                logger.Debug("Downloading localization data [{0}].", titleKey);

                playFab.GetTitleData(titleKey, dataResult =>
                {
                    string localizationJson;
                    // A missing key completes with no value, so the subscriber writes nothing and
                    // fires no callback.
                    if (!dataResult.Data.TryGetValue(titleKey, out localizationJson))
                    {
                        logger.Warning("Unable to find localization data [{0}] from PlayFab, ignoring", titleKey);
                        observer.OnCompleted();
                        return;
                    }

                    logger.Trace("Processing localization data: [{0}]", localizationJson);
                    observer.OnNext(localizationJson);
                    observer.OnCompleted();

                }, error => observer.OnError(error.ToException()));

                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Deletes every .gamedata file in persistentDataPath, across all keys and versions, not
        /// only the current cache entry.
        /// </summary>
        private void WipeCachedGameData()
        {
            var filenames = Directory.GetFiles(Application.persistentDataPath);
            for (var i = 0; i < filenames.Length; i++)
            {
                if (filenames[i].EndsWith(".gamedata"))
                {
                    File.Delete(filenames[i]);
                }
            }
        }

        private IObservable<Unit> GetCatalog()
        {
            return Observable.Create<Unit>(observer =>
            {
                // Waits up to 30 seconds for the first Ready value and completes without emitting;
                // a timeout goes to the onError callback stored by Init.
                platformStore.Ready.Timeout(TimeSpan.FromSeconds(CATALOG_TIMEOUT_SECONDS)).Take(1).Subscribe(res =>
                {
                    observer.OnCompleted();
                }, onError);
                return Disposable.Empty;
            });
        }

        /// <summary>
        /// Clears player state only. The loaded data lists stay filled and initialized stays set,
        /// so a later Init does not download again.
        /// </summary>
        public void Reset()
        {
            ExternalData = new ExternalDataModel
            {
                SaveGameModel = GetEmptySaveGameModel()
            };

            foreach (var unlock in Unlocks)
            {
                unlock.State = AwardState.Locked;
            }

            foreach (var ad in Ads)
            {
                ad.CurrentViews.Value = 0;
                ad.ViewsToLimit.Value = 0;
                ad.TimeRemaining.Value = 0;
            }
        }

        #region MUTATORS

        /// <summary>
        /// Adds qty to an existing balance, so a negative qty lowers it; no lower bound is applied.
        /// </summary>
        public void AddOrUpdateVirtualCurrency(string id, int qty)
        {
            if (ExternalData.VirtualCurrency.ContainsKey(id))
            {
                ExternalData.VirtualCurrency[id] += qty;
            }
            else
            {
                ExternalData.VirtualCurrency.Add(id, qty);
            }
        }

        public struct ItemAddedEvent
        {
            public ItemInstance ItemInstance;
            public int RemainingUsesAdded;
        }

        /// <summary>
        /// Matches by ItemInstanceId and replaces the stored instance. The event carries the change
        /// in uses, counting null as 1: held 3 and new 5 publishes 2, and a new item with null uses
        /// publishes 1.
        /// </summary>
        public void AddOrUpdateItemInstance(ItemInstance itemInstance)
        {
            int index = ExternalData.Inventory.FindIndex(item => item.ItemInstanceId == itemInstance.ItemInstanceId);
            var before = 0;

            if (index == -1)
            {
                ExternalData.Inventory.Add(itemInstance);
            }
            else
            {
                before = ExternalData.Inventory[index].RemainingUses ?? 1;
                ExternalData.Inventory[index] = itemInstance;
            }

            MessageBroker.Default.Publish<ItemAddedEvent>(new ItemAddedEvent { ItemInstance = itemInstance, RemainingUsesAdded = (itemInstance.RemainingUses ?? 1) - before });
        }

        public struct ItemConsumedEvent
        {
            public ItemInstance ItemInstance;
            public int RemainingUsesRemoved;
        }

        /// <summary>
        /// Null uses count as a single use. The item is removed at zero or below, yet the event
        /// still fires with the requested count. The return value is clamped at 0: one use with
        /// consume 3 leaves -2 on the instance, removes it and returns 0.
        /// </summary>
        public int ConsumeItemInstance(string itemInstanceId, int consumeCount = 1)
        {
            var item = ExternalData.Inventory.Find(i => i.ItemInstanceId == itemInstanceId);

            if (item == null)
            {
                // An unknown id throws instead of returning 0.
                throw new ItemInstanceNotFoundException();
            }

            if (item.RemainingUses == null)
            {
                item.RemainingUses = 1;
            }
            item.RemainingUses -= consumeCount;

            if (item.RemainingUses <= 0)
            {
                ExternalData.Inventory.Remove(item);
            }

            MessageBroker.Default.Publish<ItemConsumedEvent>(new ItemConsumedEvent { ItemInstance = item, RemainingUsesRemoved = consumeCount });

            return Mathf.Max(item.RemainingUses ?? 1, 0);
        }

        public class ItemInstanceNotFoundException : Exception
        {
        }

        #endregion

        public SaveGameModel GetEmptySaveGameModel()
        {
            // Builds a save model with zero and empty fields; 64 is only the builder's starting
            // buffer size.
            FlatBuffers.FlatBufferBuilder builder = new FlatBuffers.FlatBufferBuilder(64);
            var savegameModel = SaveGameModel.CreateSaveGameModel(builder, 0, 0, 0, new FlatBuffers.VectorOffset(), new FlatBuffers.VectorOffset(), new FlatBuffers.VectorOffset(), new FlatBuffers.VectorOffset(), 0, new FlatBuffers.VectorOffset(), new FlatBuffers.StringOffset(), new FlatBuffers.VectorOffset(), new FlatBuffers.VectorOffset(), new FlatBuffers.VectorOffset(), false, new FlatBuffers.VectorOffset(), 0, new FlatBuffers.VectorOffset(), 0, new FlatBuffers.VectorOffset(), 0, 0);
            SaveGameModel.FinishSaveGameModelBuffer(builder, savegameModel);
            return SaveGameModel.GetRootAsSaveGameModel(builder.DataBuffer);
        }
    }
}
