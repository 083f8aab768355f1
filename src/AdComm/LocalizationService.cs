/*
 * Keeps a process-wide table of translated strings and hands them out by token. SetLanguage copies
 * a language's bundled text asset into persistent storage on first use, parses that file into
 * Localizations, then signals both change streams. English is loaded once into a separate fallback
 * table the first time a language is set. Until then, TranslateToken returns empty strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UniRx;

namespace AdComm
{
	public class LocalizationService
	{
		public LocalizationService()
		{
			logger = Platforms.Logger.Logger.GetLogger(this);
		}

		public SystemLanguage CurrentLanguage { get; private set; }

		public static LocalizationService Instance
		{
			get
			{
				return instance ?? (instance = new LocalizationService());
			}
		}

		public UniRx.IObservable<LocalizationService> LocalizationChangedFirst
		{
			get
			{
				return localizationChangedFirst;
			}
		}

		public UniRx.IObservable<LocalizationService> LocalizationChangedSecond
		{
			get
			{
				return localizationChangedSecond;
			}
		}

		public void InitLanguage(SystemLanguage language)
		{
			var path = GetPathForLanguage(language);
			// An existing file is never overwritten, so a file already on disk takes precedence
			// over the bundled asset.
			if (File.Exists(path))
			{
				return;
			}

			try
			{
				// A missing resource yields null from Resources.Load, so reading .text throws and
				// lands in the catch.
				File.WriteAllText(path, UnityEngine.Resources.Load<TextAsset>("Data/Localization/" + language).text);
			}
			catch (Exception)
			{
				logger.Warning("Unable to find localization [{0}], no translations available", new object[] { CurrentLanguage });
			}
		}

		public void SetLanguage(SystemLanguage language)
		{
			if (!initialized)
			{
				InitializeFallbackLocalizations();
				initialized = true;
			}

			logger.Debug("Setting language to [{0}]", new object[] { language });
			Localizations.Clear();
			// Outside the editor, Unknown becomes English; in the editor, Unknown is kept as is.
			CurrentLanguage = Application.isEditor || language != SystemLanguage.Unknown ? language : SystemLanguage.English;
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
				// Literal backslash-n sequences become real line breaks. Add would throw on a
				// duplicate key, but the parsed dictionary cannot hold duplicates.
				Localizations.Add(keyValuePair.Key, keyValuePair.Value.Replace("\\n", "\n"));
			}

			// Subjects notify synchronously, so every subscriber to the first stream has run
			// before any subscriber to the second stream is notified.
			localizationChangedFirst.OnNext(this);
			localizationChangedSecond.OnNext(this);
		}

		public string TranslateTokenFormat(string token, object arg1)
		{
			return string.Format(TranslateToken(token), arg1);
		}

		public string TranslateTokenFormat(string token, object arg1, object arg2)
		{
			return string.Format(TranslateToken(token), arg1, arg2);
		}

		public string TranslateTokenFormat(string token, object arg1, object arg2, object arg3)
		{
			return string.Format(TranslateToken(token), arg1, arg2, arg3);
		}

		public string TranslateToken(string token, object arg1)
		{
			return TranslateToken(string.Format(token, arg1));
		}

		public string TranslateToken(string token)
		{
			if (!initialized)
			{
				return string.Empty;
			}

			try
			{
				string result;
				// Lookup order is the current language, then English. For example, a token "foo"
				// missing from both returns "[foo]" wrapped in a color tag, so missing keys stay
				// visible.
				if (!Localizations.TryGetValue(token, out result) && !fallbackLocalizations.TryGetValue(token, out result))
				{
					result = string.Format("<color=#FF00B9FF>[{0}]</color>", token);
				}

				return result;
			}
			catch (ArgumentNullException)
			{
				logger.Warning("null token sent to TranslateToken", new object[0]);
				return string.Empty;
			}
		}

		public static string GetPathForLanguage(SystemLanguage language)
		{
			// Example: German maps to persistentDataPath/german.localization.
			return string.Format("{0}/{1}.localization", Application.persistentDataPath, language.ToString().ToLower());
		}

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
				// The fallback table is cleared only after parsing succeeds, and cleared again on
				// any failure, so a failed load leaves no fallbacks.
				fallbackLocalizations.Clear();
				foreach (var keyValuePair in dictionary)
				{
					fallbackLocalizations.Add(keyValuePair.Key, keyValuePair.Value.Replace("\\n", "\n"));
				}
			}
			catch (Exception ex)
			{
				logger.Error("Unable to find default localizations: [{0}]", new object[] { ex.Message });
				fallbackLocalizations.Clear();
			}
		}

		public Dictionary<string, string> Localizations = new Dictionary<string, string>(StringComparer.Ordinal);

		private Platforms.Logger.Logger logger;

		private static LocalizationService instance;

		private bool initialized;

		private Dictionary<string, string> fallbackLocalizations = new Dictionary<string, string>(StringComparer.Ordinal);

		private Subject<LocalizationService> localizationChangedFirst = new Subject<LocalizationService>();

		private Subject<LocalizationService> localizationChangedSecond = new Subject<LocalizationService>();
	}
}
