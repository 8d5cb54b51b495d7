/*
 * Reads and writes the users CSV file with CsvHelper. ParseFile retries opening the file while it
 * is locked or absent, then reads all rows with case-insensitive headers, trimming and '#'
 * comments allowed. WriteFile overwrites a file with a fixed '#' comment block, a SipUri,Extension
 * header and one row per entry, in a form ParseFile can read back.
 */
using System;
using System.IO;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

using CsvHelper;
using CsvHelper.Configuration;

using NLog;

namespace TorroVo.Users
{
    public static class LyncUsersCsvHelper
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region Map class
        /// <summary>
        /// Used only for writing: it fixes the column order to SipUri then Extension and writes
        /// RawExtension under the header 'Extension'.
        /// </summary>
        private class LyncUserFileEntryWriteMap : ClassMap<LyncUserFileEntry>
        {
            public LyncUserFileEntryWriteMap()
            {
                Map(m => m.SipUri);
                Map(m => m.RawExtension).Name("Extension");
            }
        }
        #endregion

        #region public APIs
        /// <summary>
        /// Open the CSV file and return it's contents as an array. The CSV file
        /// can be shared for write/readwrite access by other processess. No locking
        /// is performed.
        /// </summary>
        /// <param name="path">Full path to file</param>
        /// <returns>Array of file entries</returns>
        public static LyncUserFileEntry[] ParseFile(String path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path");
            }

            // Up to 10 open attempts are made. Each IOException, which includes a missing file, is
            // followed by a random sleep of 1000 to 1999 ms, so a file that never opens costs
            // roughly 10 to 20 seconds before the exception below. Other exception types are not
            // caught and surface at once.
            int maxTryCount = 10;
            Random r = new Random();
            StreamReader streamReader = null;

            for (int i = 0; (i < maxTryCount); i++)
            {

                try
                {
                    streamReader = new StreamReader(path);
                }
                catch (IOException ex)
                {
                    int sleepTime = r.Next(1000, 2000);
                    log.Warn(String.Format("Failed to open StreamReader on '{0}', Try: {1}, Sleeping {2} ms, Error: '{3}'",
                            path, i + 1, sleepTime, ex.Message));

                    Thread.Sleep(TimeSpan.FromMilliseconds(sleepTime));
                    continue;
                }

                // Reached only when the reader opened.
                break;
            }

            // Still null only when every attempt threw an IOException.
            if (streamReader == null)
            {
                throw new ApplicationException(String.Format("Failed to read file '{0}' after {1} tries", path, maxTryCount));
            }

            using (streamReader)
            {
                using (var csv = new CsvReader(streamReader))
                {
                    csv.Configuration.AllowComments = true;
                    csv.Configuration.HasHeaderRecord = true;
                    csv.Configuration.TrimOptions = TrimOptions.Trim | TrimOptions.InsideQuotes;
                    // Lower-casing makes header matching case-insensitive, so 'SipUri', 'sipuri'
                    // and 'SIPURI' all bind to the same property.
                    csv.Configuration.PrepareHeaderForMatch = (string header) => header.ToLowerInvariant();

                    // Replaces the default response to a missing column with a warning, so a file
                    // lacking a column still loads.
                    csv.Configuration.MissingFieldFound = (string[] headerNames, int index, ReadingContext context) =>
                    {
                        if (headerNames != null)
                        {
                            log.Warn(String.Format("Field with names ['{0}'] at index '{1}' was not found.",
                                String.Join("', '", headerNames), index));
                        }
                        else
                        {
                            log.Warn(String.Format("Missing field found at index '{0}'",
                                index));
                        }
                    };

                    // GetRecords is lazy, and ToArray reads every row before the reader and stream
                    // are disposed.
                    return csv.GetRecords<LyncUserFileEntry>().ToArray();
                }
            }
        }
        #endregion

        /// <summary>
        /// Every line starts with '#', which ParseFile skips because it allows comments, so the
        /// block survives rewrites without becoming data.
        /// </summary>
        private const string s_comments = @"#
# This file contains the list of users for the application
# The file must be in CSV format with a header line containing field 'SipUri' and 'Extension'
# SipUri must be the full SIP URI of the user to register, for example 'sip:user1@example.org'
#
# The Extension field is optional, and is used to map a phone extension registration and its SIP URI.
# Multiple extensions per user are supported by separating them with '|'. For example '4001 | 4002'.
#
# If extension is not empty then incoming messages from that extension(s) will be mapped to the user (domain part is ignored).
# Outgoing calls to that user will be sent to 'sip:<extension>@<domain>;user=phone'. Note - only first extension will be called (no forking).
# MWI messages to user will be sent to all extensions.
# If extension is empty then only SipUri will be used for incoming and outgoing messages
# Sample file contents:
#
# SipUri,Extension
# sip:user1@example.net , 4001
#
# Empty lines, and lines beginning with '#' are ignored
# 
"; // Don't touch the last 2 lines (whitespace is important)
           
        /// <summary>
        /// Write a CSV file with all items specified. The CSV file
        /// can be shared for write/readwrite access by other processess. No locking
        /// is performed.
        /// </summary>
        /// <param name="path">Full path to file</param>
        /// <param name="users">Users to write</param>
        public static void WriteFile(String path, IEnumerable<LyncUserFileEntry> users)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("path");
            }

            // Creates the file, or overwrites it from the start.
            using (var streamWriter = new StreamWriter(path))
            {
                using (var csv = new CsvWriter(streamWriter))
                {
                    csv.Configuration.RegisterClassMap<LyncUserFileEntryWriteMap>();

                    csv.WriteComment(s_comments);
                    // Ends the comment block so the header starts on its own line.
                    csv.NextRecord();

                    // Writes the header row and then one row per entry, using the map registered
                    // above.
                    csv.WriteRecords(users);
                }
            }
        }
    }
}
