/*
 * Keeps one process-wide list of encoders, chosen by the application's feature switches, and looks
 * them up by name or ID. Init must run before any lookup, because the list starts empty and the
 * finders and Codecs all read it directly. A lookup returns the first codec, in the order Init
 * added them, whose name or ID contains the requested text, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AudioRecorderFree.Interfaces;
using MusicStudio.Interop.Classes;

namespace AudioRecorderFree.Classes
{
    public class CodecFactory
    {
        /// <summary>
        /// Shared by all callers; only Init adds to it.
        /// </summary>
        private static List<ICodec> codecs = new List<ICodec>();

        /// <summary>
        /// Each enabled format adds one instance in the fixed order MP3, WMA, OGG, WAV, FLAC, Opus,
        /// APE. That order decides which codec is returned when a search text matches several.
        /// </summary>
        public static void Init()
        {
            if (AppInfo.Features.EnableMp3Support)
            {
                codecs.Add(new AudioRecorderFree.Codecs.MP3Codec());
            }

            if (AppInfo.Features.EnableWmaSupport)
            {
                codecs.Add(new AudioRecorderFree.Codecs.WMACodec());
            }

            if (AppInfo.Features.EnableOggSupport)
            {
                codecs.Add(new AudioRecorderFree.Codecs.OGGCodec());
            }

            if (AppInfo.Features.EnableWavSupport)
            {
                codecs.Add(new AudioRecorderFree.Codecs.WAVCodec());
            }

            if (AppInfo.Features.EnableFlacSupport)
            {
                codecs.Add(new AudioRecorderFree.Codecs.FLACCodec());
            }

            if (AppInfo.Features.EnableOpusSupport)
            {
                codecs.Add(new AudioRecorderFree.Codecs.OPUSCodec());
            }

            if (AppInfo.Features.EnableApeSupport)
            {
                codecs.Add(new AudioRecorderFree.Codecs.APECodec());
            }
        }

        /// <summary>
        /// Matches on a substring, so a short text such as "fla" matches any codec whose name
        /// contains it, and the first in list order is returned. No match gives null, and a null
        /// name throws on ToLower.
        /// </summary>
        public static ICodec FindCodecByName(string name)
        {
            name = name.ToLower();

            foreach (ICodec codec in codecs)
            {
                if (codec.Name.ToLower().Contains(name))
                {
                    return codec;
                }
            }

            return null;
        }

        /// <summary>
        /// Works like FindCodecByName but on the ID, so a partial ID also matches.
        /// </summary>
        public static ICodec FindCodecById(string id)
        {
            id = id.ToLower();

            foreach (ICodec codec in codecs)
            {
                if (codec.ID.ToLower().Contains(id))
                {
                    return codec;
                }
            }

            return null;
        }

        public static ReadOnlyCollection<ICodec> Codecs
        {
            // Callers get a read-only view of the live list, not a copy, so codecs that Init adds
            // later show up in it.
            get { return codecs.AsReadOnly(); }
        }
    }
}
