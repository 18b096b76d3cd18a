/*
 * Holds one source to be added: the URI as given, a parsed Peru.Uri form of it, a start offset
 * within the source, a duration and an optional title. The string constructor keeps the text and
 * parses it. The Peru.Uri constructor clones the object and derives the text from it, so both
 * forms are set either way. ToString prints the text, plus the offset range when one is set.
 */
namespace AudioRecorderFree.Classes
{
    public class AddFileInfo
    {
        private string m_sUri;
        private Peru.Uri m_uri;
        private double m_fSourceStartOffset;
        private double m_fDuration;
        private string m_sTitle;

        public AddFileInfo(string sUri, double fSourceStartOffset = 0, double fDuration = 0, string sTitle = null)
        {
            m_sUri = sUri;
            m_uri = Utils.PeruUriFromString(sUri);
            m_fSourceStartOffset = fSourceStartOffset;
            m_fDuration = fDuration;
            m_sTitle = sTitle;
        }

        /// <summary>
        /// Offset and duration stay 0 and the title stays null here, so ToString prints only the
        /// URI text.
        /// </summary>
        public AddFileInfo(Peru.Uri uri)
        {
            m_uri = Utils.ClonePeruUri(uri);
            m_sUri = Utils.PeruUriToString(uri);
        }

        public Peru.Uri Uri
        {
            get
            {
                return m_uri;
            }
        }

        public string OriginalUri
        {
            get
            {
                return m_sUri;
            }
        }

        public string Title
        {
            get
            {
                return m_sTitle;
            }
            set
            {
                m_sTitle = value;
            }
        }

        public double SourceStartOffset
        {
            get
            {
                return m_fSourceStartOffset;
            }
            set
            {
                m_fSourceStartOffset = value;
            }
        }

        public double Duration
        {
            get
            {
                return m_fDuration;
            }
            set
            {
                m_fDuration = value;
            }
        }

        public override string ToString()
        {
            string sText = m_sUri;
            // The range is added if either value is positive; for "a.wav" with offset 1.5 and
            // duration 0 the result is "a.wav @ 1.5 + 0", with numbers formatted by the current
            // culture.
            if (m_fSourceStartOffset > 0 || m_fDuration > 0)
            {
                sText += " @ " + m_fSourceStartOffset + " + " + m_fDuration;
            }
            return sText;
        }
    }
}
