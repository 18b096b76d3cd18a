using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace AudioRecorderFree.Classes
{
	/// <summary>
	/// Class that serializes a track
	/// Can be used for serializing out a track list into an XML
	/// Allows for writing additional track values into the XML
	/// </summary>
	internal class MusicTrackXmlWriter
	{
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

		#region Helpers
		/// <summary>
		/// Convert a double to an XML compatible string
		/// </summary>
		/// <param name="fValue">the value</param>
		/// <returns>the converted XML string</returns>
		private static string doubleToXmlString(double fValue)
		{
			// "R" keeps every digit the value needs to read back the same, and the culture
			// separator is then swapped for a dot. For example, 1.005 under a comma culture gives
			// "1,005" and then "1.005".
			string s =  string.Format("{0:R}", fValue);
			s = s.Replace(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator, ".");
			return s;
		}
		#endregion

		#region Creation of XML
		/// <summary>
		/// Creates an XML structure from a track
		/// </summary>
		/// <param name="musicTrack">the track to create the XML for</param>
		/// <returns>an XML string</returns>
		public static string createXmlFromMusicTrack(MusicTrack musicTrack)
		{
			StringWriter writer = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(writer);
			xmlWriter.WriteStartElement("AudioRecorder");
			xmlWriter.WriteAttributeString("Version", "1");
			// A single track goes directly under the root element, without the MusicTracks wrapper
			// that the list output uses.
			writeXmlForTrack(musicTrack, xmlWriter, null);
			xmlWriter.WriteEndElement();
			// Closing flushes the XML writer; reading the StringWriter before this could return
			// incomplete output.
			xmlWriter.Close();
			return writer.ToString();
		}

		/// <summary>
		/// Creates an XML structure from a track list
		/// </summary>
		/// <param name="musicTrackList">the track list to create the XML for</param>
		/// <returns>an XML string</returns>
		public static string createXmlFromTracklist(IList<MusicTrack> musicTrackList)
		{
			StringWriter writer = new StringWriter();
			XmlTextWriter xmlWriter = new XmlTextWriter(writer);
			xmlWriter.WriteStartElement("AudioRecorder");
			xmlWriter.WriteAttributeString("Version", "1");
			xmlWriter.WriteStartElement("MusicTracks");
			// A null list throws here. Null entries inside the list are skipped by
			// writeXmlForTrack.
			foreach (MusicTrack musicTrack in musicTrackList)
			{
				writeXmlForTrack(musicTrack, xmlWriter, null);
			}
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
			xmlWriter.Close();
			return writer.ToString();
		}

		/// <summary>
		/// Writes the XML for track creation
		/// </summary>
		/// <param name="track">the track to write the XML for</param>
		/// <param name="writer">the writer to which the XML should be written</param>
		/// <param name="additionalTrackValues">additional track values to be written into the XML</param>
		private static void writeXmlForTrack(MusicTrack track, XmlTextWriter writer, Dictionary<string, string> additionalTrackValues)
		{
			// A null track or writer writes nothing at all, not even an empty Track element.
			if ((writer == null) || (track == null))
			{
				return;
			}

			writer.WriteStartElement("Track");
			writer.WriteElementString("SourceStartTime", doubleToXmlString(track.SourceStartTime));
			writer.WriteElementString("SourceDuration", doubleToXmlString(track.SourceDuration));
			// The Uri element is omitted when the track has no source.
			if (track.SourceURI != null)
			{
				writer.WriteElementString("Uri", (track.SourceURI).ToString());
			}

			if (additionalTrackValues != null)
			{
				foreach (KeyValuePair<string, string> kvp in additionalTrackValues)
				{
					// Keys are used as element names, so they must be valid XML names.
					writer.WriteElementString(kvp.Key, kvp.Value);
				}
			}

			writer.WriteEndElement();
		}
		#endregion
	}
}
