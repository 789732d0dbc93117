/*
 * Reads and writes JSON for type T using Newtonsoft.Json. Load first looks for an embedded
 * resource in this assembly with the given name and reads the name as a file path only when no
 * such resource exists. Save writes any object as indented JSON and replaces the file.
 */
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Fenmevan.Utils;
using System;
using System.IO;
using System.Reflection;

namespace Fenmevan {
    public class JsonManager<T> {
        /// <summary>
        /// Holds typeof(T); neither Load nor Save reads it.
        /// </summary>
        public Type Type;
        public JsonManager() {
            Type = typeof(T);
        }
        public T Load(string file) {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file);
            string json = "";
            if (stream != null) {
                using (StreamReader sr = new StreamReader(stream)) {
                    json = sr.ReadToEnd();
                }
            } else
                json = File.ReadAllText(file);
            return JsonConvert.DeserializeObject<T>(json);
        }

        public void Save(string file, object obj) {
            string json = JsonConvert.SerializeObject(obj, Formatting.Indented);
            File.WriteAllText(file, json);
        }
    }
}
