/*
 * Reads and writes a DTMF relay body of "key=value" lines holding a signal string and an integer
 * duration, labelled with the "application/dtmf-relay" MIME type. Raw bytes are decoded as UTF-8
 * and parsed by the string constructor; ToBytes encodes the output of ToString.
 */
using System;
using System.Text;

namespace ZalriRex.ApplicationServer {
    public class DtmfRelay {
        private string m_Signal;
        private int m_Duration;

        public DtmfRelay( string signal, int duration ) {
            m_Signal = signal;
            m_Duration = duration;
        }    

        public DtmfRelay( byte[] rawData ) : this( System.Text.UTF8Encoding.UTF8.GetString(rawData) ) {
        }

        public DtmfRelay( string rawData ) {
            string[] lines;
            if ( string.IsNullOrEmpty( rawData ) )
                lines = new string[0];
            else
                lines = rawData.Split('\n');

            // A line starting with "signal" or "duration", in any case, takes the text after its
            // first '='. Lines that fail to parse are skipped, so that field stays null or 0. A
            // later matching line overwrites an earlier one.
            for ( int i = 0; i < lines.Length; i++ ) {
                try {
                    if ( lines[i].StartsWith("signal", StringComparison.OrdinalIgnoreCase) )
                        m_Signal = lines[i].Split('=')[1];
                    else if ( lines[i].StartsWith("duration", StringComparison.OrdinalIgnoreCase) )
                        m_Duration = int.Parse(lines[i].Split('=')[1]);
                } catch {
                }
            }
        }

        public static string MimeType = "application/dtmf-relay";

        public string Signal {
            get { return m_Signal; }
            set { m_Signal = value; }
        }

        public int Duration {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        public override string ToString() {
            StringBuilder sb = new StringBuilder(64);
            // Keys are written with '\n' line ends, which the string constructor reads back. For
            // example, signal "5" with duration 160 gives "Signal=5\nDuration=160\n".
            sb.AppendFormat("Signal={0}\n", m_Signal);
            sb.AppendFormat("Duration={0}\n", m_Duration);
            return sb.ToString();
        }

        public byte[] ToBytes() {
            return System.Text.Encoding.UTF8.GetBytes(this.ToString());
        }
    }
}


namespace AssemblyMetadata {

    class AssemblyInfoAttribute : Attribute {
        public AssemblyInfoAttribute(string str) { }
    }
}
