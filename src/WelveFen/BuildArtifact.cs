/*
 * Holds build metadata that is written as JSON to a text asset under Resources and read back at
 * runtime. Save passes the instance to MiniJSON's serializer and writes the result to the asset.
 * Load reads the resource as a TextAsset and hands its text to the string overload, which fills
 * each field from the parsed dictionary with a fallback. A missing resource or empty text yields a
 * default instance, with an error logged only outside the editor; parsed data with no project
 * yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelveFen.MiniJSON;
using UnityEngine;

namespace WelveFen
{
    [Serializable]
    public sealed class BuildArtifact
    {
        /// <summary>
        /// Save writes to this path relative to the process working directory, while Load uses the
        /// resource name, which leaves out the Resources folder and the .txt extension as
        /// Resources.Load expects.
        /// </summary>
        private const string BUILD_FULL_PATH = "Assets/Resources/build.artifact.txt";
        private const string BUILD_RESOURCE_PATH = "build.artifact";
        public string project;
        public string timestamp;
        public string version = "<unknown>";
        public string branch = "<unknown>";
        public string commit = "<unknown>";

        public override string ToString()
        {
            return string.Format("BuildArtifact [project={0}, version={1}, branch={2}, commit={3}, timestamp={4}]",
                project,
                version,
                branch,
                commit,
                timestamp);
        }

        public void Save()
        {
            try
            {
                using (var sw = new StreamWriter(BUILD_FULL_PATH))
                {
                    var json = Json.Serialize(this);
                    sw.WriteLine(json);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("Could not save build artifact {0}", BUILD_FULL_PATH));
                Debug.LogError(e);
            }
        }

        #region Load Methods

        public static BuildArtifact Load()
        {
            // Loads the build artifact from the Resources folder.
            var buildFile = Resources.Load(BUILD_RESOURCE_PATH) as TextAsset;
            if (buildFile != null)
            {
                return Load(buildFile.text);
            }

            if (!Application.isEditor)
            {
                Debug.LogErrorFormat("Unable to load build artifact [{0}]",
                    BUILD_RESOURCE_PATH);
            }

            return new BuildArtifact();
        }

        public static BuildArtifact Load(string json)
        {
            var artifact = new BuildArtifact();
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // If the JSON is not an object, data is null and every TryGet falls back
                    // through its catch, so project ends up empty and the method returns null.
                    var data = Json.Deserialize(json) as Dictionary<string, object>;
                    artifact.project = TryGet(data, "project", string.Empty);
                    artifact.timestamp = TryGet(data, "timestamp", string.Empty);
                    artifact.version = TryGet(data, "version", "<unknown>");
                    artifact.branch = TryGet(data, "branch", "<unknown>");
                    artifact.commit = TryGet(data, "commit", "<unknown>");

                    if (string.IsNullOrEmpty(artifact.project))
                    {
                        Debug.LogErrorFormat("Build artifact [{0}] is null", BUILD_RESOURCE_PATH);
                        return null;
                    }
                }
                catch (Exception e)
                {
                    // When parsing throws, the partly filled artifact is still returned, not null.
                    Debug.LogErrorFormat("Could not parse build artifact [{0}]", BUILD_RESOURCE_PATH);
                    Debug.LogError(e);
                }
            }
            else
            {
                if (!UnityEngine.Application.isEditor)
                {
                    Debug.LogErrorFormat("Unable to load build artifact [{0}]",
                        BUILD_RESOURCE_PATH);
                }
            }
            return artifact;
        }

        private static T TryGet<T>(IDictionary<string, object> data, string key, T defaultValue)
        {
            try
            {
                // A missing key or a value of another type throws here and gives the default, but
                // a JSON null passes the cast and gives null.
                return (T) data[key];
            }
            catch
            {
                return defaultValue;
            }
        }

        #endregion Load Methods
    }
}
