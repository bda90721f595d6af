/*
 * Keeps the general settings (GPS port, GPS baud rate and unit system) as string pairs in a static
 * dictionary that mirrors AppSettings.xml under Program.AppPath. The static constructor runs on
 * first use of any member. It creates the file with empty defaults if it is missing, then reads
 * every child of configuration/appSettings. The typed properties read and write only the
 * dictionary, and nothing reaches disk until Save rewrites the whole file from it. A getter that
 * finds its key missing adds it, so the next Save writes that key too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ZendeTra.GPS;

namespace ZendeTra.UI
{
    public class AppSettings
    {
        /// <summary>
        /// Holds each key's raw text exactly as stored in the file; the int and enum properties
        /// parse it again on every read.
        /// </summary>
        private static Dictionary<string, string> mSettings;
        private static string mSettingsPath;

        /// <summary>
        /// Any failure here is shown to the user and swallowed, so callers never see an exception
        /// and the properties fall back to their defaults. Such failures include a missing
        /// appSettings node, a malformed entry or a duplicate key.
        /// </summary>
        static AppSettings()
        {
            try
            {
                mSettings = new Dictionary<string, string>();
                mSettingsPath = Path.Combine(Program.AppPath, "AppSettings.xml");
                
                if (!File.Exists(mSettingsPath))
                {
                    // The wait cursor covers only the file-creation path; the reset after the
                    // catch restores the default cursor on success and on failure.
                    Cursor.Current = Cursors.WaitCursor;
                    // createSettingsFile throws on failure. The catch below shows its message, and
                    // mSettings then stays empty.
                    createSettingsFile();
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(mSettingsPath);

                // SelectSingleNode returns null when there is no configuration/appSettings
                // element, and ChildNodes then throws into the catch. The appState section that
                // createSettingsFile also writes is not read.
                XmlNodeList nodes = doc.SelectSingleNode("//configuration/appSettings").ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    // Each child needs both key and value attributes. A child without them, such
                    // as an XML comment, or a repeated key throws here, and the entries added
                    // before it stay in the dictionary.
                    mSettings.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
            Cursor.Current = Cursors.Default;
        }

        #region General Settings
        public static string GpsPort
        {
            get
            {
                // A missing key is added with an empty value so that Save writes it back; every
                // property below follows the same pattern.
                if (!mSettings.ContainsKey("GpsPort"))
                {
                    mSettings.Add("GpsPort", string.Empty);
                    return string.Empty;
                }

                return mSettings["GpsPort"];
            }
            set { mSettings["GpsPort"] = value; }
        }

        public static int GpsBaudRate
        {
            get
            {
                if (!mSettings.ContainsKey("GpsBaudRate"))
                {
                    mSettings.Add("GpsBaudRate", string.Empty);
                    return 0;
                }

                // An empty value means not configured and reads as 0. Non-numeric text such as
                // "fast" makes int.Parse throw a FormatException to the caller.
                if (string.IsNullOrEmpty(mSettings["GpsBaudRate"]))
                {
                    return 0;
                }
                else
                {
                    return int.Parse(mSettings["GpsBaudRate"]);
                }
            }
            set { mSettings["GpsBaudRate"] = value.ToString(); }
        }

        public static UnitSystem UnitSystem
        {
            get
            {
                if (!mSettings.ContainsKey("UnitSystem"))
                {
                    mSettings.Add("UnitSystem", "metric");
                    return UnitSystem.Metric;
                }

                switch (mSettings["UnitSystem"].ToLower())
                {
                    case "metric":
                        return UnitSystem.Metric;

                    case "english":
                        return UnitSystem.English;

                    default:

                        // Any other text is replaced by "metric" in memory, including the empty
                        // value in a freshly created file. So a new file reads as Metric, and the
                        // next Save writes "metric".
                        mSettings["UnitSystem"] = "metric";
                        return UnitSystem.Metric;
                }
            }
            set
            {
                // Only the two listed members are written; any other value leaves the stored text
                // unchanged.
                switch(value)
                {
                    case UnitSystem.Metric:
                        mSettings["UnitSystem"] = "metric";
                        break;

                    case UnitSystem.English:
                        mSettings["UnitSystem"] = "english";
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rewrites the file from the dictionary. Errors are caught here and shown.
        /// </summary>
        public static void Save()
        {
            XmlWriter writer = null;

            try
            {
                writer = XmlWriter.Create(mSettingsPath);
                writer.WriteStartDocument();
                writer.WriteStartElement("configuration");
                writer.WriteStartElement("appSettings");
                // Keys are written in the dictionary's enumeration order, and only an appSettings
                // section is produced. The appState section from createSettingsFile is therefore
                // gone after the first Save.
                foreach (KeyValuePair<string, string> setting in mSettings)
                {
                    writer.WriteStartElement("add");
                    writer.WriteAttributeString("key", setting.Key);
                    writer.WriteAttributeString("value", setting.Value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                writer = null;
            }
            catch
            {
                if (writer != null)
                {
                    writer.Close();
                }
                Program.ShowError("Error", "Error saving application settings.");
            }
        }

        /// <summary>
        /// Writes appSettings with GpsPort, GpsBaudRate and UnitSystem all empty, plus an appState
        /// section of map-view keys that the loader does not read. On failure it closes the writer
        /// and throws a new exception with a fixed message in place of the original.
        /// </summary>
        private static void createSettingsFile()
        {
            XmlWriter writer = null;

            try
            {

                writer = XmlWriter.Create(mSettingsPath);
                writer.WriteStartDocument();
                writer.WriteStartElement("configuration");
                writer.WriteStartElement("appSettings");
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "GpsPort");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "GpsBaudRate");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "UnitSystem");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("appState");
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "MapViewLastLatitude");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "MapViewLastLongitude");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "MapViewLastMapPath");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Close();
                writer = null;
            }
            catch
            {
                if (writer != null)
                {
                    writer.Close();
                }
                throw new Exception("Error creating application settings file.");
            }
        }
    }
}
