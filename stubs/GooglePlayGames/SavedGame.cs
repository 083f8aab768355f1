// Google Play Games stand-in: saved games, kept as files in persistentDataPath/gpg-saves (GooglePlayGames.BasicApi.SavedGame).
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SavedGameRequestStatus
	{
		Success = 1,
		AuthenticationError = -3,
		BadInputError = -4,
	}

	public enum ConflictResolutionStrategy
	{
	}

	public interface ISavedGameMetadata
	{
		string Filename { get; }
	}

	public struct SavedGameMetadataUpdate
	{
		public string UpdatedDescription;
		public TimeSpan? UpdatedPlayedTime;

		public class Builder
		{
			SavedGameMetadataUpdate update;

			public Builder WithUpdatedDescription(string description)
			{
				update.UpdatedDescription = description;
				return this;
			}

			public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
			{
				update.UpdatedPlayedTime = playedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return update;
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void Delete(ISavedGameMetadata metadata);
	}

	/// <summary>One save: its data file, and its description and played time beside it.</summary>
	class FileSavedGame : ISavedGameMetadata
	{
		public string Filename { get; set; }
		public string Description { get; set; }
		public TimeSpan TotalTimePlayed { get; set; }
	}

	class FileSavedGameClient : ISavedGameClient
	{
		readonly Func<bool> signedIn;

		public FileSavedGameClient(Func<bool> signedIn)
		{
			this.signedIn = signedIn;
		}

		static string PathOf(string filename)
		{
			var dir = Path.Combine(Application.persistentDataPath, "gpg-saves");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, filename);
		}

		FileSavedGame Read(string filename)
		{
			var meta = new FileSavedGame { Filename = filename, Description = "" };
			var info = PathOf(filename) + ".meta";
			if (File.Exists(info))
			{
				var lines = File.ReadAllLines(info);
				meta.Description = lines[0];
				meta.TotalTimePlayed = TimeSpan.FromTicks(long.Parse(lines[1]));
			}
			return meta;
		}

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			if (!signedIn())
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
			else if (string.IsNullOrEmpty(filename))
				completedCallback(SavedGameRequestStatus.BadInputError, null);
			else
				completedCallback(SavedGameRequestStatus.Success, Read(filename));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			if (!signedIn())
			{
				// A failed read passes no data, as the plugin does.
				completedCallback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			var file = PathOf(metadata.Filename);
			completedCallback(SavedGameRequestStatus.Success, File.Exists(file) ? File.ReadAllBytes(file) : new byte[0]);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!signedIn())
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			var old = Read(metadata.Filename);
			File.WriteAllBytes(PathOf(metadata.Filename), updatedBinaryData);
			File.WriteAllLines(PathOf(metadata.Filename) + ".meta", new[]
			{
				updateForMetadata.UpdatedDescription ?? old.Description,
				(updateForMetadata.UpdatedPlayedTime ?? old.TotalTimePlayed).Ticks.ToString(),
			});
			callback(SavedGameRequestStatus.Success, Read(metadata.Filename));
		}

		public void Delete(ISavedGameMetadata metadata)
		{
			File.Delete(PathOf(metadata.Filename));
			File.Delete(PathOf(metadata.Filename) + ".meta");
		}
	}
}
