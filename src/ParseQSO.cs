/*
 * Parses ADIF-style text of the form <key:length>value into a dictionary with lowercased keys.
 * StringToAdif walks the text one character at a time through a small state machine. Parse runs it
 * once and, when the result is a LOG command wrapper, runs it again on the parameters value and
 * returns that inner dictionary instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LogFromUDPtoWriteLog
{
    class ParseQSO
    {
        public class StringToAdif
        {
            public Dictionary<string,string> Dictionary { get { return m_values; } }
            private Dictionary<string, string> m_values = new Dictionary<string, string>();

            private enum ParseState
            {
                BEGIN = 0,
                READING_KEY = 1,
                READING_SIZE = 2,
                READING_VALUE = 3,
            }

            /// <summary>
            /// Example: &lt;CALL:4&gt;K1AB &lt;RST_SENT:3&gt;599 gives call→K1AB and rst_sent→599.
            /// Between records only whitespace is allowed; any other character outside a tag
            /// throws.
            /// </summary>
            public StringToAdif(string s)
            {
                ParseState state = ParseState.BEGIN;
                string key = "";
                string val = "";
                int size = 0;
                foreach (var c in s)
                {
                    switch (state)
                    {
                        case ParseState.BEGIN:
                            if (c == '<')
                            {
                                state = ParseState.READING_KEY;
                            } else if (!Char.IsWhiteSpace(c)) 
                            {
                                throw new Exception("String had no key");
                            }
                            break;
                        case ParseState.READING_KEY:
                            if( c == ':')
                            {
                                state = ParseState.READING_SIZE;
                            } else if( c == '>')
                            {
                                // weird case with no size!
                                state = ParseState.BEGIN;
                                m_values[key.ToLower()] = "";
                                key = "";
                            } else
                            {
                                key += c;
                            }
                            break;
                        case ParseState.READING_SIZE:
                            if( Char.IsDigit(c))
                            {
                                size *= 10;
                                // Length digits build up in decimal: 1 then 2 gives 12. Other
                                // characters before the closing bracket, such as a type letter
                                // after a second colon, are ignored.
                                size += Int32.Parse(Char.ToString(c));
                            } else if( c == '>')
                            {
                                state = ParseState.READING_VALUE;
                            } else
                            {
                                // ignore "S" or "D"
                            }
                            break;
                        case ParseState.READING_VALUE:
                            // The value is read by count, not by delimiter, so it may contain
                            // angle brackets; once size characters are taken, state returns to
                            // BEGIN.
                            if( size > 0 )
                            {
                                size--;
                                val += c;
                            }
                            if (size == 0)
                            {
                                // A repeated key overwrites the earlier value.
                                m_values[key.ToLower()] = val;
                                key = "";
                                val = "";
                                state = ParseState.BEGIN;
                            }
                            break;
                    }
                }
                // Text that ends before the declared length is used up still keeps the partial
                // value.
                if (size > 0) 
                {
                    m_values[key.ToLower()] = val;
                }
            }
        }

        public static Dictionary<string,string> Parse(string s)
        {
            var allvalues = new StringToAdif(s);
            var sqso = allvalues.Dictionary;
            string command;
            string parameters;
            // Only when command equals LOG, ignoring case, and parameters exist is the nested
            // record returned; otherwise the outer dictionary, command included, is returned as
            // is.
            if (sqso.TryGetValue("command", out command) &&
                sqso.TryGetValue("parameters", out parameters) &&
                command.ToUpper() == "LOG")    // wl_engine does a lot of things off UDP from DXView, not sure if they're all valid
            {
                var pvalues = new StringToAdif(parameters);
                // we treat it as a single value
                return pvalues.Dictionary;
            }
            return sqso;
        }
    }
}
