using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx;

namespace AdComm
{
	// Token: 0x020000EC RID: 236
	public class LocalizationService
	{
		// Token: 0x060006AF RID: 1711 RVA: 0x00027B17 File Offset: 0x00025D17
		public LocalizationService()
		{
			logger = Platforms.Logger.Logger.GetLogger(this);
		}

		// Token: 0x170000C7 RID: 199
		// (get) Token: 0x060006B0 RID: 1712 RVA: 0x00027B3F File Offset: 0x00025D3F
		// (set) Token: 0x060006B1 RID: 1713 RVA: 0x00027B47 File Offset: 0x00025D47
		public SystemLanguage CurrentLanguage { get; private set; }

		// Token: 0x170000C8 RID: 200
		// (get) Token: 0x060006B2 RID: 1714 RVA: 0x00027B50 File Offset: 0x00025D50
		public static LocalizationService Instance
		{
			get
			{
				return instance ?? (instance = new LocalizationService());
			}
		}

		// Token: 0x170000C9 RID: 201
		// (get) Token: 0x060006B3 RID: 1715 RVA: 0x00027B66 File Offset: 0x00025D66
		public UniRx.IObservable<LocalizationService> LocalizationChangedFirst
		{
			get
			{
				return localizationChangedFirst;
			}
		}

		// Token: 0x170000CA RID: 202
		// (get) Token: 0x060006B4 RID: 1716 RVA: 0x00027B6E File Offset: 0x00025D6E
		public UniRx.IObservable<LocalizationService> LocalizationChangedSecond
		{
			get
			{
				return localizationChangedSecond;
			}
		}

		// Token: 0x060006B5 RID: 1717 RVA: 0x00027B78 File Offset: 0x00025D78
		public void InitLanguage(SystemLanguage language)
		{
			var path = GetPathForLanguage(language);
			if (File.Exists(path))
			{
				// An existing local copy is never overwritten, so a bundled table that changes
				// later is not picked up for this language.
				return;
			}

			try
			{
				File.WriteAllText(path, UnityEngine.Resources.Load<TextAsset>("Data/Localization/" + language).text);
			}
			catch (Exception)
			{
				// A missing resource leaves no local file, and SetLanguage then falls back to an
				// empty table.
				logger.Warning("Unable to find localization [{0}], no translations available", new object[] { CurrentLanguage });
			}
		}

		// Token: 0x060006B6 RID: 1718 RVA: 0x00027C08 File Offset: 0x00025E08
		public void SetLanguage(SystemLanguage language)
		{
			if (!initialized)
			{
				// English is loaded only once, on the first SetLanguage; calling
				// InitializeFallbackLocalizations directly reloads it.
				InitializeFallbackLocalizations();
				initialized = true;
			}

			logger.Debug("Setting language to [{0}]", new object[] { language });
			Localizations.Clear();
			// Unknown becomes English outside the editor; in the editor the requested language is
			// kept as given, even Unknown.
			CurrentLanguage = Application.isEditor || language != SystemLanguage.Unknown ? language : SystemLanguage.English;
			// Copies the bundled table to local storage on first use, so the read below goes to
			// the local copy rather than the resource.
			InitLanguage(CurrentLanguage);
			Dictionary<string, string> dictionary;
			try
			{
				var content = File.ReadAllText(GetPathForLanguage(CurrentLanguage));
				dictionary = SimpleConfigFile.LoadConfigString(content, true);
			}
			catch (Exception)
			{
				logger.Warning("Unable to find localization [{0}], no translations available", new object[] { CurrentLanguage });
				dictionary = new Dictionary<string, string>();
			}

			foreach (var keyValuePair in dictionary)
			{
				// The table stores line breaks as the two characters backslash and n; they are
				// turned into real newlines here, the same way as in the fallback table.
				Localizations.Add(keyValuePair.Key, keyValuePair.Value.Replace("\\n", "\n"));
			}

			// First subscribers such as labels are told before second subscribers, so code on the
			// second stream sees already refreshed text.
			localizationChangedFirst.OnNext(this);
			localizationChangedSecond.OnNext(this);
		}

