/*
 * Holds a session's recorded actions, each with a time relative to InitialTimestamp, and moves
 * them to and from text files with one "id,time,value" line per action. AddActions converts
 * absolute timestamps into those offsets. Save writes to a free file name in the session's action
 * log folder, Deserialize reads a file back, and ConvertToSequence hands the collection to a
 * Sequencer.
 */
using System;
using IS.Helper;
using System.Collections.Generic;
using AspenTech.AspenOperatorTraining.Localization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Text;

namespace IS.Communication
{
    public class ActionLogVariables : ThreadSafeCollection<ActionLogVariable>
    {
        private DateTime _InitialTimestamp;
        public DateTime InitialTimestamp
        {
            get
            {
                return _InitialTimestamp;
            }
            set
            {
                if (_InitialTimestamp == value) return;
                _InitialTimestamp = value;
                OnChange();
            }
        }

        #region Methods

        public void AddActions(IList<ActionLogVariableDate> actions)
        {
            foreach (var action in actions)
            {
                // The offset is in milliseconds from InitialTimestamp: an action 2.5 s after it
                // gets 2500, and an action before it gets a negative time.
                Add(new ActionLogVariable(action.VariableID, (action.Timestamp - InitialTimestamp).TotalMilliseconds, action.Value));
            }
        }

        public void Save(string communicationName)
        {
            // The path is built before the folder check; if the folder is missing, nothing is
            // written and no error is raised.
            var filePath = GenerateNewPath(communicationName);

            if (Directory.Exists(ApplicationSessionInformation.ActionLogsFolderPath))
            {
                using (var writer = new StreamWriter(filePath))
                {
                    writer.Write(Serialize());
                }
            }
        }

        /// <summary>
        /// Tries name.txt, then name-1.txt, name-2.txt and so on until no file exists; a null or
        /// empty identifier becomes "unknown".
        /// </summary>
        private string GenerateNewPath(string identifier)
        {
            if (string.IsNullOrEmpty(identifier)) identifier = "unknown";
            else identifier = identifier.MakePathSafe();
            var filePath = Path.Combine(ApplicationSessionInformation.ActionLogsFolderPath, string.Format("{0}.txt", identifier));
            var nameIndex = 1;
            while (File.Exists(filePath))
            {
                filePath = Path.Combine(ApplicationSessionInformation.ActionLogsFolderPath, string.Format("{0}-{1}.txt", identifier, nameIndex));
                nameIndex++;
            }
            return filePath;
        }

        public string Serialize()
        {
            var builder = new StringBuilder();
            foreach (var action in this)
            {
                builder.AppendLine(action.Serialize());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Blank lines, lines without exactly three comma-separated parts and lines whose GUID or
        /// numbers fail to parse are skipped silently, so a file with no valid lines gives an empty
        /// collection.
        /// </summary>
        public static ActionLogVariables Deserialize(string file) // the advantage of using this is if the file doesn't exist, it will return null, so no need to worry using using File.Exists.
        {
            if (!File.Exists(file)) return null;
            var actions = new ActionLogVariables();
            using (var reader = new StreamReader(file))
            {
                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (string.IsNullOrEmpty(line)) continue;
                    var parts = line.Split(new char[] { ','});
                    if (parts.Length != 3) continue;
                    try
                    {
                        actions.Add(new ActionLogVariable(Guid.Parse(parts[0]), double.Parse(parts[1], CultureInfo.InvariantCulture), double.Parse(parts[2], CultureInfo.InvariantCulture)));
                    }
                    catch (Exception)
                    {
                        // Invalid action
                    }
                }
            }
            return actions;
        }

        public Sequencer ConvertToSequence(CommunicationBase communication)
        {
            return new Sequencer(communication, this);
        }

        #endregion
                
    }
}
