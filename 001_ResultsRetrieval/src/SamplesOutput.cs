/*
 * Appends text to a delimited output file and keeps its first line in step with whether headers
 * are wanted, rewriting the whole file when a header must be added, removed or replaced.
 */
using Cannonlog;

namespace ResultsRetrieval
{
    public static class SamplesOutput
    {
        /// <summary>
        /// An existing first line counts as a header when it contains any field name as a
        /// substring. Wanted, but a different header present: replace it. Wanted and none present:
        /// prepend. Unwanted but present: drop the first line. An identical header, or none wanted
        /// and none present, leaves the file alone. A new file gets the headers, possibly empty,
        /// followed by the text. A file that can't be read or rewritten returns false before the
        /// text is added.
        /// </summary>
        public static bool AppendToFile(string fullFilePath, string text, string headers, List<string> fields)
        {
            Log.Info("Attempting to append data to file...");
            if (File.Exists(fullFilePath))
            {
                string[] lines;
                try
                {
                    lines = File.ReadAllLines(fullFilePath);
                }
                catch (Exception ex)
                {
                    Log.Info("Failed reading file\n" + ex.Message);
                    return false;
                }
                string firstLine = lines.Length > 0 ? lines[0] : "";

                bool headersIncluded = fields.Any(s => firstLine.Contains(s));
                bool headersSetToGenerate = headers != "";
                bool sameHeader = (headers.TrimEnd('\n') == firstLine);

                // If we have to add and remove the header at the same time, then just delete and append the header
                if (headersSetToGenerate && headersIncluded && !sameHeader)
                {
                    if (!OverwriteFileRemoveHeaders(fullFilePath) || !OverwriteFileAddHeaders(fullFilePath, headers))
                    {
                        return false;
                    }
                }
                // Add a header to a file without a header
                else if (headersSetToGenerate && !headersIncluded)
                {
                    if (!OverwriteFileAddHeaders(fullFilePath, headers))
                    {
                        return false;
                    }
                }
                // Remove a header from a file with a header
                else if (!headersSetToGenerate && headersIncluded)
                {
                    if (!OverwriteFileRemoveHeaders(fullFilePath))
                    {
                        return false;
                    }
                }

                return AddToFile(fullFilePath, text);
            }
            else
            {
                string fullText = headers + text;

                return AddToFile(fullFilePath, fullText);
            }
        }

        private static bool AddToFile(string fullFilePath, string fullText)
        {
            try
            {
                File.AppendAllText(fullFilePath, fullText);
                Log.Info("Successfully appended to file.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Info("Failed appending data to file\n" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Reads the whole file and writes the headers plus the old text over it; any exception
        /// returns false.
        /// </summary>
        private static bool OverwriteFileAddHeaders(string fullFilePath, string headers)
        {
            try
            {
                string tempText = File.ReadAllText(fullFilePath);
                string fullText = headers + tempText;

                File.WriteAllText(fullFilePath, fullText);
                Log.Info("Successfully replaced file.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Info("Failed appending data to file\n" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Drops the first line and rejoins the rest with "\n" plus a trailing newline, so the next
        /// append starts on its own line; any exception returns false.
        /// </summary>
        private static bool OverwriteFileRemoveHeaders(string fullFilePath)
        {
            try
            {
                List<string> lines = File.ReadAllLines(fullFilePath).ToList();
                lines.RemoveAt(0);
                string fullText = string.Join("\n", lines) + "\n";

                File.WriteAllText(fullFilePath, fullText);
                Log.Info("Successfully replaced file.");
                return true;
            }
            catch (Exception ex)
            {
                Log.Info("Failed appending data to file\n" + ex.Message);
                return false;
            }
        }
    }
}
