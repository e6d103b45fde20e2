/*
 * Buffers incoming text and splits it into lines at a configurable separator, CRLF by default.
 * Callers append chunks with AppendText, then call ReadLine while IsLineAvailable. A separator
 * split across two chunks is found once its last part arrives.
 */
using System;
using System.Text;

namespace sollavex.net.common
{
    public class TextLineBuilderExtractor
    {
        String m_newline = "\r\n";
        StringBuilder m_sb = new StringBuilder(4096);

        public TextLineBuilderExtractor() {}
        public TextLineBuilderExtractor(String snewline) {NewLine = snewline;}

        public void Reset()
        {
            m_sb.Length = 0;
        }
        public void AppendText(String stext)
        {
            m_sb.Append(stext);
        }
        public Boolean IsLineAvailable
        {
            get {return FindNewLine() >= 0;}
        }
        public String ReadLine()
        {
            int iend = FindNewLine();
            if (iend < 0) {return null;}

            String sreadline = String.Empty;
            if (iend > 0) {sreadline = m_sb.ToString(0, iend); }

            // Drops the line and its separator; any text after them stays in the buffer for the
            // next read.
            m_sb.Remove(0, iend + m_newline.Length);
            return sreadline;
        }
        public String NewLine
        {
            get {return m_newline;}
            set
            {
                if (value == null) {throw new ArgumentNullException();}
                // An empty separator is refused because FindNewLine indexes its first character.
                if (value == String.Empty) {throw new ArgumentException();}
                m_newline = value;
            }
        }
        private int FindNewLine()
        {
            int inlIndex = 0;
            int iret = -1;
            for (int i=0; i<m_sb.Length; i++)
            {
                if (m_sb[i] == m_newline[inlIndex])
                {
                    if (inlIndex == 0) {iret = i;}
                    if (++inlIndex >= m_newline.Length) {return iret;}
                }
                else
                {
                    // When a partial match fails, the scan restarts one past where that match
                    // began: with CRLF, a\r\r\n backs up from index 2 to 1, then matches at 2, so
                    // ReadLine returns a\r.
                    if (iret >= 0) {i = iret; iret = -1;}
                    inlIndex = 0;
                }
            }
            return -1;
        }
    }
}
