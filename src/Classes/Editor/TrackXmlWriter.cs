/*
 * Serializes one Track to an XML string: a root AudioRecorder element with Version 4 holds a
 * Tracks element, which contains a single Track with its start and source times and an optional
 * Uri. Numbers are written with "." as the separator whatever the culture. The private get helpers
 * read element text and attributes back, turning "." into the current separator so that values
 * written here parse again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AudioRecorderFree.Classes.Editor
{
    public class TrackXmlWriter

        {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// "R" gives every digit the value needs to read back the same, in the current culture,
        /// then the separator becomes ".". So 12.345 is written as "12.345" even where the culture
        /// uses a comma.
        /// </summary>
        private static string doubleToXmlString(double fValue)
        {
            return string.Format("{0:R}", fValue).Replace(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, so this returns the first match at any
        /// depth, or null when there is none.
        /// </summary>
        private static XmlElement getElementByTagName(XmlElement parent, string sTagName)
        {
            XmlNodeList l = parent.GetElementsByTagName(sTagName);
            if (l.Count == 0)
            {
                return null;
            }

            return (XmlElement)l[0];
        }

        /// <summary>
        /// A missing element gives sDefault, while an element that is present but empty gives the
        /// empty string.
        /// </summary>
        private static string getStringValue(XmlElement parent, string sElementName, string sDefault)
        {
            XmlElement e = getElementByTagName(parent, sElementName);

            if (e != null)
            {
                return e.InnerText;
            }
            return sDefault;
        }

        private static double getDoubleValue(XmlElement parent, string sElementName, double fDefault)
        {
            // A missing element passes "", which fails to parse and so returns fDefault.
            return getDoubleValue(getStringValue(parent, sElementName, ""), fDefault);
        }

        private static double getDoubleValue(string value, double fDefault)
        {
            double fResult = 0;
            // In a culture with a comma separator, "12.345" becomes "12,345" and parses as 12.345.
            if (double.TryParse(value.Replace(".", NumberFormatInfo.CurrentInfo.NumberDecimalSeparator), out fResult))
            {
                return fResult;
            }
            return fDefault;
        }

        private static int getIntValue(XmlElement parent, string sElementName, int nDefault)
        {
            int iResult = 0;
            // The default is passed as text, so a missing element parses straight to nDefault.
            if (int.TryParse(getStringValue(parent, sElementName, nDefault.ToString()), out iResult))
            {
                return iResult;
            }
            return nDefault;
        }

        private static int getIntAttribute(XmlElement parent, string sAttributeName, int nDefault)
        {
            int iResult = 0;
            // GetAttribute returns an empty string for a missing attribute, which fails to parse
            // and yields nDefault.
            if (int.TryParse(parent.GetAttribute(sAttributeName), out iResult))
            {
                return iResult;
            }
            return nDefault;
        }

        private static float[] parseFloatValues(string p)
        {
            // Items that fail to parse stay 0 so that positions are kept: "1 x 3" gives 1, 0, 3,
            // and a doubled space adds a 0.
            string[] values = p.Split(new char[] { ' ' });
            float[] arr = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                float f;
                if (float.TryParse(values[i], out f))
                {
                    arr[i] = f;
                }
            }
            return arr;
        }

        public static string createXmlFromTrack(Track track)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);

            writer.WriteStartElement("AudioRecorder");
            writer.WriteAttributeString("Version", "4");

            

            writer.WriteStartElement("Tracks");

            // No extra values are passed, so only the fixed Track elements are written.
            writeXmlForTrack(track, writer, null);

            // The two end calls close Tracks and then AudioRecorder, and Close then flushes
            // everything into the StringWriter before its text is taken. No XML declaration is
            // written.
            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.Close();


            return sw.ToString();
        }


        private static void writeXmlForTrack(Track track, XmlTextWriter writer, Dictionary<string,string> additionalTrackValues)
        {
            // A null track writes nothing, which leaves an empty Tracks element.
            if (writer == null || track == null)
            {
                return;
            }
            writer.WriteStartElement("Track");
            writer.WriteElementString("TrackStart", doubleToXmlString(track.TrackStart));
            writer.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
            writer.WriteElementString("SourceEndTime", doubleToXmlString(track.SourceEndTime));

            if (track.Uri != null)
            {
                writer.WriteElementString("Uri", track.Uri.ToString());
            }
            if (additionalTrackValues != null)
            {
                foreach (var item in additionalTrackValues)
                {
                    // Each key becomes an element name written after Uri, so keys must be valid
                    // XML names.
                    writer.WriteElementString(item.Key, item.Value);
                }
            }
            writer.WriteEndElement();
        }

    }
}
