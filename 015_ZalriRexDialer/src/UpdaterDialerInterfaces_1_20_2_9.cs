/*
 * Rewrites decimal commas to dots in dialer configuration files as a versioned upgrade step.
 * Update reads the application server config to find the HTTP server addon's settings file, then
 * reads that file to collect each dialer app's settings file. Each dialer file is then backed up,
 * edited and saved in turn. Prepare always approves, Commit and Rollback do nothing, and any
 * exception in Update is written to the log when one exists and returns false.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Belnolia.Install;

namespace ZalriRex.Dialer
{
    [AutomaticUpdate("1.20.2.9")]
    public class UpdaterDialerInterfaces_1_20_2_9 : IUpdater
    {

        /// <summary>
        /// Writes the prefixed message to the console and, when the context has a log, to that log
        /// as well.
        /// </summary>
        private void Trace(UpdateContext context, string str)
        {
            string message = string.Format("UpdaterDialerInterfaces_1_20_2_9: {0}", str);
            Console.WriteLine(message);
            if (context.Log != null)
            {
                context.Log.WriteLine(message);
            }
        }

        #region IUpdater Members

        public void Commit(UpdateContext context, Version originalVersion, Version newVersion)
        {
        }

        public bool Prepare(UpdateContext context, Version originalVersion, Version newVersion)
        {
            return true;
        }

        public void Rollback(UpdateContext context, Version originalVersion, Version newVersion)
        {
        }

        public bool Update(UpdateContext context, Version originalVersion, Version newVersion)
        {
            try
            {
                Trace(context, "Scanning dialer config files to verify decimal separator");
                //Load CrAppServer.exe.config to find the location of the dialer configs
                XmlDocument d = new XmlDocument();
                string crServerConfig = Path.Combine(context.BaseLocation, "CrAppServer.exe.config");
                string httpConfig = null;
                List<string> dialerConfigs = new List<string>();

                d.Load(crServerConfig);
                XmlNodeList nodes = d.SelectNodes("configuration/applicationServer/addons/addon");
                foreach (XmlNode node in nodes)
                {
                    // Spaces are stripped before comparing, so a type written as
                    // "ZalriRex.HttpServer.HttpServer, CRHttpServer" still matches; the first
                    // match ends the search.
                    if (node.Attributes["type"].Value.Replace(" ", string.Empty).Equals("ZalriRex.HttpServer.HttpServer,CRHttpServer"))
                    {
                        httpConfig = node.Attributes["settings"].Value;
                        break;
                    }
                }

                // The settings path is resolved against the server config's folder. If no addon
                // matched, httpConfig is still null, Path.Combine throws, and Update returns
                // false.
                httpConfig = Path.Combine(Path.GetDirectoryName(crServerConfig), httpConfig);
                d.Load(httpConfig);
                nodes = d.SelectNodes("http/domain/application[@type='BelnoliaDialerApp']/add[@key='settingsFile']");
                foreach (XmlNode node in nodes)
                {
                    dialerConfigs.Add(node.Attributes["value"].Value);
                }

                foreach (string dialerConfig in dialerConfigs)
                {
                    // Dialer settings paths are resolved against the base location, not the HTTP
                    // config's folder.
                    string dialerCfgPath = Path.Combine(context.BaseLocation, dialerConfig);

                    if (!string.IsNullOrEmpty(context.BackupLocation))
                    {
                        // Backup happens before the file is loaded and overwritten, and only when
                        // a backup location is set.
                        context.BackupFile(dialerCfgPath, false, false);
                    }

                    d.Load(dialerCfgPath);
                    nodes = d.SelectNodes("configuration/appSettings/add[@key='IMMinutesBeforeReset' or @key='IMMinimumValue' or @key='IMMaximumValue' or @key='IMInitialValue' or @key='IMDecrementValue' or @key='IMIncrementValue']");

                    foreach (XmlNode node in nodes)
                    {
                        // "0,5" becomes "0.5", and a value already using dots is left as it is, so
                        // running again changes nothing.
                        node.Attributes["value"].Value = node.Attributes["value"].Value.Replace(",", ".");
                        Trace(context, string.Format("Scanning {0}: verifying decimal separator in {1}: updated to {2}", dialerCfgPath, node.Attributes["key"].Value, node.Attributes["value"].Value));
                    }

                    // The file is saved even when no keys matched.
                    d.Save(dialerCfgPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (context.Log != null)
                {
                    context.Log.WriteLine(ex.ToString());
                }
            }
            // Reached only after an exception has been caught.
            return false;
        }

        #endregion
    }
}
