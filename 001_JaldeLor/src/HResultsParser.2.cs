/*
 * Turns a COM error code into its message text by searching header files in a HResults folder
 * beside the running assembly. The code is taken from an exception message or formatted from a
 * number. It is then tried against three headers in a fixed order, stopping at the first that
 * yields text. Within a header, findHResult_in_file finds the line holding the code, reads the
 * #define name from it, finds the first mention of that name, and copies the message lines between
 * a marker line and the name's next mention. Every search opens the file again and reads it from
 * its first line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace JaldeLor
{
    /// <summary>
    /// HResults.
    /// </summary>
    class HResultsParser
    {
        /// <summary>
        /// Returns true with the message text when a header explains the code. Only codes written
        /// with the '0xC0' prefix are searched; anything else gives the message plus '(unexpected
        /// code format)'. When no file matches, errorText holds the last file's not-found note.
        /// </summary>
        public static bool getHResultMeaning(String exceptionMessage, out string errorText)
        {
            string errorText_initialized = exceptionMessage + " >>\r\n";
            string code = "";
            int index = exceptionMessage.IndexOf("0xC0");
            if (index >= 0)
            {
                // Takes exactly ten characters from the match, e.g. '0xC0041234' from 'failed:
                // 0xC0041234 (...)'; with fewer than ten characters left, Substring throws.
                code = exceptionMessage.Substring(index, 10);

                // '%0' is removed only from text found in the second and third files.
                string[] specificStrings = new string[1];
                specificStrings[0] = "%0";

                //look for code

                //get the exe file path
                string exe_filePath = "";
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                string exe_file = thisExe.Location;
                // Folder of the executing assembly; the headers are looked up in its HResults
                // subfolder.
                exe_filePath = System.IO.Directory.GetParent(exe_file).FullName;

                //Join path
                string hresultFiles_dirPath = Path.Combine(exe_filePath, "HResults");

                //falcon
                if (findHResult_in_file(code, Path.Combine(hresultFiles_dirPath, "FalconHResults.h"), false, specificStrings, out errorText)) return true;

                //hawk
                if (findHResult_in_file(code, Path.Combine(hresultFiles_dirPath, "HawkMsg.h"), true, specificStrings, out errorText)) return true;

                //dom
                if (findHResult_in_file(code, Path.Combine(hresultFiles_dirPath, "EtecDomMsg.h"), true, specificStrings, out errorText)) return true;

                return false;
            }
            else
            {
                errorText = errorText_initialized + "(unexpected code format)";
                return false;
            }
        }

        /// <summary>
        /// Formats as 0x plus eight uppercase hex digits, so only values from 0xC0000000 to
        /// 0xC0FFFFFF pass the prefix check in the string overload.
        /// </summary>
        public static bool getHResultMeaning(uint hrResult, out string errorText)
        {
            string code = "0x" + hrResult.ToString("X8");
            return getHResultMeaning(code, out errorText); 
        }

        /// <summary>
        /// Returns false with a note in parentheses when the file is missing or any lookup fails.
        /// The code is matched as text, so it must appear in the file in the same letter case.
        /// </summary>
        public static bool findHResult_in_file(string hresultCode_str, string filePath, bool deleteSpecificStrings, string[] specificStrings, out string errorText)
        {
            if (!File.Exists(filePath))
            {
                errorText = "(File not found: " + filePath + ")";
                return false;
            }

            bool found = false;
            string errorText_ok = "";

            //look for HRESULT code...
            int hResultDefinitionLineIndex;
            string hResultDefinitionLineText;
            int charIndexInLine;

            if (getLineIndex_for_a_desiredText(filePath,
                                                  hresultCode_str, out hResultDefinitionLineIndex, out hResultDefinitionLineText, out charIndexInLine))
            {
                //macro in the line of the line index
                string macro;
                // Only a line that begins with '#define ' yields a name; otherwise the lookup
                // fails.
                if (getMacroTextInLine(hResultDefinitionLineText, out macro))
                {
                    //look for macro
                    int macroDefinitionLineIndex;
                    string macroDefinitionLineText;
                    int macroIndexInLine;

                    // Searched from the first line, so this finds the earliest mention of the
                    // name, which may be a comment line above the #define; the marker searches
                    // below start from here.
                    if (getLineIndex_for_a_desiredText(filePath,
                                                       macro, out macroDefinitionLineIndex, out macroDefinitionLineText, out macroIndexInLine))
                    {
                        string error_header = "//   */";
                        string alternative = "MessageText:";
                        string error_text_header_line_text;
                        int error_text_header_line_index;
                        int error_text_header_index_in_line;

                        string error_text_end_line_txt;
                        int error_text_end_line_index;
                        int error_text_end_index_in_line;

                        //Case of the FalconHResults file: The message text lines are not included in the file together with the #define line
                        if (getLineIndex_for_a_desiredText(filePath,
                                                              error_header, out error_text_header_line_index, out error_text_header_line_text,
                                                              out error_text_header_index_in_line, macroDefinitionLineIndex))
                        {
                            // Copies from the line after the marker to two lines before the next
                            // mention of the name.
                            if (getLineIndex_for_a_desiredText(filePath,
                                                               macro, out error_text_end_line_index, out error_text_end_line_txt, out error_text_end_index_in_line,
                                                               error_text_header_line_index))
                            {
                                errorText_ok = copyLines(filePath,
                                                                  error_text_header_line_index + 1, error_text_end_line_index - 2, "//  ");
                                found = true;
                            }
                        }

                        //Case of the HawkMsg and EtecDomMsg files: The message text lines are included in the file together with the #define line
                        else if (getLineIndex_for_a_desiredText(filePath,
                                                                      alternative, out error_text_header_line_index, out error_text_header_line_text,
                                                                      out error_text_header_index_in_line, macroDefinitionLineIndex))
                        {
                            if (getLineIndex_for_a_desiredText(filePath,
                                                               macro, out error_text_end_line_index, out error_text_end_line_txt, out error_text_end_index_in_line,
                                                               error_text_header_line_index))
                            {
                                errorText_ok = copyLines(filePath,
                                                                   error_text_header_line_index + 2, error_text_end_line_index - 2, "//  ");
                                found = true;
                            }
                        }
                    }
                }
            }
            if (found)
            {
                //eliminate useless strings
                if (deleteSpecificStrings)
                {
                    // Removes only the first occurrence of each listed string.
                    for (int i = 0; i < specificStrings.Length; i++)
                    {
                        int index = errorText_ok.IndexOf(specificStrings[i]);
                        if (index >= 0) errorText_ok = errorText_ok.Remove(index, specificStrings[i].Length);
                    }
                }

                errorText = errorText_ok;
                return true;
            }
            else
            {
                errorText = "(error meaning could not be found)";
                return false;
            }
        }

        /// <summary>
        /// Returns lines startLineIndex to endLineIndex inclusive (0-based), joined by CRLF; the
        /// prefix is cut only where a line begins with it. An end before the start gives an empty
        /// string.
        /// </summary>
        public static string copyLines(string filePath, int startLineIndex, int endLineIndex, string stringToDeleteAtBeginningOfEachLine = "")
        {
            string txt = "";

            //Read file
            StreamReader sr = new StreamReader(filePath);
            string line;
            int lineIndex = 0;

            while ((line = sr.ReadLine()) != null)
            {
                bool copyLine = false;
                // copyLine set to true here means the line comes before the range and is skipped.
                if (lineIndex < startLineIndex) copyLine = true;
                else if (lineIndex > endLineIndex) break;

                if (!copyLine)
                {
                    //Eliminate stringToDeleteAtBeginning
                    if (!stringToDeleteAtBeginningOfEachLine.Equals(""))
                    {
                        int posIdx = line.IndexOf(stringToDeleteAtBeginningOfEachLine);
                        if (posIdx == 0) line = line.Substring(stringToDeleteAtBeginningOfEachLine.Length, line.Length - stringToDeleteAtBeginningOfEachLine.Length);
                    }

                    // The separator goes before every line of the range except the first.
                    if (lineIndex != startLineIndex) txt += "\r\n";
                    txt += line;
                }
                lineIndex++;
            }

            sr.Close();

            return txt;
        }

        /// <summary>
        /// Returns the word after '#define ' up to the next space, e.g. 'E_FOO' from '#define E_FOO
        /// ((HRESULT)0xC0041234L)'.
        /// </summary>
        public static bool getMacroTextInLine(string line, out string macro)
        {
            string defineString = "#define ";
            string macroTxt = "";
            bool processingStepOK = false;

            int index = line.IndexOf(defineString);
            if (index >= 0)
            {
                // Cuts at a fixed offset of eight characters, not at the match position, so the
                // name is right only when the line begins with '#define '. A name with no space
                // after it gives false.
                macroTxt = line.Substring(defineString.Length);
                int index2 = macroTxt.IndexOf(" ");
                if (index2 >= 0)
                {
                    macroTxt = macroTxt.Substring(0, index2);
                    processingStepOK = true;
                }
            }

            if (processingStepOK == true)
            {
                macro = macroTxt;
                return true;
            }
            else
            {
                macro = "";
                return false;
            }
        }

        /// <summary>
        /// Finds the first line at or after startLineIndex (0-based) that contains text, returning
        /// its index, content and column; returns false with index -1 when no line does.
        /// </summary>
        public static bool getLineIndex_for_a_desiredText(string filePath, string text, out int lineIndex, 
                                                    out string lineText, out int charIndexInLine, int startLineIndex = 0)
        {
            StreamReader sr = new StreamReader(filePath);
            string line;
            int lineIndex_ok = 0;
            int charIndexInLine_ok = 0;
            bool processingStepOK = false;

            while ((line = sr.ReadLine()) != null)
            {
                bool nextWhile = false;
                // Earlier lines are still read but not searched, so the index keeps counting from
                // the top of the file.
                if (lineIndex_ok < startLineIndex) nextWhile = true;
                if (!nextWhile)
                {
                    charIndexInLine_ok = line.IndexOf(text, 0);
                    if (charIndexInLine_ok >= 0)
                    {
                        processingStepOK = true;
                        break;
                    }
                }
                lineIndex_ok++;
            }

            sr.Close();

            if (processingStepOK == true)
            {
                // line still holds the matching line because the loop left by break before reading
                // another.
                lineText = line;
                lineIndex = lineIndex_ok;
                charIndexInLine = charIndexInLine_ok;
                return true;
            }
            else
            {
                lineText = "";
                lineIndex = -1;
                charIndexInLine = 0;
                return false;
            }
        }
    }
}
