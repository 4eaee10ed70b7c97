/*
 * Keeps the application's user settings in an XML file through XmlSerializer and rewrites the
 * whole file whenever a setting changes. Load reads an instance from a path, first creating or
 * overwriting the file from a supplied default when it is missing or unreadable. Read records the
 * path in Filename. Property setters and SetRecentColor call Save, which writes only when Filename
 * is set, so an instance built with new stays in memory only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ImageTransAppForWindows
{
    public class MySettings
    {
        /// <summary>
        /// A public field, so XmlSerializer stores it directly; it holds the recent colors as
        /// comma-separated integers.
        /// </summary>
        public string RecentColor = "";


        /// <summary>
        /// The values reach the file through the public properties, not these private fields. These
        /// initial values are what a new instance starts with.
        /// </summary>
        [XmlIgnore] private string _TransferAddress = "";
        [XmlIgnore] private string _Text = "";
        [XmlIgnore] private string _Font = System.Drawing.SystemFonts.DefaultFont.Name;
        [XmlIgnore] private int _FontSize = 96;
        [XmlIgnore] private string _FontColor = System.Windows.Media.Colors.Red.ToString();
        [XmlIgnore] private int _BorderSize = 5;
        [XmlIgnore] private string _BorderColor = System.Windows.Media.Colors.White.ToString();

        [XmlIgnore] private string _Language;
        [XmlIgnore] private string _LoadPath;
        [XmlIgnore] private string _SavePath;
        [XmlIgnore] private string _WindowSettings;


        [XmlIgnore] private int _Position;
        [XmlIgnore] private bool _FontBold;
        [XmlIgnore] private bool _FontItalic;


        public string Language
        {
            get { return this._Language; }
            // Each setter rewrites the file. While XmlSerializer fills these properties during
            // Read, Filename is still null, so deserializing causes no writes.
            set { _Language = value; Save(); }
        }
        public string LoadPath
        {
            get { return this._LoadPath; }
            set { _LoadPath = value; Save(); }
        }
        public string SavePath
        {
            get { return this._SavePath; }
            set { _SavePath = value; Save(); }
        }
        public string WindowSettings
        {
            get { return this._WindowSettings; }
            set { _WindowSettings = value; Save(); }
        }
        public string TransferAddress
        {
            get { return this._TransferAddress; }
            set { _TransferAddress = value; Save(); }
        }
        public string Text
        {
            get { return this._Text; }
            set { _Text = value; Save(); }
        }

        public int Position
        {
            get { return this._Position; }
            set { _Position = value; Save(); }
        }
        public string Font
        {
            get { return this._Font; }
            set { _Font = value; Save(); }
        }
        public int FontSize
        {
            get { return this._FontSize; }
            set { _FontSize = value; Save(); }
        }
        public string FontColor
        {
            get { return this._FontColor; }
            set { _FontColor = value; Save(); }
        }
        public bool FontBold
        {
            get { return this._FontBold; }
            set { _FontBold = value; Save(); }
        }
        public bool FontItalic
        {
            get { return this._FontItalic; }
            set { _FontItalic = value; Save(); }
        }
        public int BorderSize
        {
            get { return this._BorderSize; }
            set { _BorderSize = value; Save(); }
        }
        public string BorderColor
        {
            get { return this._BorderColor; }
            set { _BorderColor = value; Save(); }
        }
        public void SetRecentColor(int[] colors)
        {
            if (colors.Length > 0)
            {
                // An empty array is stored as an empty string, which GetRecentColor turns back
                // into an empty array. For example, {1, 2, 3} is stored as 1,2,3.
                RecentColor = string.Join(",", colors);
            }
            else
            {
                RecentColor = "";
            }
            Save();
        }
        public int[] GetRecentColor()
        {
            List<int> list = new List<int>();

            try
            {
                if (!string.IsNullOrWhiteSpace(RecentColor))
                {
                    // If any entry fails to parse, the exception is swallowed before list is
                    // replaced, so the whole result is empty: 1,2,x gives an empty array, not {1,
                    // 2}.
                    list = RecentColor.Split(',').ToList().ConvertAll(a => int.Parse(a));
                }
            }
            catch (Exception)
            {
            }
            return list.ToArray();
        }

        public static MySettings Load(string filePath, MySettings initial)
        {
            // A missing file is created from initial first, so the following Read has a file to
            // open.
            if (!File.Exists(filePath))
            {
                Save(filePath, initial);
            }

            MySettings deserial = null;
            try
            {
                // On a read failure the file is overwritten with initial and read once more; a
                // second failure is not caught.
                deserial = Read(filePath, initial.GetType());
            }
            catch (Exception)
            {
                Save(filePath, initial);
                deserial = Read(filePath, initial.GetType());
            }
            return deserial;
        }

        [XmlIgnore]
        public string Filename { get; private set; }

        public void Save()
        {
            if (this.Filename != null)
            {
                Save(this.Filename, this);
            }
        }

        private static void Save(string filename, MySettings setting)
        {
            // The file is overwritten, not appended, in UTF-8 without a byte order mark, the same
            // encoding Read opens it with.
            using (var writer = new StreamWriter(filename, false, new UTF8Encoding(false)))
            {
                var serializer = new XmlSerializer(setting.GetType());
                serializer.Serialize(writer, setting);
            }
        }

        private static MySettings Read(string filename, Type type)
        {
            MySettings deserial = null;
            using (var reader = new StreamReader(filename, new UTF8Encoding(false)))
            {
                var serializer = new XmlSerializer(type);
                deserial = serializer.Deserialize(reader) as MySettings;
                if (deserial != null)
                {
                    // Filename is assigned only after deserialization finishes, which lets later
                    // setter calls save back to this file.
                    deserial.Filename = filename;
                }
            }
            return deserial;
        }
    }
}
