// Replacement for the HugsLib library mod: setting handles, stored in an XML file between starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HugsLib.Settings
{
    public class ModSettingsManager
    {
        private string file;
        private XElement stored = new XElement("settings");
        public List<ModSettingsPack> packs = new List<ModSettingsPack>();

        public void Load(string path)
        {
            file = path;
            if (File.Exists(path))
            {
                stored = XElement.Load(path);
            }
        }
        public ModSettingsPack GetModSettings(string modId)
        {
            // Each call adds a new pack, even for a known mod id; HugsLib returns that id's
            // existing pack.
            ModSettingsPack pack = new ModSettingsPack { ModId = modId, stored = stored.Element(modId) };
            packs.Add(pack);
            return pack;
        }
        public void SaveChanges() => new XElement("settings", packs.Select(p =>
            new XElement(p.ModId, p.Handles.Select(h => new XElement(h.Name, h.StringValue))))).Save(file);
    }

    public class ModSettingsPack
    {
        public string ModId, EntryName;
        internal XElement stored;
        public List<SettingHandle> Handles = new List<SettingHandle>();

        public SettingHandle<T> GetHandle<T>(string settingName, string title, string description, T defaultValue)
        {
            SettingHandle<T> handle = new SettingHandle<T> { Name = settingName, Title = title, Description = description, Value = defaultValue };
            string saved = stored?.Element(settingName)?.Value;
            if (saved != null)
            {
                handle.StringValue = saved;
            }
            Handles.Add(handle);
            return handle;
        }
    }

    public abstract class SettingHandle
    {
        public string Name, Title, Description;
        public abstract string StringValue { get; set; }
    }

    public class SettingHandle<T> : SettingHandle
    {
        /// <summary>
        /// A plain field, so setting it runs no change callback, unlike a HugsLib handle's Value.
        /// </summary>
        public T Value;
        public override string StringValue
        {
            get => Convert.ToString(Value, CultureInfo.InvariantCulture);
            set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
        public static implicit operator T(SettingHandle<T> handle) => handle.Value;
    }
}
