using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Backend
{
    /// <summary>
    /// What the service holds: the data file's content, kept in memory and changed by the app's saves.
    /// </summary>
    public class Store
    {
        public JObject Data { get; private set; }

        public object Lock { get; } = new object();

        public static string DataFileFromArgs(string[] args)
        {
            for (var i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--data")
                {
                    return args[i + 1];
                }
            }
            return Path.Combine(AppContext.BaseDirectory, "sample.json");
        }

        public static Store Load(string file)
        {
            return new Store { Data = JObject.Parse(File.ReadAllText(file)) };
        }
    }
}
