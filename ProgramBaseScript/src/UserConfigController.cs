using Newtonsoft.Json;
using System.IO;
using UnityEngine;

namespace Elrizo.IIS
{
    /// <summary>
    /// Loads and saves the user's settings as JSON in the persistent data path.
    /// </summary>
    public class UserConfigController : IController
    {
        private const string JSON_FILE_NAME = "/UserConfig.json";

        public override void Enable()
        {
        }

        public override void Disable()
        {
        }

        /// <summary>
        /// Null when nothing has been saved yet.
        /// </summary>
        public UserConfig LoadConfig()
        {
            string filePath = Application.persistentDataPath + JSON_FILE_NAME;
            if (!File.Exists(filePath)) return null;

            return JsonConvert.DeserializeObject<UserConfig>(File.ReadAllText(filePath));
        }

        public void SaveConfig(UserConfig config)
        {
            string filePath = Application.persistentDataPath + JSON_FILE_NAME;
            File.WriteAllText(filePath, JsonConvert.SerializeObject(config, Formatting.Indented));
        }
    }
}