		// Token: 0x060006B7 RID: 1719 RVA: 0x00027D0C File Offset: 0x00025F0C
		public string TranslateTokenFormat(string token, object arg1)
		{
			return string.Format(TranslateToken(token), arg1);
		}

		// Token: 0x060006B8 RID: 1720 RVA: 0x00027D1B File Offset: 0x00025F1B
		public string TranslateTokenFormat(string token, object arg1, object arg2)
		{
			return string.Format(TranslateToken(token), arg1, arg2);
		}

		// Token: 0x060006B9 RID: 1721 RVA: 0x00027D2B File Offset: 0x00025F2B
		public string TranslateTokenFormat(string token, object arg1, object arg2, object arg3)
		{
			return string.Format(TranslateToken(token), arg1, arg2, arg3);
		}

		// Token: 0x060006BA RID: 1722 RVA: 0x00027D3E File Offset: 0x00025F3E
		public string TranslateToken(string token, object arg1)
		{
			// The token is formatted before lookup, so arg1 picks the key, for example
			// "resource.{0}.singular" with "oil".
			return TranslateToken(string.Format(token, arg1));
		}

		// Token: 0x060006BB RID: 1723 RVA: 0x00027D54 File Offset: 0x00025F54
		public string TranslateToken(string token)
		{
			if (!initialized)
			{
				// Before the first SetLanguage every token translates to an empty string.
				return string.Empty;
			}

			try
			{
				string result;
				// Lookup order is the current language, then English; a key missing from both is
				// shown as the bracketed token in magenta, for example "[shop.title]".
				if (!Localizations.TryGetValue(token, out result) && !fallbackLocalizations.TryGetValue(token, out result))
				{
					result = string.Format("<color=#FF00B9FF>[{0}]</color>", token);
				}

				return result;
			}
			catch (ArgumentNullException)
			{
				// Dictionary lookup throws on a null key; this turns that into a warning and empty
				// text.
				logger.Warning("null token sent to TranslateToken", new object[0]);
				return string.Empty;
			}
		}

		// Token: 0x060006BC RID: 1724 RVA: 0x00027DD0 File Offset: 0x00025FD0
		public static string GetPathForLanguage(SystemLanguage language)
		{
			// The file name is the lowercased enum name, for example English gives
			// "english.localization" under persistentDataPath.
			return string.Format("{0}/{1}.localization", Application.persistentDataPath, language.ToString().ToLower());
		}

		// Token: 0x060006BD RID: 1725 RVA: 0x00027E20 File Offset: 0x00026020
		public void InitializeFallbackLocalizations()
		{
			try
			{
				var pathForLanguage = GetPathForLanguage(SystemLanguage.English);
				if (!File.Exists(pathForLanguage))
				{
					var text = UnityEngine.Resources.Load<TextAsset>("Data/Localization/English").text;
					File.WriteAllText(pathForLanguage, text);
				}

				var content = File.ReadAllText(pathForLanguage);
				var dictionary = SimpleConfigFile.LoadConfigString(content, true);
				fallbackLocalizations.Clear();
				foreach (var keyValuePair in dictionary)
				{
					fallbackLocalizations.Add(keyValuePair.Key, keyValuePair.Value.Replace("\\n", "\n"));
				}
			}
			catch (Exception ex)
			{
				logger.Error("Unable to find default localizations: [{0}]", new object[] { ex.Message });
				// After a failure the fallback is left empty rather than partly filled.
				fallbackLocalizations.Clear();
			}
		}

		// Token: 0x04000336 RID: 822
		public Dictionary<string, string> Localizations = new Dictionary<string, string>(StringComparer.Ordinal);

		// Token: 0x04000337 RID: 823
		private Platforms.Logger.Logger logger;

		// Token: 0x04000338 RID: 824
		private static LocalizationService instance;

		private bool initialized;

		// Token: 0x04000339 RID: 825
		private Dictionary<string, string> fallbackLocalizations = new Dictionary<string, string>(StringComparer.Ordinal);

		// Token: 0x0400033A RID: 826
		private Subject<LocalizationService> localizationChangedFirst = new Subject<LocalizationService>();

		// Token: 0x0400033B RID: 827
		private Subject<LocalizationService> localizationChangedSecond = new Subject<LocalizationService>();
	}
}
