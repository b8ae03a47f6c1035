/*
 * Restores the state machine's persisted state from binary-serialized files and writes such files,
 * logging through a level- and config-filtered monitor. LoadStatMachine first polls
 * ReadLastProcessedEvent for the stored event id, then reads one file per key from GetStateKeys
 * into SetStateValue. It tries the primary set first, then the backup set, and finally falls back
 * to GetStateEventId. GetFileSuffix decides which file set the keys resolve to, and ReadFromFile
 * rethrows missing-file and deserialization errors so these callers can choose the fallback path.
 */
using ZalriRex.ApplicationServer.Diagnostics;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ZalriRex.Data;
using A;
namespace ZalriRex.Statistics
{
    public abstract partial class StateMachine
    {
        /// <summary>
        /// Returns the last processed event id after loading state. If neither file set loads, it
        /// returns GetStateEventId's value, or 0 when that call throws. A failure partway through a
        /// loop leaves earlier SetStateValue calls applied.
        /// </summary>
        public virtual long LoadStatMachine()
        {
            MonitoringLog(global::A.YN.A(14164), MonitoringLevel.Debug);
            MonitoringLog(global::A.YN.A(14225), MonitoringLevel.Debug);
            // The loop polls once a minute only while the read yields -100. Any other value is
            // accepted, including the -1 that ReadLastProcessedEvent returns on a failed read.
            long lastEvent = -100;
            while (lastEvent == -100)
            {
                lastEvent = ReadLastProcessedEvent();
                if (lastEvent == -100)
                {
                    MonitoringLog(string.Format(global::A.YN.A(14258), m_LastProcessedEvent), MonitoringLevel.Debug);
                    System.Threading.Thread.Sleep(60000);
                }
            }
            m_LastProcessedEvent = lastEvent;
            MonitoringLog(string.Format(global::A.YN.A(14329), m_LastProcessedEvent), MonitoringLevel.Debug);
            string[] fileNames = GetStateKeys();
            bool loadFailed = false;
            try
            {
                // A null suffix concatenates as an empty string, so when neither complete set
                // exists the primary paths are still tried, and the resulting
                // FileNotFoundException leads to the backup attempt.
                string suffix = GetFileSuffix(fileNames);
                foreach (string fileName in fileNames)
                {
                    MonitoringLog(string.Format(global::A.YN.A(14436), fileName), MonitoringLevel.Debug);
                    SetStateValue(ReadFromFile(fileName + suffix + m_Config.File_Extention));
                    MonitoringLog(string.Format(global::A.YN.A(14447), fileName + suffix + m_Config.File_Extention), MonitoringLevel.Debug);
                }
                return m_LastProcessedEvent;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Missing directories or files are expected here and only switch to the backup
                // attempt; other errors are logged first.
                loadFailed = true;
            }
            catch (System.IO.FileNotFoundException)
            {
                loadFailed = true;
            }
            catch (Exception ex)
            {
                MonitoringLog(string.Format(global::A.YN.A(14534), m_Config.File_Path, ex.ToString()), MonitoringLevel.Warning);
                loadFailed = true;
            }
            if( loadFailed )
            {
                MonitoringLog(string.Format(global::A.YN.A(14694)), MonitoringLevel.Warning);
                try
                {
                    // The backup path appends the backup extension after the suffix. With an empty
                    // suffix, key k becomes k + File_ExtentionBackup + File_Extention.
                    string suffix = GetFileSuffix(fileNames);
                    foreach( string fileName in fileNames)
                    {
                        MonitoringLog(string.Format(global::A.YN.A(14787), fileName), MonitoringLevel.Debug);
                        SetStateValue(ReadFromFile( fileName + suffix + m_Config.File_ExtentionBackup + m_Config.File_Extention) );
                        MonitoringLog(string.Format(global::A.YN.A(14812), fileName + suffix + m_Config.File_ExtentionBackup + m_Config.File_Extention), MonitoringLevel.Debug);
                    }
                    return m_LastProcessedEvent;
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }
                catch (Exception ex)
                {
                    MonitoringLog(string.Format(global::A.YN.A(14903), m_Config.File_Path, ex.ToString()), MonitoringLevel.Warning);
                }
            }

            // Reached only when both the primary and the backup attempts failed.
            try
            {
                long result = GetStateEventId();
                MonitoringLog(string.Format(global::A.YN.A(15089), m_LastProcessedEvent, m_LastProcessedEvent), MonitoringLevel.Exception);
                return result;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Reads the stored event id from a fixed file under File_Path. A boxed int is unboxed and
        /// widened to long. A null or other-typed value throws in the int cast, is caught by the
        /// general handler and yields -1.
        /// </summary>
        internal long ReadLastProcessedEvent()
        {
            long lastEvent = -1;
            try
            {
                var value = ReadFromFile(m_Config.File_Path +  global::A.YN.A(15241));
                if (value is long)
                {
                    lastEvent = (long)value;
                }
                else
                {
                    lastEvent = (int)value;
                }
                MonitoringLog(string.Format(global::A.YN.A(14447), m_Config.File_Path + global::A.YN.A(15241)), MonitoringLevel.Debug);
                return lastEvent;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                MonitoringLog(string.Format(global::A.YN.A(15280), m_Config.File_Path + global::A.YN.A(15241)), MonitoringLevel.Warning);
                return lastEvent;
            }
            catch (System.IO.FileNotFoundException)
            {
                MonitoringLog(string.Format(global::A.YN.A(15393), m_Config.File_Path + global::A.YN.A(15241)), MonitoringLevel.Warning);
                // A missing id file is fatal when either of the two related files exists, so the
                // state is not rebuilt from an inconsistent directory.
                if (System.IO.File.Exists(m_Config.File_Path + global::A.YN.A(15502)) || System.IO.File.Exists(m_Config.File_Path + global::A.YN.A(15541)))
                {
                    throw new System.InvalidProgramException(global::A.YN.A(15594));
                }
                return lastEvent;
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                MonitoringLog(string.Format(global::A.YN.A(15647), m_Config.File_Path + global::A.YN.A(15241)), MonitoringLevel.Warning);
                // A corrupt id file is always escalated rather than returning -1.
                throw new System.InvalidProgramException(global::A.YN.A(15774));
            }
            catch (Exception ex)
            {
                MonitoringLog(string.Format(global::A.YN.A(15827), m_Config.File_Path + global::A.YN.A(15241), ex.ToString()), MonitoringLevel.Exception);
                return lastEvent;
            }
        }
        #region ReadWriteFiles

        /// <summary>
        /// Returns "" when every key has a primary file, the backup extension when every key has a
        /// backup file, and otherwise null. For keys a and b, if b's primary file is missing but
        /// both backups exist, the backup extension is returned. An empty key array yields "".
        /// </summary>
        internal string GetFileSuffix(string[] fileNames)
        {
            string suffix = m_Config.File_ExtentionBackup;
            var filesExist = true;
            bool backupChecked;
            foreach (string fileName in fileNames)
            {
                if (!System.IO.File.Exists(fileName + m_Config.File_Extention))
                    filesExist = false;
            }
            if (!filesExist)
            {
                backupChecked = true;
                foreach (string fileName in fileNames)
                {
                    if (!System.IO.File.Exists(fileName + m_Config.File_ExtentionBackup + m_Config.File_Extention))
                        filesExist = false;
                }
            }
            else
            {
                suffix = "";
                backupChecked = true;
            }

            if (!filesExist || !backupChecked)
            {
                return null;
            }
            else
                return suffix;
        }
        #endregion
        #region Monitoring
        protected virtual void SendPeakValuesToDispatcher()
        {

        }
        /// <summary>
        /// With DebugActive set and m_StartUp false, every level is logged under one category. In
        /// every other case, only Assert and Exception entries are logged, under a different
        /// category.
        /// </summary>
        protected void MonitoringLog(string text, MonitoringLevel monLevel)
        {
            if (m_Config.DebugActive)
            {
                if (m_StartUp)
                {
                    if (monLevel == MonitoringLevel.Assert || monLevel == MonitoringLevel.Exception)
                    {
                        Monitoring.Log(text, global::A.YN.A(16009), monLevel);
                    }
                }
                else
                {
                    Monitoring.Log(text, global::A.YN.A(154), monLevel);
                }
            }
            else
            {
                if (monLevel == MonitoringLevel.Assert || monLevel == MonitoringLevel.Exception)
                {
                    Monitoring.Log(text, global::A.YN.A(16009), monLevel);
                }
            }
        }
        /// <summary>
        /// The level argument is ignored; output is always at Debug level.
        /// </summary>
        protected void DetailLog(string text, MonitoringLevel monLevel)
        {
            DetailLog(text);
        }
        /// <summary>
        /// Logs only when DebugLevelDetail is enabled.
        /// </summary>
        protected void DetailLog(string text)
        {
            if (m_Config.DebugLevelDetail)
            {
                Monitoring.Log(text, global::A.YN.A(16036), MonitoringLevel.Debug);
            }
        }
        #endregion
        #region IO Functions
        /// <summary>
        /// Serializes data with BinaryFormatter into fileName after ensuring File_Path exists. Any
        /// error is logged at Exception level and swallowed, so callers get no failure signal.
        /// </summary>
        internal void WriteToFile(object data, string fileName)
        {
            System.IO.Stream stream = null;
            try
            {
                // Creates File_Path, not the directory of fileName, so fileName is expected to lie
                // inside it.
                System.IO.DirectoryInfo directory = System.IO.Directory.CreateDirectory(m_Config.File_Path);

                stream = System.IO.File.OpenWrite(fileName);
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, data);
            }
            catch (Exception ex)
            {

                MonitoringLog(global::A.YN.A(16075), MonitoringLevel.Exception);
                MonitoringLog(ex.ToString(), MonitoringLevel.Exception);
            }
            finally
            {
                // If opening failed, stream is still null; the resulting exception is swallowed by
                // the empty catch.
                try
                {
                    stream.Close();
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Deserializes one object from fileName. Missing directory, missing file and serialization
        /// errors are logged and rethrown for the callers' fallback logic; any other error is
        /// logged and yields null.
        /// </summary>
        internal object ReadFromFile(string fileName)
        {
            System.IO.Stream stream = null;
            try
            {
                stream = System.IO.File.OpenRead(fileName);
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                return formatter.Deserialize(stream);
            }
            catch (System.IO.DirectoryNotFoundException directoryException)
            {
                MonitoringLog(string.Format(global::A.YN.A(16146), fileName), MonitoringLevel.Warning);
                throw directoryException;
            }
            catch (System.IO.FileNotFoundException fileException)
            {
                MonitoringLog(string.Format(global::A.YN.A(16284), fileName), MonitoringLevel.Warning);
                throw fileException;
            }
            catch (System.Runtime.Serialization.SerializationException serializationException)
            {
                MonitoringLog(string.Format(global::A.YN.A(16418), fileName), MonitoringLevel.Warning);
                MonitoringLog(string.Format(global::A.YN.A(16574), serializationException.ToString()), MonitoringLevel.Exception);
                throw serializationException;
            }
            catch (Exception ex)
            {
                MonitoringLog(string.Format(global::A.YN.A(16574), ex.ToString()), MonitoringLevel.Exception);
                return null;
            }
            finally
            {
                // If OpenRead failed, stream is still null; the close attempt's exception is
                // swallowed here.
                try
                {
                    stream.Close();
                }
                catch
                { }
            }
        }
        #endregion
    }
}
