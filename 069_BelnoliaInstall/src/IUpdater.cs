/*
 * Sets the contract for an update step whose four methods each get the same context plus the
 * original and new versions. The context holds the temp, base and backup locations, string-keyed
 * flags and settings, a State map for passing objects between calls, a log writer and a backup
 * callback.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Belnolia.Install
{
    public static class UpdateFlags
    {
        public static readonly string Debug = "~Debug";
        public static readonly string Verbose = "~Verbose";
        public static readonly string NoBackup = "~NoBackup";
    }

    public delegate bool BackupFileDelegate(string fileName, bool compress, bool overwrite);

    public class UpdateContext
    {
        public string TempLocation;
        public string BaseLocation;
        public string BackupLocation;
        /// <summary>
        /// These maps use the default string comparer, which is case-sensitive, so a key must match
        /// exactly.
        /// </summary>
        public SortedDictionary<string, bool> Flags = new SortedDictionary<string, bool>();
        public SortedDictionary<string, string> Settings = new SortedDictionary<string, string>();
        public SortedDictionary<string, object> State = new SortedDictionary<string, object>();
        public TextWriter Log;
        public BackupFileDelegate BackupFile;
    }

    public interface IUpdater
    {
        bool Prepare(UpdateContext context, Version originalVersion, Version newVersion);

        bool Update(UpdateContext context, Version originalVersion, Version newVersion);

        void Commit(UpdateContext context, Version originalVersion, Version newVersion);
        void Rollback(UpdateContext context, Version originalVersion, Version newVersion);
    }
}
