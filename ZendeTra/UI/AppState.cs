/*
 * Keeps state between sessions in a static dictionary mirrored by AppState.xml under
 * Program.AppPath: the last map opened, the last latitude and longitude, and the last detail
 * level. It follows the same load, read and Save pattern as AppSettings, but under a
 * configuration/appState element. The properties work only on the dictionary, and Save writes it
 * out. The numeric getters return -1 when a value is missing or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Windows.Forms;



namespace ZendeTra.UI
{
    public class AppState
    {
        /// <summary>
        /// Holds raw strings as stored; the numeric properties parse them on each read.
        /// </summary>
        private static Dictionary<string, string> mState;
        private static string mStatePath;

        /// <summary>
        /// Runs once, on first use of any member. If loading fails, the error is shown and mState
        /// is left empty, so the properties read as unset.
        /// </summary>
        static AppState()
        {
            try
            {
                mState = new Dictionary<string, string>();
                mStatePath = Path.Combine(Program.AppPath, "AppState.xml");
                
                if (!File.Exists(mStatePath))
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // A failure inside createStateFile is shown there and not thrown, so the Load
                    // below still runs. If no file was written, Load throws and a second error is
                    // shown.
                    createStateFile();
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(mStatePath);

                XmlNodeList nodes = doc.SelectSingleNode("//configuration/appState").ChildNodes;

                foreach (XmlNode node in nodes)
                {
                    // A child lacking key or value, or a repeated key, throws into the catch; the
                    // entries read before it are kept.
                    mState.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }
            catch (Exception ex)
            {
                Program.ShowError("Error", ex.Message);
            }
            Cursor.Current = Cursors.Default;
        }

        public static string LastMapOpened
        {
            get
            {
                // A missing key is added with an empty value so the next Save writes it.
                if (!mState.ContainsKey("LastMapOpened"))
                {
                    mState.Add("LastMapOpened", string.Empty);
                    return string.Empty;
                }

                return mState["LastMapOpened"];
            }
            set { mState["LastMapOpened"] = value; }
        }

        public static decimal LastLatitude
        {
            get
            {
                if (!mState.ContainsKey("LastLatitude"))
                {
                    mState.Add("LastLatitude", string.Empty);
                    return -1;
                }

                // Both empty and missing read as -1. decimal.Parse and the setter's ToString both
                // use the current culture, so values round-trip only while that culture stays the
                // same.
                if (!string.IsNullOrEmpty(mState["LastLatitude"]))
                {
                    return decimal.Parse(mState["LastLatitude"]);
                }
                else { return -1; }
            }
            set { mState["LastLatitude"] = value.ToString(); }
        }

        public static decimal LastLongitude
        {
            get
            {
                if (!mState.ContainsKey("LastLongitude"))
                {
                    mState.Add("LastLongitude", string.Empty);
                    return -1;
                }

                if (!string.IsNullOrEmpty(mState["LastLongitude"]))
                {
                    return decimal.Parse(mState["LastLongitude"]);
                }
                else { return -1; }
            }
            set { mState["LastLongitude"] = value.ToString(); }
        }

        public static int LastDetailLevel
        {
            get
            {
                if (!mState.ContainsKey("LastDetailLevel"))
                {
                    mState.Add("LastDetailLevel", string.Empty);
                    return -1;
                }

                // Non-numeric text makes int.Parse throw a FormatException, which reaches the
                // caller.
                if (!string.IsNullOrEmpty(mState["LastDetailLevel"]))
                {
                    return int.Parse(mState["LastDetailLevel"]);
                }
                else { return -1; }
            }
            set { mState["LastDetailLevel"] = value.ToString(); }
        }

        /// <summary>
        /// Rewrites AppState.xml from the dictionary with only an appState section. Errors are
        /// shown rather than thrown, and the in-memory values are left as they were.
        /// </summary>
        public static void Save()
        {
            XmlWriter writer = null;

            try
            {
                writer = XmlWriter.Create(mStatePath);
                writer.WriteStartDocument();
                writer.WriteStartElement("configuration");
                writer.WriteStartElement("appState");
                foreach (KeyValuePair<string, string> setting in mState)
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
                Program.ShowError("Error", "Error saving application state.");
            }
        }

        /// <summary>
        /// Seeds the file with the four keys the properties use, all empty, so every numeric getter
        /// starts at -1.
        /// </summary>
        private static void createStateFile()
        {
            XmlWriter writer = null;

            try
            {

                writer = XmlWriter.Create(mStatePath);
                writer.WriteStartDocument();
                writer.WriteStartElement("configuration");
                writer.WriteStartElement("appState");
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "LastMapOpened");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "LastLongitude");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "LastLatitude");
                writer.WriteAttributeString("value", string.Empty);
                writer.WriteEndElement();
                writer.WriteStartElement("add");
                writer.WriteAttributeString("key", "LastDetailLevel");
                writer.WriteAttributeString("value", string.Empty);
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
                Program.ShowError("Error", "Error creating application state file.");
            }
        }
    }
}
