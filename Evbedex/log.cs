using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;


namespace Evbedex
{
    /// <summary>
    /// Rotating log of indexing runs in fhs.log. The first line holds a two-digit generation number
    /// (00-99) that advances on each Open; the remaining lines are records "T QQ timestamp text".
    /// </summary>
    public class Log
    {
        // single object used for locking
        public static object Resource = new object();

        // critical section variables

        private static TextWriter logfile = null;
        private static int generation     = 0;
        private static bool opened        = false;

        // critical section functions

        public static void Open()
        {
            // NoLogging turns logging off entirely; ExtendedLogging turns on the extra "G" and
            // extended messages.
            if (UserPrefs.user.Logging == UserPrefs.NoLogging)
                return;

            lock (Resource)
            {
                bool createLogFile;

                // if the log file already exists, check to see if
                // we need to remove some entries (roll them off)

                if (File.Exists(Constants.sIndexData + @"\fhs.log"))
                {
                    // ReadLine returns null on an empty file, which is started again like a file
                    // without the generation line.
                    TextReader input = File.OpenText(Constants.sIndexData + @"\fhs.log");

                    // get the current record

                    string s = input.ReadLine();

                    // see if it conforms to the correct format

                    if (s != null && Regex.IsMatch(s, "^[0-9][0-9]$"))
                    {
                        createLogFile = false;

                        // Kept records go to new.log first, and fhs.log is replaced only once the
                        // whole file has been filtered.
                        TextWriter output = File.CreateText(Constants.sIndexData + @"\new.log");
                        output.NewLine = "\n";

                        // increment the generation

                        generation = Convert.ToInt32(s) + 1;

                       // The generation wraps from 99 to 0; KeepEntry handles that wrap when it
                       // compares ages.
                       if (generation > 99)
                          generation = 0;

                        // The header is written before filtering, and the filter reads the new
                        // generation, so KeepEntry compares each record against this run.
                        output.WriteLine("{0:00}", generation);

                        s = input.ReadLine();

                        while (s != null)
                        {
                            if (KeepEntry(s))
                                output.WriteLine(s);

                            s = input.ReadLine();
                        }

                        input.Close();
                        output.Close();

                        // replace old log with new log

                        File.Delete(Constants.sIndexData + @"\fhs.log");
                        FileInfo to_file = new FileInfo(Constants.sIndexData + @"\new.log");
                        to_file.MoveTo(Constants.sIndexData + @"\fhs.log");

                        // The writer is reopened in append mode, so this run's records follow the
                        // kept ones.
                        logfile = File.AppendText(Constants.sIndexData + @"\fhs.log");
                        logfile.NewLine = "\n";
                    }
                    else
                    {
                        // A file whose first line is not a two-digit generation is thrown away and
                        // started again at generation 00.
                        createLogFile = true;
                        input.Close();
                        File.Delete(Constants.sIndexData + @"\fhs.log");
                    }
                }
                else
                    createLogFile = true;

                // This is set before the Msg calls below, because Msg writes nothing while opened
                // is false.
                opened = true;

                if (createLogFile)
                {
                    logfile = File.CreateText(Constants.sIndexData + @"\fhs.log");
                    logfile.NewLine = "\n";
                    generation = 0;
                    // The generation header is written as "00" with a bare \n, matching the
                    // NewLine used for the records.
                    logfile.Write("00\n");
                    Msg("P", true, "creating log file");
                    logfile.Flush();
                }

                // note the program start

                Msg("A", true, "starting indexing run");
                logfile.Flush();
                opened = true;
            }
        }

        public static bool Opened
        {
            get
            {
                return opened;
            }
        }

        /// <summary>
        /// Reopens the existing log for appending without rotating it. The generation keeps
        /// whatever value it last had in this process, and NewLine stays at the platform default.
        /// </summary>
        public static void Append()
        {
            if (UserPrefs.user.Logging == UserPrefs.NoLogging)
               return;

            logfile = File.AppendText(Constants.sIndexData + @"\fhs.log");
            opened = true;
        }

        public static void Close()
        {
            lock (Resource)
            {
                if (Opened)
                {
                    logfile.Close();
                    opened = false;
                }
            }
        }

        /// <summary>
        /// Decides whether a record from a previous run survives rotation. Any line that does not
        /// parse, or whose type is unknown, is dropped.
        /// </summary>
        private static bool KeepEntry(string s)
        {
            try
            {
                // parse record

                Regex r = new Regex(" ");
                // The record is split into at most 5 parts, so spaces inside the message stay in
                // the last token.
                string[] tokens = r.Split(s, 5);

                // records must be of the correct form:
                //   T QQ MM/DD/YYYY HH:MM:SS SSS...
                // where T is a record type, QQ is the generation, and SSS is the string

                if (tokens.Length < 5)
                    return false;

                // regardless of generation, always keep the program start messages

                if (tokens[0] == "P")
                    return true;

                // regardless of generation, keep messages within 7 days of the current time

                if (tokens[0] == "A")
                {
                    // The timestamp is parsed with the invariant culture, matching the format Msg
                    // writes.
                    DateTime msgTime = Convert.ToDateTime(
                                           tokens[2] + " " + tokens[3],
                                           DateTimeFormatInfo.InvariantInfo);

                    TimeSpan span = DateTime.Now - msgTime;

                    // The age check is absolute, so records dated up to 6 days in the future are
                    // kept as well.
                    return System.Math.Abs(span.Days) < 7;
                }
                
                // if the generation number is less than or equal to the current generation,
                // keep it unless it is equal to the current generation

                if (tokens[0] == "G")
                {
                    // Example after a wrap: at generation 0, a record tagged 99 gives 100 + 0 - 99
                    // = 1, so it is kept. A record tagged 98 gives 2, so it is dropped.
                    int tgen = Convert.ToInt32(tokens[1]);

                    // if the entry is older by one generation, keep it

                    if (tgen < generation)
                        return generation - tgen < 2;

                    // entries without a change in generation are from the current run, and do not get printed

                    if (tgen == generation)
                        return false;

                    // handle wrapping generation count

                    return 100 + generation - tgen < 2;
                }

                // Types other than P, A and G never survive rotation.
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static void ScanningFolder(string folder)
        {
            if (UserPrefs.user.Logging != UserPrefs.ExtendedLogging)
               return;

            Msg("G", true, "scanning \"" + folder + "\"");
        }

        private static void Msg(string type, bool flush, string msg)
        {
            if (UserPrefs.user.Logging == UserPrefs.NoLogging)
                    return;

            lock (Resource)
            {
                if (opened)
                {
                    string sTimestamp = DateTime.Now.ToString(DateTimeFormatInfo.InvariantInfo);
                    // Control characters are replaced with spaces so that each message stays on
                    // one line and KeepEntry can still parse it.
                    string sSafeMsg   = Regex.Replace(msg, @"[\n\t\f\r]", " ");

                    if (logfile != null)
                    {
                        logfile.WriteLine("{0} {1:00} {2} {3}", type, generation, sTimestamp, sSafeMsg);
                        if (flush)
                           logfile.Flush();
                    }
                }
            }
        }

        // class routines

        // Log.Msg() writes a type 'A' message

        public static void Msg(string msg)
        {
            Msg("A", false, msg);
        }

        public static void Msg(string type, string msg)
        {
            Msg(type, false, msg);
        }

        public static void ExtendedMsg(string type, string msg)
        {
            if (UserPrefs.user.Logging != UserPrefs.ExtendedLogging)
               return;

            Msg(type, true, msg);
        }

        public static void Exception(string message)
        {
            Msg("A", true, "caught exception: \"" + message + "\"");
        }
    }
}
