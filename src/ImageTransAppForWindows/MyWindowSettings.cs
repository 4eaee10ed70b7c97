/*
 * Stores the window placement as XML text in App.Settings.WindowSettings and reads it back. Reload
 * deserializes that text into Placement, and Save serializes Placement back into it.
 */
using ImageTransAppForWindows.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ImageTransAppForWindows
{
    public class MyWindowSettings : IWindowSettings
    {
        public WINDOWPLACEMENT? Placement { get; set; }

        public void Reload()
        {
            string str = App.Settings.WindowSettings;
            // An empty or whitespace-only setting leaves Placement as it was.
            if (!string.IsNullOrWhiteSpace(str))
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
                    // Exceptions from Deserialize are not caught here and pass to the caller.
                    Placement = (WINDOWPLACEMENT)serializer.Deserialize(stream);
                }
            }
        }

        public void Save()
        {
            try
            {
                // The XML is written to memory first, so the setting receives the whole text in
                // one assignment.
                using (var stream = new MemoryStream())
                {
                    using (var writer = new XmlTextWriter(stream, Encoding.UTF8))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));
                        serializer.Serialize(writer,Placement);
                        App.Settings.WindowSettings = Encoding.UTF8.GetString(stream.ToArray()); // マルチバイト対応にするコード
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
