/*
 * Finds the text for an HRESULT by searching header files in an HResults folder next to the
 * running assembly. getHResultMeaning takes a ten-character code starting with 0xC0 from an
 * exception message and tries three headers in turn, stopping at the first one that yields text.
 * In a file, findHResult_in_file finds the line holding the code, takes the macro name from its
 * #define, and finds where that name first appears. It then copies the lines between a start
 * marker and the next mention of the name. Each helper reopens the file and reads it from the top,
 * counting lines from zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using System.Reflection;

using EIBA.Interop.EtecDOM;
using EIBA.Hawk.Types;
using EIBA.Hawk.Utils;

using JaldeLor.Properties;


namespace JaldeLor
{
    /// <summary>
    /// Holds only static methods, so no state is kept between lookups.
    /// </summary>
    class HResultsParser
    {
        /// <summary>
        /// Returns true with the message text when a header yields it; otherwise it returns false,
        /// with errorText set by the step that failed.
        /// </summary>
        public static bool getHResultMeaning (string exceptionMessage, out string errorText)
        {
            string text_output = exceptionMessage + " >>\r\n";

            // get hresult code
            string hresultCode_str = "";
            int index = exceptionMessage.IndexOf("0xC0");
            if (index >= 0)
            {
                // Takes ten characters, "0x" plus eight hex digits; the search is case-sensitive,
                // so a lowercase "0xc0" is not found.
                hresultCode_str = exceptionMessage.Substring(index, 3 + 2 + 4 + 1);
            }
            else
            {
                //not found

                errorText = text_output + "(unexpected code format)";
                return false;
            }

            // get meaning from hresult code
            string[] specificStrings = new string[] {"%0"};
            string hresultFileDir = "", filePath;

            // The headers are looked up in an HResults subfolder of the directory that holds the
            // executing assembly.
            Assembly myassembly = System.Reflection.Assembly.GetExecutingAssembly();
            string path = myassembly.Location;
            hresultFileDir = System.IO.Directory.GetParent(path).FullName;
            hresultFileDir = System.IO.Path.Combine(hresultFileDir, "HResults");

            // File FalconHResults.h
            filePath = hresultFileDir + "\\FalconHResults.h";
            // FalconHResults.h is searched with %0 removal off, while the two files after it strip
            // %0 from the text.
            if (findHResult_in_file(hresultCode_str, filePath, false, specificStrings, out errorText))
            { return true; }

            // File HawkMsg.h
            filePath = hresultFileDir + "\\HawkMsg.h";
            if (findHResult_in_file(hresultCode_str, filePath, true, specificStrings, out errorText))
            { return true; }
            filePath = hresultFileDir + "\\EtecDomMsg.h";
            if (findHResult_in_file(hresultCode_str, filePath, true, specificStrings, out errorText))
            { return true; }

            // End of search
            return false;
        }

        /// <summary>
        /// X8 gives eight upper-case hex digits, so 0xC0001234u becomes "0xC0001234". A code that
        /// does not start with 0xC0 fails in the string overload with "(unexpected code format)".
        /// </summary>
        public static bool getHResultMeaning(uint hrResult, out string errorText)
        {
            string hresultCode_str = "0x" + hrResult.ToString("X8");
            return getHResultMeaning(hresultCode_str, out errorText);
        }

        /// <summary>
        /// Chains four line searches, and each one must succeed for the next to run. If any search
        /// fails, the method ends with the "could not be found" text.
        /// </summary>
        public static bool findHResult_in_file(string hresultCode_str, string filePath, bool deleteSpecificStrings, string[] specificStrings, out string errorText)
        {
            if (!File.Exists(filePath))
            {
                errorText = "(File not found: " + filePath + ")";
                return false;
            }

            bool found = false;
            string errorMessage = "";

            string lineStr, lineStr2, lineStr3;
            int lineIndex, lineIndex2;
            int indexChar, indexChar2;

            if (getLineIndex_for_a_desiredText(filePath, hresultCode_str, out lineIndex, out lineStr, out indexChar))
            {
                if (getMacroTextInLine(lineStr, out lineStr2))
                {
                    if (getLineIndex_for_a_desiredText(filePath, lineStr2, out lineIndex2, out lineStr3, out indexChar2))
                    {                   
                        string lineToTermination = "//   */";
                        string lineToOpenNext1 = "MessageText:";
                        string open;
                        int openLineIndex, openIndexChar;
                        if (getLineIndex_for_a_desiredText(filePath, lineToTermination, out openLineIndex, out open, out openIndexChar, lineIndex2))
                        {
                            // found starting message comment marker: next search ending one
                            string close;
                            int closeLineIndex, closeIndexChar;
                            if (getLineIndex_for_a_desiredText(filePath, lineStr2, out closeLineIndex, out close, out closeIndexChar, openLineIndex))
                            {
                                // found ending message comment marker

                                errorMessage = HResultsParser.copyLines(filePath, openLineIndex + 1, closeLineIndex - 2, "//  ");

                                found = true;
                            }
                        }
                        else
                        {
                            // starting not found, search other starting version
                            if (getLineIndex_for_a_desiredText(filePath, lineToOpenNext1, out openLineIndex, out open, out openIndexChar, lineIndex2))
                            {
                                // found next starting message 
                                string close;
                                // Second layout: with "MessageText:" on line k and the next
                                // mention of the name on line k+5, lines k+2 to k+3 are copied.
                                int closeLineIndex, closeIndexChar;
                                if (getLineIndex_for_a_desiredText(filePath, lineStr2, out closeLineIndex, out close, out closeIndexChar, openLineIndex))
                                {
                                    // found ending message comment marker

                                    errorMessage = HResultsParser.copyLines(filePath, openLineIndex + 2, closeLineIndex - 2, "//  ");

                                    found = true;
                                }
                            }
                        }                       
                    }
                }
            }

            if (found)
            {
                if (deleteSpecificStrings)
                {
                    // Only the first occurrence of each string is removed, so a second %0 stays in
                    // the text.
                    for (int i = 0; i < specificStrings.Length; i++)
                    {
                        int index = errorMessage.IndexOf(specificStrings[i]);
                        if (index >= 0)
                        {
                            errorMessage = errorMessage.Remove(index, specificStrings[i].Length);
                        }
                    }
                }
                errorText = errorMessage;
                return true;
            }

            // Also reached when the code is found but a later search fails.
            errorText = "(error meaning could not be found)";
            return false;
        }

        /// <summary>
        /// Copies zero-based lines startLineIndex through endLineIndex inclusive, joined with CRLF
        /// and with no trailing newline. Returns an empty string when start is past end or past the
        /// end of the file.
        /// </summary>
        public static string copyLines(string filePath, int startLineIndex, int endLineIndex, string stringToDeleteAtBeginningOfEachLine="")
        {
            string result = "";
            StreamReader file = new StreamReader(filePath);
            string line;
            int r = 0;
            while ((line = file.ReadLine()) != null)
            {
                bool toCopy = true;
                if (r < startLineIndex)
                {
                    toCopy = false;
                }
                else if (r > endLineIndex)
                {
                    break;
                }

                if (toCopy)
                {
                    // delete string at the begining of each line if indicated
                    if (!stringToDeleteAtBeginningOfEachLine.Equals(""))
                    {
                        int index = line.IndexOf(stringToDeleteAtBeginningOfEachLine);
                        // The prefix is removed only when it starts the line, so "x//  a" is kept
                        // as it is.
                        if (index == 0)
                        {
                            line = line.Substring(stringToDeleteAtBeginningOfEachLine.Length, line.Length - stringToDeleteAtBeginningOfEachLine.Length);
                        }
                    }
                    
                    // CRLF goes before every copied line except the first, so lines are separated
                    // rather than terminated.
                    if (r != startLineIndex)
                    {
                        result = result + "\r\n";
                    }
 
                    result = result + line;
                }

                r++;
            }

            file.Close();
            return result;
        }

        /// <summary>
        /// Cuts the name from character 8 of the line, which is the macro name when the line begins
        /// with "#define "; "#define E_X ((HRESULT)0xC0001234L)" gives "E_X". Returns false when no
        /// space follows the name.
        /// </summary>
        public static bool getMacroTextInLine(string line, out string macro)
        {
            string macroMark = "#define ";
            string macroText = "";
            bool found = false;

            int macroIndex = line.IndexOf(macroMark);
            if (macroIndex >= 0)
            {
                macroText = line.Substring(macroMark.Length);

                // find first space, to get end of macro in line
                int spaceIndex = macroText.IndexOf(" ");
                if (spaceIndex >= 0)
                {
                    macroText = macroText.Substring(0, spaceIndex);
                    found = true;
                }
            }
        
            if (found)
            {
                macro = macroText;
                return true;
            }
            else
            {
                macro = "";
                return false;
            }
        }

        /// <summary>
        /// Gives the zero-based index, text and column of the first line at or after startLineIndex
        /// that contains text, using a case-sensitive match. On a miss, lineIndex is -1 and
        /// lineText is empty.
        /// </summary>
        public static bool getLineIndex_for_a_desiredText(string filePath, string text, out int lineIndex, out string lineText, out int charIndexInLine, int startLineIndex = 0)
        {
            StreamReader file = new StreamReader(filePath);
            string line;
            int r = 0;
            int indexTemp = 0;

            bool found = false;
            while ((line = file.ReadLine()) != null)
            {
                bool toSearch = false;
                if (r >=  startLineIndex)
                {
                   toSearch = true;
                }

                if (toSearch)
                {
                    indexTemp = line.IndexOf(text, 0);
                    if (indexTemp >= 0)
                    { 
                        found = true;
                        break;
                    }               
                }
                r++;
            }

            file.Close();
            
            if (found)
            {
                lineText = line;
                lineIndex = r;
                charIndexInLine = indexTemp;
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
