/*
 * Migrates an administration database to a second schema version from a Windows Forms window. The
 * user points at an Http.config file, a temporary database name and a local sounds folder, and a
 * BackgroundWorker then runs the whole job. The job reads the admin connection string from
 * Http.config and restores a backup of the admin database under the temporary name. It lets
 * AdminAccess update the structure, promotes or creates default objects under fixed '+'-padded
 * ids, and rewrites every reference to promoted ids across all user tables. It then converts
 * weekly plannings, downloads IVR configs and prompts over FTP and music on hold over SFTP,
 * rewrites configs and Prompts rows, and inserts languages, reporting through a log box and nine
 * step icons updated via Invoke.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Tamir.SharpSsh;
using System.Xml;
using System.Data.SqlClient;
using ZalriRex.Admin;
using Tamir.SharpSsh.jsch;
using System.IO;
using System.Security.Cryptography;
using System.Net;
using OverflowAction = ZalriRex.Admin.OverflowAction;

#endregion

namespace MigrateV2
{
    /// <summary>
    /// Holds the whole migration: designer controls, the connection state filled by
    /// PrepareNoDBConnectionString, and the AdminAccess instance created during a run. Every helper
    /// below reads that shared state rather than taking connection details as arguments, so the
    /// helpers only work once DoWork has parsed Http.config and copied the database.
    /// </summary>
    public class MigrateV2 : Form
    {
        #region Private Members

        /// <summary>
        /// Fixed ids given to default objects, whether an existing object is promoted to them or a
        /// new row is inserted. The defaults section looks each one up first, so a temporary
        /// database that already carries them keeps its defaults without asking the user again.
        /// </summary>
        private const string DefaultAgentId = "defaultagent++++++++++++++++++++";
        private const string DefaultLocationId = "defaultlocation+++++++++++++++++";
        private const string DefaultResourceId = "defaultresource+++++++++++++++++";
        private const string DefaultAmdSettingsId = "defaultamdsettings++++++++++++++";
        private const string DefaultIvrId = "defaultivr++++++++++++++++++++++";
        private const string DefaultCallbackIvrId = "defaultcallbackivr++++++++++++++";
        private const string DefaultMonauthIvrId = "defaultmonauthivr+++++++++++++++";
        private const string DefaultCallbackRuleId = "defaultcbrules++++++++++++++++++";
        /// <summary>
        /// Number format id written into the created default location and, later, into every
        /// campaign and location by the 'new default values' updates.
        /// </summary>
        private const string NeutralNumberFormat = "Neutral+++++++++++++++++++++++++";

        /// <summary>
        /// Admin connection string read from Http.config's admin 'connection' key at the start of
        /// each run.
        /// </summary>
        private string m_AdminConnectionString;
        /// <summary>
        /// The admin connection string minus its Initial Catalog item, ending in ';' so callers can
        /// append 'Initial Catalog=' plus a database name. Used as it stands for BACKUP and
        /// RESTORE, which run at server level rather than inside one database.
        /// </summary>
        private string m_NoDbConnectionString;
        /// <summary>
        /// Database named by the admin connection string's Initial Catalog item; the source of the
        /// backup.
        /// </summary>
        private string m_AdminDbName;
        /// <summary>
        /// Temporary database that receives the restored copy and every later change; taken from
        /// the txtV2DbName box when the connection string is prepared.
        /// </summary>
        private string m_TempAdminDbName;
        /// <summary>
        /// Backup file name built from a new GUID, so repeated runs write separate backup files.
        /// </summary>
        private string m_TempBackupPath;
        /// <summary>
        /// AdminAccess engine bound to the temporary database; created and started in DoWork, used
        /// to read agents, activities, queues, resources and preprocessors, and stopped at the end
        /// of a successful run.
        /// </summary>
        private AdminAccess m_AdminAccess;
        /// <summary>
        /// Warnings gathered by AddWarning during a run and replayed as a summary at the end;
        /// cleared at the start of each run.
        /// </summary>
        private List<string> m_Warnings = new List<string>();
        /// <summary>
        /// Language codes collected from IVR config 'language_' lines and from the AgentsLanguages
        /// and ActivitiesLanguages tables, kept without duplicates; GenerateLanguages turns them
        /// into languages rows.
        /// </summary>
        private List<string> m_Languages = new List<string>();

        #endregion
        public MigrateV2()
        {
            // Builds the controls; btnMigrate starts disabled until EnableMigration sees all three
            // required inputs filled.
            InitializeComponent();
        }

        #region Http Config Migration

        /// <summary>
        /// Lets the user pick an Http.config file and, for each admin setting found in it, asks
        /// whether to copy its value into the matching path box; declining keeps the box's current
        /// value. At migration time the file is read again only for the connection string, so the
        /// path boxes keep whatever the user accepted here or typed by hand.
        /// </summary>
        private void btnBrowseHttpConfig_Click(object sender, EventArgs e)
        {
            // Starts the dialog on the current path text.
            openFileDialog1.FileName = txtHttpConfigPath.Text;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                txtHttpConfigPath.Text = openFileDialog1.FileName;
                XmlDocument doc = new XmlDocument();
                // Load throws on a missing or malformed file; nothing in this handler catches it.
                doc.Load(txtHttpConfigPath.Text);
                XmlNode node = null;
                // XPath into the admin application's add element whose key is pathSounds; its
                // value attribute becomes the sounds folder name used in every local download path
                // and every prompt URL.
                node = doc.SelectSingleNode("http/domain/application[@id=\"admin\"]/add[@key=\"pathSounds\"]");
                if (node != null)
                {
                    if (MessageBox.Show(string.Format("Http.config is specifying \"sounds folder name\" to {0}.\nDo you want to use that value when computing sound paths?", node.Attributes["value"].Value), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        txtHomeSounds.Text = node.Attributes["value"].Value;
                }
                // pathConfigs feeds txtConfigs, the prefix HandlePreprocessor and
                // HandleQueueOvfPreprocessor put in front of the rewritten config file names.
                node = doc.SelectSingleNode("http/domain/application[@id=\"admin\"]/add[@key=\"pathConfigs\"]");
                if (node != null)
                {
                    if (MessageBox.Show(string.Format("Http.config is specifying \"configs folder name\" to {0}.\nDo you want to use that value when computing IVR config paths?", node.Attributes["value"].Value), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        txtConfigs.Text = node.Attributes["value"].Value;
                }
                // pathMoh feeds txtMoh, the folder ProcessMohFile copies music-on-hold files into.
                node = doc.SelectSingleNode("http/domain/application[@id=\"admin\"]/add[@key=\"pathMoh\"]");
                if (node != null)
                {
                    if (MessageBox.Show(string.Format("Http.config is specifying \"moh folder name\" to {0}.\nDo you want to use that value when computing sound paths?", node.Attributes["value"].Value), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        txtMoh.Text = node.Attributes["value"].Value;
                }
                // An application carrying serviceId 'adminupload' takes precedence; its id
                // attribute names the upload service that InsertPrompt writes into every prompt
                // URL.
                node = doc.SelectSingleNode("http/domain/application[@serviceId=\"adminupload\"]");
                if (node != null)
                {
                    if (MessageBox.Show(string.Format("Http.config is specifying \"{0}\" as \"adminupload\" service.\nDo you want to use that value when computing sound paths?", node.Attributes["id"].Value), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        txtUpload.Text = node.Attributes["id"].Value;
                }
                else
                {
                    // Fallback when no application declares serviceId 'adminupload': an
                    // application with id 'upload' is offered instead, and accepting copies that
                    // id into txtUpload.
                    node = doc.SelectSingleNode("http/domain/application[@id=\"upload\"]");
                    if (node != null)
                    {
                        if (MessageBox.Show(string.Format("Http.config is defining a service with id \"upload\".\nDo you plan to use that service as \"adminupload\" service ( in which case you will add serviceId=\"adminupload\" later)?\nDo you want to use that value when computing sound paths?", node.Attributes["id"].Value), "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            txtUpload.Text = node.Attributes["id"].Value;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Shows DlgChoice listing the given objects by Description, keyed by Id, with
        /// defaultChoice preselected, and returns the picked object. Any dialog result other than
        /// OK returns null, which every caller treats as 'create a new default with the fixed id'.
        /// </summary>
        private AdminObject ChooseIn(AdminObject[] choices, string typeToSelect, string role, AdminObject defaultChoice)
        {
            DlgChoice dlg = new DlgChoice();
            dlg.lblDescription.Text = string.Format("Please select the {0} that will be used as {1}. If none of the object is appropriate, choose 'Create new' to create a new {1}.",typeToSelect,role);
            dlg.listItems.DataSource = choices;
            dlg.listItems.DisplayMember = "Description";
            dlg.listItems.ValueMember = "Id";
            dlg.listItems.SelectedItem = defaultChoice;
            if (dlg.ShowDialog() == DialogResult.OK)
                return ((dlg.listItems.SelectedItem as AdminObject));
            else
                return null;
        }
        /// <summary>
        /// Variant of the dialog for plain host strings. The second button reads 'Cancel' while the
        /// dialog is open and gets its old label back on both exit paths; the picked host, or null
        /// when not confirmed, is returned.
        /// </summary>
        private string ChooseHostIn(string[] choices)
        {
            DlgChoice dlg = new DlgChoice();
            dlg.lblDescription.Text = "Please select the host to use when constructing sound paths.";
            dlg.listItems.DataSource = choices;
            
            string prevText = dlg.button2.Text;
            dlg.button2.Text = "Cancel";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                dlg.button2.Text = prevText;
                return ((dlg.listItems.SelectedItem as string));
            }
            else
            {
                dlg.button2.Text = prevText;
                return null;
            }
        }

        /// <summary>
        /// Splits the admin connection string on ';', keeps every item except Initial Catalog and
        /// records that item's value as the admin database name. Example: 'Data Source=srv;Initial
        /// Catalog=Admin;Integrated Security=SSPI' gives m_AdminDbName 'Admin' and
        /// m_NoDbConnectionString 'Data Source=srv;Integrated Security=SSPI;'. The temporary
        /// database name is captured from its text box at the same time.
        /// </summary>
        private void PrepareNoDBConnectionString()
        {
            string[] itms = m_AdminConnectionString.Split(';');
            StringBuilder builder = new StringBuilder(128);
            for (int i = 0; i < itms.Length; i++)
            {
                // The prefix test ignores case, so 'initial catalog=' is removed as well; other
                // spellings of the same setting, such as 'Database=', are kept in the string.
                if (!itms[i].StartsWith("Initial Catalog=", StringComparison.OrdinalIgnoreCase))
                {
                    builder.Append(itms[i]);
                    builder.Append(";");
                }
                else
                {
                    // Splitting with a limit of 2 keeps any further '=' inside the database name.
                    m_AdminDbName = itms[i].Split(new string[] { "=" }, 2, StringSplitOptions.None)[1];
                }
            }
            m_NoDbConnectionString = builder.ToString();
            m_TempAdminDbName = txtV2DbName.Text;
        }

        /// <summary>
        /// Disables the button so a second run cannot start while the worker is busy;
        /// RunWorkerCompleted turns it back on.
        /// </summary>
        private void btnMigrate_Click(object sender, EventArgs e)
        {
            btnMigrate.Enabled = false;
            backgroundWorker1.RunWorkerAsync();
        }
        /// <summary>
        /// Number of progress dots written on the current log line; AddDotProgress breaks the line
        /// after 200 and EndDotProgress resets the count.
        /// </summary>
        private int dotcounter = 0; 
        /// <summary>
        /// Runs the migration on the worker thread in a fixed order whose steps depend on each
        /// other: parse Http.config, copy the database, update structure, settle defaults, remap
        /// ids, rename resources and set new values, convert plannings, sync AdminAccess, fetch
        /// inbound, outbound and queue sounds and configs, music on hold, then languages. Any
        /// exception ends the run and is written to the log. Changes already made to the temporary
        /// database stay.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Clearing is marshalled to the UI thread, since this handler runs on the worker
            // thread where InvokeRequired is true.
            if (txtProgress.InvokeRequired)
                txtProgress.Invoke(new Action(()=>{ txtProgress.Clear(); }));

            m_Warnings.Clear();
            // Puts every step icon back to the waiting image before the new run.
            ProgressReset();

            #region Http config parse
            try
            {
                AddProgress("Opening Http.config");
                XmlDocument doc = new XmlDocument();
                // Load the Http.Config file and retrieve migration information from there
                doc.Load(txtHttpConfigPath.Text);
                AddProgress("Http.config opened");
                // Only the admin application's 'connection' key is read at run time; sounds,
                // configs, moh and upload names come from the text boxes.
                XmlNode node = doc.SelectSingleNode("http/domain/application[@id=\"admin\"]/add[@key=\"connection\"]");
                if (node != null)
                {
                    m_AdminConnectionString = node.Attributes["value"].Value;
                    AddProgress("---- Admin connection string retrieved");
                    // Must run before DuplicateDb and every query below: it fills
                    // m_NoDbConnectionString, m_AdminDbName and m_TempAdminDbName.
                    PrepareNoDBConnectionString();
                }
                #endregion

                #region Base database duplication

                ProgressDuplicateDbStep = 1; // Due to potential updates done by AdminAccess, we prefer to work on a database equivalent to the admin database, deleting it only when explicitly agreed by user.
                AddProgress("Copying admin database to temporary database " + m_TempAdminDbName);
                // Backs up the admin database and restores it under the temporary name; throws,
                // ending the run, when the user refuses to overwrite an existing temporary
                // database.
                DuplicateDb();
                AddProgress("Database copy completed with success");
                ProgressDuplicateDbStep = 2;
                #endregion

                #region Structure update through AdminAccess
                ProgressRunAdminAccessStep = 1;
                // Static version value set before the engine below is constructed.
                AdminAccess.Version = "2";
                AddProgress("Starting \"AdminAccess\" engine on temporary database to ensure structure...");
                // Points the engine at the temporary database by appending its Initial Catalog to
                // the catalog-less string, so the admin database itself is never opened by
                // AdminAccess.
                m_AdminAccess = new AdminAccess(m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName, string.Empty);
                m_AdminAccess.Start(true, true, true);
                AddProgress("Database structure is now up to date");
                ProgressRunAdminAccessStep = 2;
                #endregion

                #region Lookup defaults objects and replace them by new ones if necessary
                // The defaults step stays marked as running through the remap, renaming and
                // new-value updates below, and is marked done only after them.
                ProgressVerifyDefaultObjects = 1;
                AddProgress(string.Format("---- {0} agents", m_AdminAccess.Agents.Length));
                AddProgress(string.Format("---- {0} campaigns", m_AdminAccess.Campaigns.Length));
                AddProgress(string.Format("---- {0} phones", m_AdminAccess.Phones.Length));

                // Administration objects that need to be ensured as existing
                // New objects will have a well-known id padded with '+'
                // below are keys to look for, there are declared additively during each test and are processed at the end
                // when all objects has been checked
                Dictionary<string, string> newObjectsIdMapping = new Dictionary<string, string>(); // old id , new id
                // Fixed ids of defaults that had nothing to promote; the creation switch below
                // inserts them in the order they were added here.
                List<string> newObjectsToCreate = new List<string>(); // new id

                AddProgress("Discovering default objects");

                // Reset before each kind of default object. It stays false when no object exists,
                // when the user cancels the choice dialog (ChooseIn returns null) or picks an IVR
                // already promoted; the default is then created with its fixed id.
                bool objectAlreadyExists = false;

                // First identify default user, if not existing let the user choose one
                Agent defaultAgent = m_AdminAccess.GetAgent(DefaultAgentId);
                // Already migrated: an agent with the fixed id exists, so nothing is promoted or
                // created.
                if (defaultAgent != null)
                {
                    AddProgress(string.Format("---- Agent '{0}' is already the default user",defaultAgent.Account));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.Agents.Length > 0)
                {
                    // Offers every agent, preselecting the one whose account is '100'. The chosen
                    // agent's id is mapped to DefaultAgentId so the remap pass renames that
                    // agent's key and every reference to it.
                    defaultAgent = ChooseIn(m_AdminAccess.Agents, "agent", "default user", m_AdminAccess.GetAgentByAccount("100")) as Agent;
                    if (defaultAgent != null)
                    {
                        AddProgress(string.Format("---- Agent '{0}' will be promoted to default user", defaultAgent.Account));
                        // Dictionary.Add throws on a duplicate key; agent, location, resource, amd
                        // settings and callback rule each add at most one entry, and the two later
                        // IVR roles check ContainsKey first.
                        newObjectsIdMapping.Add(defaultAgent.Id, DefaultAgentId);
                        objectAlreadyExists = true;
                    }
                }

                // Reached when no agent exists at all or the dialog was not confirmed.
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Agent '100' will be created as default user"));
                    newObjectsToCreate.Add(DefaultAgentId);
                }

                // Second, identify default location
                Location defaultLocation = m_AdminAccess.GetLocation(DefaultLocationId);
                objectAlreadyExists = false;
                if (defaultLocation != null)
                {
                    AddProgress(string.Format("---- Location '{0}' is already the default location", defaultLocation.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.Locations.Length > 0)
                {
                    // Preselects the first location; whichever one the user confirms is mapped to
                    // DefaultLocationId.
                    defaultLocation = ChooseIn(m_AdminAccess.Locations, "location", "default location", m_AdminAccess.Locations[0]) as Location;
                    if (defaultLocation != null)
                    {
                        AddProgress(string.Format("---- Location '{0}' will be promoted to default location", defaultLocation.Description));
                        newObjectsIdMapping.Add(defaultLocation.Id, DefaultLocationId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default location will be created"));
                    newObjectsToCreate.Add(DefaultLocationId);
                }

                // Third, identify the default resource
                objectAlreadyExists = false;
                // Same pattern for resources: fixed id present, else pick one (first preselected),
                // else create.
                Resource defaultResource = m_AdminAccess.GetResource(DefaultResourceId);
                if (defaultResource != null)
                {
                    AddProgress(string.Format("---- Resource '{0}' is already the default resource", defaultResource.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.Resources.Length > 0)
                {
                    // Preselects the first resource; the confirmed one is mapped to
                    // DefaultResourceId.
                    defaultResource = ChooseIn(m_AdminAccess.Resources, "resource", "default resource", m_AdminAccess.Resources[0]) as Resource;
                    if (defaultResource != null)
                    {
                        AddProgress(string.Format("---- Resource '{0}' will be promoted to default resource", defaultResource.Description));
                        newObjectsIdMapping.Add(defaultResource.Id, DefaultResourceId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default resource will be created"));
                    newObjectsToCreate.Add(DefaultResourceId);
                }

                // Fourth, identify the default AmdSettings
                objectAlreadyExists = false;
                // Same pattern for amd settings.
                AmdSettings defaultAmdSettings = m_AdminAccess.GetAmdSettings(DefaultAmdSettingsId);
                if (defaultAmdSettings != null)
                {
                    AddProgress(string.Format("---- Amd settings '{0}' is already the default amd settings", defaultAmdSettings.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.AmdSettings.Length > 0)
                {
                    // Preselects the first amd settings whose ServerUrl is exactly 'amd'; when
                    // none has it, defaultChoice stays null.
                    AmdSettings defaultChoice = null;
                    foreach(AmdSettings setting in m_AdminAccess.AmdSettings)
                        if ("amd".Equals(setting.ServerUrl))
                        {
                            defaultChoice = setting;
                            break;
                        }

                    defaultAmdSettings = ChooseIn(m_AdminAccess.AmdSettings, "amd settings", "default amd settings", defaultChoice) as AmdSettings;
                    if (defaultAmdSettings != null)
                    {
                        AddProgress(string.Format("---- Amd settings '{0}' will be promoted to default amd settings", defaultAmdSettings.Description));
                        newObjectsIdMapping.Add(defaultAmdSettings.Id, DefaultAmdSettingsId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default Amd settings will be created"));
                    newObjectsToCreate.Add(DefaultAmdSettingsId);
                }

                // Fifth, identify the default IVR
                objectAlreadyExists = false;
                // Preprocessors fill three roles from one list, standard IVR, callback IVR and
                // monitoring IVR, each with its own fixed id and its own preselection.
                Preprocessor defaultPrepr = m_AdminAccess.GetPreprocessor(DefaultIvrId);
                if (defaultPrepr != null)
                {
                    AddProgress(string.Format("---- Preprocessor '{0}' is already the default standard IVR", defaultPrepr.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.Preprocessors.Length > 0)
                {
                    // Preselects the first preprocessor whose Resource is 'ivr'; the renaming to
                    // 'ivr-v2' runs later, so the old names still apply at this point.
                    Preprocessor recommandedChoice = null;
                    foreach (Preprocessor pres in m_AdminAccess.Preprocessors)
                        if ("ivr".Equals(pres.Resource))
                        {
                            recommandedChoice = pres;
                            break;
                        }
                    // No ContainsKey check for this role: at this point the mapping only holds ids
                    // taken from the agent, location, resource and amd settings lists.
                    defaultPrepr = ChooseIn(m_AdminAccess.Preprocessors, "preprocessor", "default standard ivr", recommandedChoice) as Preprocessor;
                    if (defaultPrepr != null)
                    {
                        AddProgress(string.Format("---- Preprocessor '{0}' will be promoted to default standard IVR", defaultPrepr.Description));
                        newObjectsIdMapping.Add(defaultPrepr.Id, DefaultIvrId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default standard IVR will be created"));
                    newObjectsToCreate.Add(DefaultIvrId);
                }

                // Then, identify the default callback IVR
                objectAlreadyExists = false;
                // Reuses defaultPrepr. The preprocessor promoted as standard IVR is offered again;
                // chosen again, it keeps its first role and this default is created.
                defaultPrepr = m_AdminAccess.GetPreprocessor(DefaultCallbackIvrId);
                if (defaultPrepr != null)
                {
                    AddProgress(string.Format("---- Preprocessor '{0}' is already the default callback IVR", defaultPrepr.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.Preprocessors.Length > 0)
                {
                    Preprocessor recommandedChoice = null;
                    // Preselects the first preprocessor whose Resource is 'callback'.
                    foreach (Preprocessor pres in m_AdminAccess.Preprocessors)
                        if ("callback".Equals(pres.Resource))
                        {
                            recommandedChoice = pres;
                            break;
                        }
                    defaultPrepr = ChooseIn(m_AdminAccess.Preprocessors, "preprocessor", "default callback ivr", recommandedChoice) as Preprocessor;
                    // ContainsKey keeps Dictionary.Add from throwing on an id already mapped to
                    // the standard IVR role.
                    if (defaultPrepr != null && !newObjectsIdMapping.ContainsKey(defaultPrepr.Id))
                    {
                        AddProgress(string.Format("---- Preprocessor '{0}' will be promoted to default callback IVR", defaultPrepr.Description));
                        newObjectsIdMapping.Add(defaultPrepr.Id, DefaultCallbackIvrId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default callback IVR will be created"));
                    newObjectsToCreate.Add(DefaultCallbackIvrId);
                }

                // Now, identify the default monitor authenticate IVR
                objectAlreadyExists = false;
                defaultPrepr = m_AdminAccess.GetPreprocessor(DefaultMonauthIvrId);
                if (defaultPrepr != null)
                {
                    AddProgress(string.Format("---- Preprocessor '{0}' is already the default monitoring IVR", defaultPrepr.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.Preprocessors.Length > 0)
                {
                    Preprocessor recommandedChoice = null;
                    // Preselects the first preprocessor whose Resource is 'monauth'.
                    foreach (Preprocessor pres in m_AdminAccess.Preprocessors)
                        if ("monauth".Equals(pres.Resource))
                        {
                            recommandedChoice = pres;
                            break;
                        }
                    defaultPrepr = ChooseIn(m_AdminAccess.Preprocessors, "preprocessor", "default monitoring ivr", recommandedChoice) as Preprocessor;
                    // Also refuses a preprocessor already promoted to the standard or callback
                    // role, so that role's mapping stays intact and a new monitoring IVR is
                    // created instead.
                    if (defaultPrepr != null && !newObjectsIdMapping.ContainsKey(defaultPrepr.Id))
                    {
                        AddProgress(string.Format("---- Preprocessor '{0}' will be promoted to default monitoring IVR", defaultPrepr.Description));
                        newObjectsIdMapping.Add(defaultPrepr.Id, DefaultMonauthIvrId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default monitoring IVR will be created"));
                    newObjectsToCreate.Add(DefaultMonauthIvrId);
                }

                // Last but not least, identify the default callback rule.
                objectAlreadyExists = false;
                // Same pattern for callback rules, preselecting the first rule.
                CallbackRule defaultCallbackRule = m_AdminAccess.GetCallbackRule(DefaultCallbackRuleId);
                if (defaultCallbackRule != null)
                {
                    AddProgress(string.Format("---- Callback rule '{0}' is already the default callback rule", defaultCallbackRule.Description));
                    objectAlreadyExists = true;
                }
                else if (m_AdminAccess.CallbackRules.Length > 0)
                {
                    defaultCallbackRule = ChooseIn(m_AdminAccess.CallbackRules, "callback rule", "default callback rule", m_AdminAccess.CallbackRules[0]) as CallbackRule;
                    if (defaultCallbackRule != null)
                    {
                        AddProgress(string.Format("---- Callback rule '{0}' will be promoted to default callback rule", defaultCallbackRule.Description));
                        newObjectsIdMapping.Add(defaultCallbackRule.Id, DefaultCallbackRuleId);
                        objectAlreadyExists = true;
                    }
                }
                if (!objectAlreadyExists)
                {
                    AddProgress(string.Format("---- Default callback rule will be created"));
                    newObjectsToCreate.Add(DefaultCallbackRuleId);
                }

                //
                // -- Create new default objects
                //
                foreach (string newDfltObject in newObjectsToCreate)
                {
                    // The list follows discovery order, so the agent insert, when needed, comes
                    // before the others that write DefaultAgentId as creator, and the location
                    // insert comes before the resource that references DefaultLocationId.
                    switch (newDfltObject)
                    {
                        case DefaultAgentId:
                            {
                                // Pass key for the created agent: MD5 of an empty input, turned
                                // into text with the system default encoding.
                                MD5 md5 = MD5.Create();
                                md5.Initialize();
                                byte[] hashed = md5.ComputeHash(Encoding.Default.GetBytes(string.Empty));
                                string passkey = Encoding.Default.GetString(hashed);
                                // Looks for a free account among '100', '1000', '10000' and so on,
                                // ten candidates at most. Example: with '100' and '1000' taken,
                                // GetAgentByAccount returns null for '10000' and that account is
                                // used.
                                string account = "100";
                                bool errored = false;
                                int n = 0;
                                while (n < 10)
                                {
                                    if (m_AdminAccess.GetAgentByAccount(account) == null)
                                    {
                                        // errored becomes true when a free account is found; it
                                        // stays false only when all ten candidates are taken.
                                        errored = true;
                                        break;
                                    }
                                    account += '0';
                                    ++n;
                                }
                                if (!errored)
                                {
                                    // Returning here skips every later step, including the remap,
                                    // and the worker then completes normally with the partly
                                    // migrated temporary database.
                                    AddProgress("Aborting due to impossibility to find an available account...");
                                    return;
                                }
                                // String-built insert: {0} is the fixed id, also written as
                                // creator and last modifier, {1} the pass key and {2} the account
                                // found above.
                                ExecuteQuery(string.Format("insert into agents (id, Account, Expert, PassKey, Description, FirstName, LastName, AdministrationLevel, CreatorId, LastModifiedBy ) values ('{0}', '{2}', 1, '{1}', 'Default user', 'Belnolia', 'Belnolia', 3, '{0}', '{0}')",newDfltObject, passkey, account));
                                break;
                            }
                        case DefaultLocationId:
                            {

                                // Default location with the neutral number format, created and
                                // last modified by the default agent.
                                ExecuteQuery(string.Format("insert into locations (id, Description, DefaultCost, NumberFormat, CreatorId, LastModifiedBy) values ('{0}', 'Default location', 0, '{1}' , '{2}', '{2}')", newDfltObject, NeutralNumberFormat, DefaultAgentId));
                                break;
                            }
                        case DefaultResourceId:
                            {
                                // Default resource attached to the default location, with a fixed
                                // base URI and user agent.
                                ExecuteQuery(string.Format("insert into resources (id, Description, LocationId, BaseUri, UserAgent, CreatorId, LastModifiedBy) values ('{0}', 'Default resource','{1}','sip:1.2.3.4', 'Asterisk', '{2}', '{2}')", newDfltObject, DefaultLocationId, DefaultAgentId));
                                break;
                            }
                        case DefaultAmdSettingsId:
                            {
                                // ServerUrl 'amd' is the same value the promotion step preselects
                                // on.
                                ExecuteQuery(string.Format("insert into amdsettings (id, Description, ServerUrl, CreatorId, LastModifiedBy) values ('{0}', 'Default detection settings', 'amd', '{1}', '{1}')", newDfltObject,  DefaultAgentId));
                                break;
                            }
                        case DefaultIvrId:
                            {
                                // The standard IVR gets the 'ivr-v2' resource name directly, the
                                // value that the later renaming also gives old 'ivr'
                                // preprocessors.
                                ExecuteQuery(string.Format("insert into preprocessors (id, Description, MediaType, Resource, EditorUrl, CreatorId, LastModifiedBy ) values ('{0}', 'Default IVR', 1, 'ivr-v2', 'ZalriRex.IvrAdmin, IvrAdmin', '{1}', '{1}')",  newDfltObject, DefaultAgentId));
                                break;
                            }
                        case DefaultCallbackIvrId:
                            {
                                // The callback IVR gets 'callback-v2' and its own editor type,
                                // matching the names HandlePreprocessor recognises.
                                ExecuteQuery(string.Format("insert into preprocessors (id, Description, MediaType, Resource, EditorUrl , CreatorId, LastModifiedBy) values ('{0}', 'Default callback IVR', 1, 'callback-v2', 'ZalriRex.CallbackIvrAdmin, IvrAdmin', '{1}', '{1}')", newDfltObject, DefaultAgentId));
                                break;
                            }
                        case DefaultMonauthIvrId:
                            {
                                // The monitoring IVR keeps the resource 'monauth' and is inserted
                                // without an EditorUrl.
                                ExecuteQuery(string.Format("insert into preprocessors (id, Description, MediaType, Resource, CreatorId, LastModifiedBy ) values ('{0}', 'Default monitoring authenticate IVR', 1, 'monauth', '{1}', '{1}')", newDfltObject, DefaultAgentId));
                                break;
                            }
                        case DefaultCallbackRuleId:
                            {
                                // The default callback rule is 26 action rows with precedences 0
                                // to 25, inserted before the rule row itself; the numeric columns
                                // are written as they stand.
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	0,	0,	1,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	1,	0,	2,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	2,	0,	3,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	3,	0,	4,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	4,	0,	5,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	5,	0,	6,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',	6,	0,	11,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 7,	0,	10,	1,	4,	120,	0,	1320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  8,	2,	2,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  9,	0,	2,	0,	3,	120,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  10,	0,	1,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  11,	10,	3,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  12,	0,	3,	0,	3,	120,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  13,	10,	4,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  14,	0,	4,	0,	3,	120,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  15,	10,	5,	0,	1,	10,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  16,	0,	5,	0,	3,	10,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}',  17,	0,	6,	0,	3,	60,	0,	0,	1,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 18,  10,	7,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 19,  5,	7,	0,	4,	1320,	0,	4320,	0,	1)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 20,  0,	7,	0,	4,	1320,	0,	4320,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 21,  0,	10,	0,	3,	10,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 22,  2,	11,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 23,  0,	11,	0,	3,	120,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 24,  2,	0,	0,	1,	0,	0,	0,	0,	0)", newDfltObject));
                                ExecuteQuery(string.Format("insert into callbackruleActions (CallbackRule, Precedence, ConsecutiveStatusCount, EndReason, Callback, Action, RelativeDelay, FixedTime, Validity, ForceProgressive, LooseTarget) values ('{0}', 25,  0,	0,	0,	3,	120,	0,	0,	0,	0)", newDfltObject));
                                // The rule row goes in last, after all its action rows.
                                ExecuteQuery(string.Format("insert into callbackrules (Id, Description, CallbackValidity, CreatorId, LastModifiedBy) values ('{0}', 'Default callback rules', 4320, '{1}', '{1}')", newDfltObject, DefaultAgentId));
                                break;
                            }
                        // Only the eight fixed ids are ever added to the list, so nothing reaches
                        // this case.
                        default:
                            break;
                    }
                }

                #endregion

                #region "Copy Previous objects"

                // Remap pass: every user table of the temporary database is scanned for string
                // values equal to an old id in newObjectsIdMapping, and those values are rewritten
                // to the matching fixed id. This renames the promoted object's own key as well as
                // every reference to it, in any column of any table.
                using (SqlConnection conn = new SqlConnection())
                {
                    conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                    conn.Open();

                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // xtype 'U' selects user tables in the sysobjects compatibility view.
                        cmd.CommandText = "select name from sysobjects where xtype = 'U'";
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A second connection is needed because conn still has the
                                // table-name reader open, and without multiple active result sets
                                // a connection carries one open reader at a time.
                                using (SqlConnection conn2 = new SqlConnection())
                                {
                                    conn2.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                                    conn2.Open();
                                    using (SqlCommand cmd2 = conn2.CreateCommand())
                                    {
                                        // Table names are bracket-quoted through QuoteName.
                                        cmd2.CommandText = "Select * from " + QuoteName(reader.GetString(0));
                                        bool inProgress = true;
                                        // Restartable scan: after each update the SELECT runs
                                        // again from the first row. The loop ends once a full pass
                                        // finds no mapped value; an updated value becomes a fixed
                                        // id, which is never a key of the mapping, so rows stop
                                        // matching.
                                        while (inProgress)
                                        {
                                            inProgress = false;
                                            using (SqlDataReader reader2 = cmd2.ExecuteReader())
                                            {
                                                while (reader2.Read())
                                                {
                                                    List<string> sets = new List<string>();
                                                    List<string> wheres = new List<string>();
                                                    List<SqlParameter> parameters = new List<SqlParameter>();

                                                    // Collects, for each string column holding an old
                                                    // id, one SET to the new id and one WHERE on the old
                                                    // id, with parameters named after the column index.
                                                    for (int n = 0; n < reader2.FieldCount; n++)
                                                    {
                                                        object value = reader2.GetValue(n);
                                                        if (value is string)
                                                        {
                                                            if (newObjectsIdMapping.ContainsKey(value as string))
                                                            {
                                                                // Example: a row whose column 3, CreatorId, holds
                                                                // promoted agent id 'abc' adds '[CreatorId]=@set3'
                                                                // and '[CreatorId]=@where3', with @set3 the fixed
                                                                // agent id and @where3 'abc'.
                                                                sets.Add(string.Format("{0}=@set{1}", QuoteName(reader2.GetName(n)), n));
                                                                wheres.Add(string.Format("{0}=@where{1}", QuoteName(reader2.GetName(n)), n));
                                                                parameters.Add(new SqlParameter("@set" + n, newObjectsIdMapping[value as string]));
                                                                parameters.Add(new SqlParameter("@where" + n, value as string));
                                                            }
                                                        }
                                                    }
                                                    // Only rows holding at least one mapped value
                                                    // produce an update.
                                                    if (sets.Count > 0)
                                                    {
                                                        using (SqlConnection conn3 = new SqlConnection())
                                                        {
                                                            conn3.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                                                            conn3.Open();
                                                            using (SqlCommand cmd3 = conn3.CreateCommand())
                                                            {
                                                                // Timeout of 300 seconds for the update.
                                                                cmd3.CommandTimeout = 300;
                                                                // The WHERE matches every row of the table with the
                                                                // same old values, so one statement fixes many rows
                                                                // at once; AND joins the conditions when several
                                                                // columns matched in the same row.
                                                                cmd3.CommandText = string.Format("Update {0} set {1} where {2}", QuoteName(reader.GetString(0)), string.Join(",", sets.ToArray()), string.Join(" AND ", wheres.ToArray()));
                                                                cmd3.Parameters.AddRange(parameters.ToArray());
                                                                AddProgress(cmd3);
                                                                // Closing the reader before the break ends this
                                                                // pass; setting inProgress makes the outer while
                                                                // loop issue the SELECT again from the start.
                                                                reader2.Close();
                                                                AddProgress(cmd3.ExecuteNonQuery());
                                                                inProgress = true;
                                                                conn3.Close();
                                                                break;
                                                            }

                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                    conn2.Close();
                                }

                            }

                        }

                    }
                    conn.Close();
                }
                #endregion

                #region Update resource names

                AddProgress(string.Format("Renaming resource names"));

                // Renames v1 resource names to their v2 counterparts with in-place updates: hold
                // music URIs, IVR and callback preprocessor resources, and queue wait resources.
                // Each statement is logged with its affected row count.
                using (SqlConnection conn4 = new SqlConnection())
                {
                    conn4.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                    conn4.Open();
                    using (SqlCommand cmd4 = conn4.CreateCommand())
                    {
                        // REPLACE changes only the 'sip:hold@' part: 'sip:hold@host' becomes
                        // 'sip:hold-v2@host', and values not starting with 'sip:hold@' are left
                        // alone.
                        cmd4.CommandText = "update resources set holdmusicplayer = replace(holdmusicplayer,'sip:hold@','sip:hold-v2@') where holdmusicplayer like 'sip:hold@%'";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update preprocessors set resource = 'ivr-v2' where resource = 'ivr'";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update preprocessors set resource = 'callback-v2' where resource = 'callback'";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update activities set WaitResource = 'queue-v2' where WaitResource = 'queue'";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        // Unlike the activities update, every queue row is set, whatever its
                        // previous WaitResource.
                        cmd4.CommandText = "update queues set WaitResource = 'queue-v2'";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        // Ensures the default agent has Expert set, whether it was promoted or
                        // created.
                        cmd4.CommandText = "update agents set Expert = 1 where id = '" + DefaultAgentId + "'";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                    }
                    conn4.Close();
                }

                #endregion

                #region Set some new default values

                AddProgress(string.Format("Setting default values for new fields"));

                using (SqlConnection conn4 = new SqlConnection())
                {
                    conn4.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                    conn4.Open();
                    using (SqlCommand cmd4 = conn4.CreateCommand())
                    {
                        // These updates apply to all rows and overwrite the values copied from the
                        // old database.
                        cmd4.CommandText = "update campaigns set advanced = 1";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update campaigns set numberformat = '" + NeutralNumberFormat + "'"; 
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update locations set numberformat = '" + NeutralNumberFormat + "'"; 
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update specialdays set closed = 1";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        // Order matters: empty scripts become null first, so the next update
                        // clears scriptid only where a real script text exists, and the join then
                        // fills script from the preprocessor description for the rows that still
                        // have a scriptid.
                        cmd4.CommandText = "update activities set script = null where script= ''";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update activities set scriptid = null where script is not null";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        cmd4.CommandText = "update a set script = p.description from activities a inner join preprocessors p on a.scriptid = p.id";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                        // Only actions of type 3 with an empty Param change to type 0.
                        cmd4.CommandText = "update closedactions set ActionType=0 where ActionType=3 and Param = ''";
                        AddProgress(cmd4);
                        AddProgress(cmd4.ExecuteNonQuery());
                    }
                    conn4.Close();
                }
                #endregion

                ProgressVerifyDefaultObjects = 2;

                #region Convert plannings

                // Planning conversion: weekly spans with a day mask become a single list of
                // boundary points over the week, one row per point with DaysOfWeek 0.
                ProgressConvertingPlannings = 1;

                AddProgress("Converting plannings");

                using (SqlConnection conn = new SqlConnection())
                {
                    conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        Dictionary<string, SortedList<int, bool>> plannings = new Dictionary<string, SortedList<int, bool>>();

                        // Reads every weekly span of the plannings that have no span with
                        // DaysOfWeek 0, ordered by planning so the rows of one planning arrive
                        // together. Plannings that already own such a span are left out of the
                        // conversion.
                        cmd.CommandText = "select pts.planningId, pts.StartTime, pts.EndTime, pts.daysofweek, p.WorkTimePlanning from PlanningTimeSpans pts inner join Planning p on p.id=pts.planningid where DaysOfWeek <> 0 and planningid not in (select planningid from PlanningTimeSpans where DaysOfWeek = 0) order by planningId";
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            string currentPlanningId = null;
                            SortedList<int, bool> currentPlanning = new SortedList<int, bool>();
                            // Bit masks for day indexes 0 to 6; a span with DaysOfWeek 5 (bits 1
                            // and 4) applies to days 0 and 2.
                            int[] daysOfWeek = { 1, 2, 4, 8, 16, 32, 64 };
                            while (reader.Read())
                            {
                                // A new planning id closes the previous group and starts a fresh
                                // sorted list.
                                if (currentPlanningId != reader.GetString(0) && currentPlanningId != null)
                                {
                                    plannings.Add(currentPlanningId, currentPlanning);
                                    currentPlanning = new SortedList<int, bool>();
                                }
                                currentPlanningId = reader.GetString(0);
                                // For each day in the mask the span becomes two points on a
                                // minute-of-week scale, day * 1440 + minutes: the start stores the
                                // negated WorkTimePlanning flag and the end stores the flag
                                // itself. Example: flag true, StartTime 480, EndTime 1080 on day 1
                                // gives 1920 -> false and 2520 -> true.
                                for (int n = 0; n < 7; n++)
                                {
                                    if ((reader.GetInt32(3) & daysOfWeek[n]) == daysOfWeek[n])
                                    {

                                        // A start landing on a point that holds the flag is the
                                        // end of an adjacent span, so that point is removed and
                                        // the two spans merge. Example: 480-720 and 720-1080, both
                                        // with flag true: the first stores 720 -> true, the
                                        // second's start at 720 removes it, leaving 480 -> false
                                        // and 1080 -> true. A start meeting another start is
                                        // dropped.
                                        if (currentPlanning.ContainsKey((n * 24 * 60) + reader.GetInt32(1)))
                                        {
                                            if (currentPlanning[(n * 24 * 60) + reader.GetInt32(1)] == reader.GetBoolean(4))
                                                currentPlanning.Remove((n * 24 * 60) + reader.GetInt32(1));
                                        }
                                        else
                                            currentPlanning.Add((n * 24 * 60) + reader.GetInt32(1), !reader.GetBoolean(4));
                                        // Mirror rule for the end: an end meeting the start of
                                        // another span, which holds the opposite value, removes
                                        // that point; an end meeting another end is dropped.
                                        if (currentPlanning.ContainsKey((n * 24 * 60) + reader.GetInt32(2)))
                                        {
                                            if (currentPlanning[(n * 24 * 60) + reader.GetInt32(2)] != reader.GetBoolean(4))
                                                currentPlanning.Remove((n * 24 * 60) + reader.GetInt32(2));
                                        }
                                        else
                                            currentPlanning.Add(((n * 24 * 60) + reader.GetInt32(2)), reader.GetBoolean(4));
                                    }
                                }
                            }
                            // Stores the last group, which no change of id closes.
                            if (currentPlanningId != null)
                            {
                                plannings.Add(currentPlanningId, currentPlanning);
                            }
                        }
                        AddProgress(string.Format("---- {0} plannings to convert", plannings.Count));
                        int newPlannings = 0;
                        foreach (KeyValuePair<string, SortedList<int, bool>> planning in plannings)
                        {
                            // Each boundary point becomes one row with DaysOfWeek 0, StartTime the
                            // minute of the week, EndTime 0 and Closed the stored value;
                            // SortedList keeps Keys and Values aligned in ascending minute order.
                            for (int n = 0; n < planning.Value.Values.Count; n++)
                            {
                                // The new commands share conn, which is free again because the
                                // reader above has been disposed.
                                using (SqlCommand cmd2 = conn.CreateCommand())
                                {
                                    newPlannings++;
                                    cmd2.CommandText = "Insert into PlanningTimeSpans (Id, PlanningId, StartTime, EndTime, DaysOfWeek, Closed) values (@id, @planningid, @starttime, @endtime, 0, @closed)";
                                    cmd2.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("N"));
                                    cmd2.Parameters.AddWithValue("@planningid", planning.Key);
                                    cmd2.Parameters.AddWithValue("@starttime", planning.Value.Keys[n]);
                                    cmd2.Parameters.AddWithValue("@endtime", 0);
                                    cmd2.Parameters.AddWithValue("@closed", planning.Value.Values[n]);
                                    cmd2.ExecuteNonQuery();
                                }
                            }
                        }
                        AddProgress(string.Format("---- {0} new planning time spans created", newPlannings));
                        // Removes every span with a non-zero DaysOfWeek from all plannings,
                        // including those whose plannings the SELECT left out.
                        cmd.CommandText = "delete from PlanningTimeSpans where DaysOfWeek <> 0";
                        int deleted = cmd.ExecuteNonQuery();
                        AddProgress(string.Format("---- {0} old planning time spans deleted", deleted));
                    }
                    conn.Close();
                }
                AddProgress("Plannings converted successfully");
                ProgressConvertingPlannings = 2;
                #endregion

                #region Waiting for adminaccess to sync

                // The sync step covers the translation table check and the AdminAccess
                // synchronization.
                ProgressSyncingAdminAccess = 1;

                // Must give sometimes to administration to do its job (watch out!, preprocessors must already have been recorded).
                AddProgress("Translations table verification");
                // Creates the AgentTranslations table when it is missing.
                SetupTranslationTable();

                AddProgress("Waiting for \"AdminAccess\" synchronization");
                // Called after all the direct SQL changes above and before activities, queues and
                // resources are read from AdminAccess below.
                m_AdminAccess.SyncUpdate();
                ProgressSyncingAdminAccess = 2;
                #endregion

                #region Inbound compute sound and cfg file paths
                ProgressRetrievingSoundsInbound = 1;
                // For each inbound activity: its pre- and postprocessor configs, its overflow
                // prompt and overflow action, then every closed action. Each handler downloads
                // files into the temp folder under the sounds folder and the activity id, and
                // rewrites the matching database field.
                foreach (InboundActivity activity in m_AdminAccess.InboundActivities)
                {
                    // GetCampaign's result is dereferenced directly, so each activity's campaign
                    // must exist in AdminAccess.
                    AddProgress(string.Format("Retrieving sounds files for inbound activity {0}(campaign {1}): {2}", activity.Description,m_AdminAccess.GetCampaign(activity.CampaignId).Description,  activity.Id));
                    if (activity.Preprocessor != null)
                        HandlePreprocessor(activity.Preprocessor, activity.Id,string.Empty);
                    if (activity.Postprocessor != null)
                        HandlePreprocessor(activity.Postprocessor, activity.Id,"p");

                    if (!string.IsNullOrEmpty(activity.OverflowPrompt))
                    {
                        // Overflow prompt files are looked up in the activity's own folder; the
                        // returned new prompt id replaces OverflowPrompt, and null, when no
                        // resource has the file, leaves it unchanged.
                        string generatedId = HandlePlayPromptMessage(activity.Id, activity.OverflowPrompt);
                        if (generatedId != null)
                            UpdateInboundActivityOverflowPrompt(activity.Id, generatedId);
                    }
                    if (activity.OverflowActionTypeValue == OverflowAction.PreprocessorV1)
                    {
                        if (!string.IsNullOrEmpty(activity.OverflowParam))
                        {
                            // Type 'o' selects the overflow config file and
                            // inboundactivities.OverflowPreprocessorParams.
                            HandlePreprocessor(m_AdminAccess.GetPreprocessor(activity.OverflowParam), activity.Id, "o");
                        }
                    }
                    else if (activity.OverflowActionTypeValue == OverflowAction.PlayMessage)
                    {
                        if (!string.IsNullOrEmpty(activity.OverflowParam))
                        {
                            // Play-message files come from the shared 'main' folder; the new
                            // prompt id replaces OverflowParam.
                            string generatedId = HandlePlayMessage(activity.Id, activity.OverflowParam);
                            if (generatedId != null)
                                UpdateInboundActivityOverflowParam(activity.Id, generatedId);
                        }
                    }

                    // Closed actions without a planning are 'no agent' actions (type 'n'); with a
                    // planning they are closed actions, type 'c' when no reason is set, otherwise
                    // the reason id itself passed as a postfix.
                    foreach (ClosedAction action in activity.ClosedActions)
                    {
                        if (action.ActionTypeValue == OverflowAction.PreprocessorV1)
                        {
                            if (!string.IsNullOrEmpty(action.Param))
                            {
                                if (action.PlanningId == null)
                                    HandlePreprocessor(m_AdminAccess.GetPreprocessor(action.Param), activity.Id, "n");
                                else
                                {
                                    if (string.IsNullOrEmpty(action.ClosedReasonId))
                                        HandlePreprocessor(m_AdminAccess.GetPreprocessor(action.Param), activity.Id, "c");
                                    else
                                        HandlePreprocessor(m_AdminAccess.GetPreprocessor(action.Param), activity.Id, action.ClosedReasonId,true);
                                }
                            }
                        }
                        else if (action.ActionTypeValue == OverflowAction.PlayMessage)
                        {
                            if (!string.IsNullOrEmpty(action.Param))
                            {
                                // Same routing for play messages: the new prompt id goes into
                                // Param of the matching closedactions rows.
                                string generatedId = HandlePlayMessage(activity.Id, action.Param);
                                if (generatedId != null)
                                {
                                    if (action.PlanningId == null)
                                    {
                                        UpdateNoAgentParam(activity.Id, generatedId);
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(action.ClosedReasonId))
                                            UpdateClosedParam(activity.Id, generatedId,null);
                                        else
                                            UpdateClosedParam(activity.Id, generatedId, action.ClosedReasonId);
                                    }
                                }
                            }
                        }
                    }
                }
                ProgressRetrievingSoundsInbound = 2;
                #endregion

                #region Outbound compute sound and cfg file paths
                // Outbound activities only carry a preprocessor and a postprocessor, handled with
                // types '' and 'p'.
                ProgressRetrievingSoundsOutbound = 1;
                foreach (OutboundActivity activity in m_AdminAccess.OutboundActivities)
                {
                    AddProgress(string.Format("Retrieving sounds files for outbound activity {0}(campaign {1}): {2}", activity.Description, m_AdminAccess.GetCampaign(activity.CampaignId).Description, activity.Id));
                    if (activity.Preprocessor != null)
                        HandlePreprocessor(activity.Preprocessor, activity.Id, string.Empty);
                    if (activity.Postprocessor != null)
                        HandlePreprocessor(activity.Postprocessor, activity.Id, "p");
                }
                ProgressRetrievingSoundsOutbound = 2;
                #endregion

                #region Queues compute sound and cfg file paths
                ProgressRetrievingSoundsQueues = 1;
                // Queue overflow uses its own handler, since the config file names and the target
                // column differ from those of activities.
                foreach (Queue queue in m_AdminAccess.Queues)
                {
                    AddProgress(string.Format("Retrieving sounds files for queue {0} {1}", queue.Description, queue.Id));
                    if (queue.OverflowActionTypeValue == OverflowAction.PreprocessorV1)
                    {
                        if (!string.IsNullOrEmpty(queue.OverflowParam))
                        {
                            HandleQueueOvfPreprocessor(m_AdminAccess.GetPreprocessor(queue.OverflowParam), queue.Id);
                        }
                    }
                    else if (queue.OverflowActionTypeValue == OverflowAction.PlayMessage)
                    {
                        if (!string.IsNullOrEmpty(queue.OverflowParam))
                        {
                            // The queue id takes the place of the activity id for the local
                            // folder, the prompt path and the PromptsLinks row.
                            string generatedId = HandlePlayMessage(queue.Id, queue.OverflowParam);
                            if (generatedId != null)
                            {
                                UpdateQueueOvfParam(queue.Id, generatedId);
                            }
                        }
                    }
                }
                ProgressRetrievingSoundsQueues = 2;
                #endregion

                #region Retrieve and handle MOH

                // Music on hold: for each resource with an FTP URL, its musiconhold.conf is
                // fetched over SFTP and processed by ProcessMohFile.
                ProgressHandlingMoh = 1;
                int resourceNb = 0;
                // Default resource first: its key '0' sorts ahead of '1', and OrderBy is stable,
                // so the other resources keep their order.
                foreach (Resource resource in System.Linq.Enumerable.OrderBy(m_AdminAccess.Resources, (a)=> a.Id.Equals(DefaultResourceId) ? "0" : "1"))
                {
                    if (!string.IsNullOrEmpty(resource.FtpUrl))
                    {
                        // From the second resource on, AdminAccess is synchronized first;
                        // ProcessMohFile skips activities whose MusicPrompt is set, and that value
                        // is written by UpdateWaitMusic directly in the database.
                        if (resourceNb > 0)
                        {
                            AddProgress("Waiting for \"AdminAccess\" synchronization");
                            m_AdminAccess.SyncUpdate();
                        }
                        string[] ftpSplit = resource.FtpUrl.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        string address = ftpSplit[1];
                        int port = 22;
                        // App settings keyed by host can override the SSH user and password; the
                        // resource's FTP credentials are the fallback.
                        string user = System.Configuration.ConfigurationManager.AppSettings["SSH_User_" + address] ?? resource.FtpUser;
                        string password = System.Configuration.ConfigurationManager.AppSettings["SSH_Password_" + address] ?? resource.FtpPassword;

                        SshTransferProtocolBase prot = new Sftp(address, user);
                        AddProgress(string.Format("Connecting to {0} with user {1}",address, user));
                        prot.Password = password;
                        try
                        {
                            // Port comes from app setting 'SSH_' plus the host; a missing or
                            // non-numeric value makes int.Parse throw, and the empty catch keeps
                            // 22.
                            port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SSH_" + address]);
                        }
                        catch
                        { }
                        prot.Connect(port);
                        AddProgress(string.Format("Getting {0} to {1}", "/etc/asterisk/musiconhold.conf", txtTempSoundsFolder.Text+ "\\" + txtHomeSounds.Text + "\\" + resource.Id + "musiconhold.conf"));
                        // Copies the server's music-on-hold configuration into the local sounds
                        // folder, named after the resource id so each resource gets its own copy.
                        prot.Get("/etc/asterisk/musiconhold.conf", txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + resource.Id + "musiconhold.conf");
                        prot.Close();
                        AddProgress(string.Format("Processing musiconhold.conf at {0}", address));
                        // Passes the resource's own FTP credentials; ProcessMohFile applies the
                        // same app-setting overrides.
                        ProcessMohFile(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + resource.Id + "musiconhold.conf", address, resource.FtpUser, resource.FtpPassword);
                        resourceNb++;
                    }
                    else
                    {
                        // Resources without an FTP URL cannot be reached, so they are only
                        // reported as warnings.
                        AddWarning(string.Format("Asterisk '{0}' does not define its FTP url", resource.Description));
                    }
                }
                #endregion

                #region Generate languages

                AddProgress("Generating languages...");

                using (SqlConnection conn = new SqlConnection())
                {
                    conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                    conn.Open();
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        // Adds every language already assigned to agents or activities to the
                        // codes found in IVR configs.
                        cmd.CommandText = "select distinct LanguageId from AgentsLanguages";

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string language = reader.GetString(0);
                                if (!m_Languages.Contains(language))
                                    m_Languages.Add(language);
                            }
                        }

                        cmd.CommandText = "select distinct LanguageId from ActivitiesLanguages";

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string language = reader.GetString(0);
                                if (!m_Languages.Contains(language))
                                    m_Languages.Add(language);
                            }
                        }

                    }
                    conn.Close();
                }
                // Must run after the IVR processing above, which adds codes from config
                // 'language_' lines to m_Languages.
                GenerateLanguages();

                ProgressHandlingMoh = 2;

                #endregion

                AddProgress(string.Format("Stopping \"adminaccess\" engine..."));
                // Reached only when no step threw; an exception skips the stop and the summary.
                m_AdminAccess.Stop();
                if (m_Warnings.Count > 0)
                {
                    AddProgress(string.Format("Migration preparation successfully completed with warnings."));
                    AddProgress("Here is a summary of warnings (see herebefore for details):\n");
                    // Warnings are replayed without timestamps through AddRawProgress.
                    foreach (string str in m_Warnings)
                        AddRawProgress(str + "\n");
                }
                else
                {
                    AddProgress(string.Format("Migration preparation successfully completed without any warning."));
                }
            }
            catch (Exception ex)
            {
                // SftpException is printed through its own lower-case toString method.
                if (ex is SftpException)
                {
                    SftpException sftpe = (ex as SftpException);
                    AddProgress(sftpe.toString());
                }
                else
                {
                    AddProgress(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Checks for AgentTranslations with OBJECT_ID(..., 'U'), which returns NULL, read back as
        /// DBNull, when no such user table exists, and then creates it with a context, a key and
        /// one English column.
        /// </summary>
        private void SetupTranslationTable()
        {
            using(SqlConnection conn = new SqlConnection(m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName))
            {
                object result = null;
                conn.Open();

                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT OBJECT_ID('AgentTranslations', 'U')";
                    cmd.CommandType = System.Data.CommandType.Text;
                    result = cmd.ExecuteScalar();
                }


                if (result == null || result == System.DBNull.Value)
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "CREATE TABLE AgentTranslations (EntryContext nvarchar(100), EntryKey nvarchar(max), EN nvarchar(max)); ";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Bracket-quotes an identifier by doubling any ']': 'a]b' becomes '[a]]b]', and null
        /// becomes '[]'.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Copies the admin database into the temporary database through a server-side backup and
        /// restore on the catalog-less connection. The backup file name is relative, so the SQL
        /// Server instance decides where it is written. An existing temporary database is
        /// overwritten only after the user agrees; refusing throws and ends the run.
        /// </summary>
        private void DuplicateDb()
        {
            m_TempBackupPath = Guid.NewGuid().ToString("N") + "_Admin.bak";
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    AddProgress(string.Format("---- Backing up {0} database to {1}...", m_AdminDbName, m_TempBackupPath));
                    // The file name is formatted into the statement; it is built from a GUID and a
                    // fixed suffix, so it holds no quotes.
                    cmd.CommandText = string.Format("BACKUP DATABASE {0} TO DISK = '{1}'", QuoteName(m_AdminDbName), m_TempBackupPath);
                    cmd.ExecuteNonQuery();
                    AddProgress("---- Backup completed with success.");

                    List<string> mapping = new List<string>();
                    bool replace = false;
                    cmd.CommandText = "select count(*) from sysdatabases where Name = @name";
                    // Parameterized existence check on the temporary name; null is sent as DBNull.
                    cmd.Parameters.AddWithValue("@name", (object)m_TempAdminDbName ?? System.DBNull.Value);
                    if ((int)cmd.ExecuteScalar() > 0)
                    {
                        // The confirmation box is shown from the worker thread without an owner
                        // window.
                        if (MessageBox.Show("Destination database already exists. Do you want to overwrite it?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            replace = true;
                        }
                        else
                        {
                            throw new Exception("Destination database already exist and user does not want to overwrite it.");
                        }
                    }
                    // Cleared so the next statements, which reuse the command, carry no stale
                    // parameter.
                    cmd.Parameters.Clear();


                    // FILELISTONLY returns one row per database file: column 0 is the logical name
                    // and column 1 the physical path.
                    cmd.CommandText = string.Format("RESTORE FILELISTONLY FROM DISK = '{0}'", m_TempBackupPath);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string str = reader.GetString(1);
                            // Each file is placed beside the original with the temporary database
                            // name added before the extension, so the restore does not reuse the
                            // live database's files. Example: '...\Admin.mdf' with temporary name
                            // 'AdminV2Migration' becomes '...\AdminAdminV2Migration.mdf'.
                            str = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(str), Path.GetFileNameWithoutExtension(str) + m_TempAdminDbName + Path.GetExtension(str));
                            // Single quotes are doubled for the T-SQL string literals.
                            mapping.Add(string.Format("MOVE '{0}' TO '{1}'", reader.GetString(0).Replace("'", "''"), str.Replace("'", "''")));
                        }
                    }
                    AddProgress(string.Format("---- Restoring {0} to database to {1}...", m_TempBackupPath, m_TempAdminDbName));
                    // REPLACE is appended only when the user agreed to overwrite an existing
                    // database.
                    cmd.CommandText = string.Format("RESTORE DATABASE {0} FROM DISK = '{1}' WITH {2} {3}", QuoteName(m_TempAdminDbName), m_TempBackupPath, string.Join(",", mapping.ToArray()), replace ? ", REPLACE" : string.Empty);
                    cmd.ExecuteNonQuery();
                    AddProgress("---- Restore completed with success.");
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Runs after DoWork ends, normally or through its catch, and re-enables the button.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btnMigrate.Enabled = true;
        }

        private void btnBrowseForSoundsFolder_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = txtTempSoundsFolder.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                txtTempSoundsFolder.Text = folderBrowserDialog1.SelectedPath;
            }
        }

        private void txtSoundsFolder_TextChanged(object sender, EventArgs e)
        {
            EnableMigration();
        }
        /// <summary>
        /// Migration needs a temp sounds folder, an Http.config path and a temporary database name;
        /// the other path boxes have defaults.
        /// </summary>
        private void EnableMigration()
        {
            btnMigrate.Enabled = !string.IsNullOrEmpty(txtTempSoundsFolder.Text) && !string.IsNullOrEmpty(txtHttpConfigPath.Text) && !string.IsNullOrEmpty(txtV2DbName.Text);
        }
        private void txtHttpConfigPath_TextChanged(object sender, EventArgs e)
        {
            EnableMigration();
        }

        private void txtV2DbName_TextChanged(object sender, EventArgs e)
        {
            EnableMigration();
        }

        /// <summary>
        /// Appends one dot per chunk read by DownloadFile and calls EndDotProgress after 200 dots
        /// on a line. Dots appear only when called off the UI thread, where InvokeRequired is true.
        /// </summary>
        private void AddDotProgress()
        {
            dotcounter++;
            if (txtProgress.InvokeRequired)
                txtProgress.Invoke(new Action(() => { txtProgress.AppendText("."); }));
            if (dotcounter > 200)
                EndDotProgress();
        }
        /// <summary>
        /// Resets the counter and ends the dot line.
        /// </summary>
        private void EndDotProgress()
        {
            dotcounter = 0;
            if (txtProgress.InvokeRequired)
                txtProgress.Invoke(new Action(() => { txtProgress.AppendText("\n"); }));

        }
        /// <summary>
        /// Records the message for the end-of-run summary and also logs it with a timestamp.
        /// </summary>
        private void AddWarning(string str)
        {
            m_Warnings.Add(str);
            AddProgress(str);
        }
        /// <summary>
        /// Appends the message behind a 24-hour HH:mm:ss timestamp and a newline; uses Invoke from
        /// the worker and writes directly when already on the UI thread.
        /// </summary>
        private void AddProgress(string str)
        {
            if (txtProgress.InvokeRequired)
                txtProgress.Invoke(new Action(() => { txtProgress.AppendText(string.Format("{0} {1}\n", System.DateTime.Now.ToString("HH:mm:ss"), str)); }));
            else
                txtProgress.AppendText(string.Format("{0} {1}\n", System.DateTime.Now.ToString("HH:mm:ss"), str));
        }
        /// <summary>
        /// Appends text as it stands, with no timestamp or newline; it writes only when called off
        /// the UI thread.
        /// </summary>
        private void AddRawProgress(string str)
        {
            if (txtProgress.InvokeRequired)
                txtProgress.Invoke(new Action(() => { txtProgress.AppendText(str); }));
        }
        private void AddProgress(SqlCommand Cmd)
        {
            List<string> vars = new List<string>();
            foreach (SqlParameter parm in Cmd.Parameters)
                if (parm.ParameterName.Equals("@null"))
                    continue;
                else
                vars.Add(string.Format("{0}:{1}", parm.ParameterName, parm.SqlValue.ToString()));
            AddProgress(string.Format("---- {0} | {1}", Cmd.CommandText, string.Join(", ", vars.ToArray())));
        }

        /// <summary>
        /// Logs a row count returned by ExecuteNonQuery.
        /// </summary>
        private void AddProgress(int affected)
        {
            AddProgress("------> " + affected.ToString() + " records affected");
        }

        #region Progress management functions
        /// <summary>
        /// Sets every step icon to the waiting state (0) at the start of a run.
        /// </summary>
        private void ProgressReset()
        {
            ProgressDuplicateDbStep = 0;
            ProgressRunAdminAccessStep = 0;
            ProgressConvertingPlannings = 0;
            ProgressHandlingMoh = 0;
            ProgressRetrievingSoundsInbound = 0;
            ProgressRetrievingSoundsOutbound = 0;
            ProgressRetrievingSoundsQueues = 0;
            ProgressSyncingAdminAccess = 0;
            ProgressVerifyDefaultObjects = 0;
        }
        /// <summary>
        /// Turns any step currently running (1) into failed (-1); waiting and finished steps keep
        /// their state.
        /// </summary>
        private void ProgressFailed()
        {
            if (ProgressDuplicateDbStep == 1) ProgressDuplicateDbStep = -1;
            if (ProgressRunAdminAccessStep == 1) ProgressRunAdminAccessStep = -1;
            if (ProgressConvertingPlannings == 1) ProgressConvertingPlannings = -1;
            if (ProgressHandlingMoh == 1) ProgressHandlingMoh = -1;
            if (ProgressRetrievingSoundsInbound == 1) ProgressRetrievingSoundsInbound = -1;
            if (ProgressRetrievingSoundsOutbound == 1) ProgressRetrievingSoundsOutbound = -1;
            if (ProgressRetrievingSoundsQueues == 1) ProgressRetrievingSoundsQueues = -1;
            if (ProgressSyncingAdminAccess == 1) ProgressSyncingAdminAccess = -1;
            if (ProgressVerifyDefaultObjects == 1) ProgressVerifyDefaultObjects = -1;
        }
        /// <summary>
        /// Each Progress property stores one step's state as the image of its PictureBox: 0
        /// waiting, 1 running, 2 done, -1 failed.
        /// </summary>
        private int ProgressDuplicateDbStep
        {
            get { return GetProgress(picDuplicateDb); }
            set { SetProgress(picDuplicateDb, value); }
        }
        private int ProgressRunAdminAccessStep
        {
            get { return GetProgress(picRunAdminAccess); }
            set { SetProgress(picRunAdminAccess, value); }
        }
        private int ProgressVerifyDefaultObjects
        {
            get { return GetProgress(picDefaults); }
            set { SetProgress(picDefaults, value); }
        }
        private int ProgressConvertingPlannings
        {
            get { return GetProgress(picPlannings); }
            set { SetProgress(picPlannings, value); }
        }
        private int ProgressSyncingAdminAccess
        {
            get { return GetProgress(picSync); }
            set { SetProgress(picSync, value); }
        }
        private int ProgressRetrievingSoundsInbound
        {
            get { return GetProgress(picInbound); }
            set { SetProgress(picInbound, value); }
        }
        private int ProgressRetrievingSoundsOutbound
        {
            get { return GetProgress(picOutbound); }
            set { SetProgress(picOutbound, value); }
        }
        private int ProgressRetrievingSoundsQueues
        {
            get { return GetProgress(picQueues); }
            set { SetProgress(picQueues, value); }
        }
        private int ProgressHandlingMoh
        {
            get { return GetProgress(picMoh); }
            set { SetProgress(picMoh, value); }
        }

        /// <summary>
        /// Copies one of the four hidden reference images into a step icon: 0 uses picStep, 1
        /// picRun, 2 picOk, any other value picCritical. Invoke is used when called from the worker
        /// thread.
        /// </summary>
        private void SetProgress(PictureBox pb, int val)
        {
            if (pb.InvokeRequired)
                pb.Invoke((Action)(() => {
                    if (val == 0)
                        pb.Image = picStep.Image;
                    else if (val == 1)
                        pb.Image = picRun.Image;
                    else if (val == 2)
                        pb.Image = picOk.Image;
                    else
                        pb.Image = picCritical.Image;

                }));
            else
            {
                if (val == 0)
                    pb.Image = picStep.Image;
                else if (val == 1)
                    pb.Image = picRun.Image;
                else if (val == 2)
                    pb.Image = picOk.Image;
                else
                    pb.Image = picCritical.Image;
            }
        }
        /// <summary>
        /// Reads the state back by comparing the icon's Image reference with the reference images;
        /// an image matching none of them reads as -1.
        /// </summary>
        private int GetProgress(PictureBox pb)
        {
            if (pb.InvokeRequired)
                return (int)pb.Invoke((Func<int>)(() => {
                    if (pb.Image == picStep.Image)
                        return 0;
                    else if (pb.Image == picRun.Image)
                        return 1;
                    else if (pb.Image == picOk.Image)
                        return 2;
                    else
                        return -1;
                }));

            else
            {
                if (pb.Image == picStep.Image)
                    return 0;
                else if (pb.Image == picRun.Image)
                    return 1;
                else if (pb.Image == picOk.Image)
                    return 2;
                else
                    return -1;
            }
        }
        #endregion

        #region Pre Processing Functions


        /// <summary>
        /// Finds a play-message sound in the 'main' folder of each resource, default resource
        /// first, and returns the id of the prompt created for it. The first resource where the
        /// file is found and downloaded wins: it is saved under a new GUID name in the activity's
        /// sound folder and a prompt with that GUID as id is inserted. Null means no resource had
        /// the file or every download failed.
        /// </summary>
        private string HandlePlayMessage(string activityId, string message)
        {
            AddProgress(string.Format("Handling message {0}", message));
            foreach (Resource res in System.Linq.Enumerable.OrderBy(m_AdminAccess.Resources, (a) => a.Id.Equals(DefaultResourceId) ? "0" : "1"))
            {
                string audio = null;
                // ListFiles returns an empty array on any FTP error, so an unreachable resource
                // just moves the search to the next one.
                string[] files = ListFiles(res.FtpUrl, "main", res.FtpUser, res.FtpPassword);
                // Exact, case-sensitive match on the name without extension: message 'hello'
                // matches 'hello.wav' but not 'Hello.wav'.
                foreach (string file in files)
                    if (Path.GetFileNameWithoutExtension(file).Equals(message))
                    {
                        audio = file;
                        break;
                    }
                if (audio != null)
                {
                    AddProgress(string.Format("Retrieving message {0}", audio));

                    string generatedId = Guid.NewGuid().ToString("N");
                    // The new name keeps the source extension, so 'x.wav' is saved as GUID plus
                    // '.wav'.
                    string generatedName = generatedId + Path.GetExtension(audio);

                    string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                    // A failed download falls through to the next resource instead of returning.
                    if (DownloadFile(res.FtpUrl + "/main/" + audio, generatedPath, res.FtpUser, res.FtpPassword))
                    {
                        string description = null;
                        // Description is the second '_'-separated piece of the file name, or the
                        // whole name when it has no '_': '12_Hello_world.wav' gives 'Hello',
                        // 'hello.wav' gives 'hello.wav'.
                        string[] stringSplit = audio.Split(new char[] { '_' });
                        if (stringSplit.Length > 1)
                            description = stringSplit[1];
                        else
                            description = audio;
                        // The prompt path is relative: activity id, '/', new file name;
                        // InsertPrompt builds the full URL from it.
                        InsertPrompt(generatedId, description, activityId, string.Format("{0}/{1}", activityId, generatedName), null);
                        return generatedId;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same as HandlePlayMessage except that the lookup and the download use the activity's own
        /// folder instead of 'main'.
        /// </summary>
        private string HandlePlayPromptMessage(string activityId, string message)
        {
            AddProgress(string.Format("Handling prompt overflow message {0}", message));
            foreach (Resource res in System.Linq.Enumerable.OrderBy(m_AdminAccess.Resources, (a) => a.Id.Equals(DefaultResourceId) ? "0" : "1"))
            {
                string audio = null;
                string[] files = ListFiles(res.FtpUrl, activityId, res.FtpUser, res.FtpPassword);
                foreach (string file in files)
                    if (Path.GetFileNameWithoutExtension(file).Equals(message))
                    {
                        audio = file;
                        break;
                    }
                if (audio != null)
                {
                    AddProgress(string.Format("Retrieving message {0}", audio));

                    string generatedId = Guid.NewGuid().ToString("N");
                    string generatedName = generatedId + Path.GetExtension(audio);
                    string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                    if (DownloadFile(res.FtpUrl + "/" + activityId + "/" + audio, generatedPath, res.FtpUser, res.FtpPassword))
                    {
                        string description = null;
                        string[] stringSplit = audio.Split(new char[] { '_' });
                        if (stringSplit.Length > 1)
                            description = stringSplit[1];
                        else
                            description = audio;
                        InsertPrompt(generatedId, description, activityId, string.Format("{0}/{1}", activityId, generatedName), null);
                        return generatedId;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts one languages row per collected code found in Language.Languages, with its
        /// description and group key; codes missing from that list are skipped. One command is
        /// reused, with only its parameter values changing per insert.
        /// </summary>
        private void GenerateLanguages()
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // Creator and modifier are the fixed default agent id, concatenated into the
                    // SQL text.
                    cmd.CommandText = "insert into languages (Id, Description, GroupKey, CreatorId, LastModifiedBy) values (@Id, @Description, @GroupKey,'" + DefaultAgentId + "', '" + DefaultAgentId + "')";
                    cmd.Parameters.AddWithValue("@Id", string.Empty);
                    cmd.Parameters.AddWithValue("@Description", string.Empty);
                    cmd.Parameters.AddWithValue("@GroupKey", string.Empty);

                    List<Language.SimpleLanguage> languages = Language.Languages;

                    foreach (string lang in m_Languages)
                    {
                        // Stops at the first entry whose Isocode equals the code exactly.
                        foreach (Language.SimpleLanguage str in languages)
                        {
                            if (str.Isocode == lang)
                            {
                                cmd.Parameters["@Id"].Value = str.Isocode;
                                cmd.Parameters["@Description"].Value = str.Description;
                                cmd.Parameters["@GroupKey"].Value = str.GroupKey;
                                AddProgress(cmd);
                                AddProgress(cmd.ExecuteNonQuery());
                                break;
                            }
                        }
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Runs one SQL statement on the temporary database over a fresh connection, logging the
        /// text and the affected row count.
        /// </summary>
        private void ExecuteQuery(string query)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Overload for prompts related to no other prompt.
        /// </summary>
        private void InsertPrompt(string promptId, string description, string activityId, string path, string language)
        {
            InsertPrompt(promptId, description, activityId, path, language, null);
        }
        private void InsertPrompt(string promptId, string description, string activityId, string path, string language, string relatedPrompt)
        {

            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // RelatedTo is written only when a related prompt is given; otherwise the
                    // column is left out of the insert.
                    if (relatedPrompt == null)
                        cmd.CommandText = "insert into Prompts(Id, Description, Path, Language, CreatorId, CreationDate, LastModifiedBy, LastModification) values (@id, @description, @path, @language, @user, @date, @user, @date)";
                    else
                    {
                        cmd.CommandText = "insert into Prompts(Id, RelatedTo, Description, Path, Language, CreatorId, CreationDate, LastModifiedBy, LastModification) values (@id, @relatedTo, @description, @path, @language, @user, @date, @user, @date)";
                        cmd.Parameters.AddWithValue("@relatedTo", relatedPrompt);
                    }
                    cmd.Parameters.AddWithValue("@id", promptId);
                    cmd.Parameters.AddWithValue("@description", description);
                    cmd.Parameters.AddWithValue("@path", string.Format("http://{0}/{1}/{2}/{3}", "{0}", txtUpload.Text, txtHomeSounds.Text, path));
                    cmd.Parameters.AddWithValue("@user", DefaultAgentId);
                    cmd.Parameters.AddWithValue("@date", System.DateTime.Now);
                    // A null language is stored as DBNull.
                    if (language == null)
                        cmd.Parameters.AddWithValue("@language", System.DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@language", language);
                    AddProgress(cmd);
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "insert into PromptsLinks (PromptId, LinkId) values (@id, @activityid)";
                    // Parameters are cleared so the link insert carries only its own two.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@id", promptId);
                    cmd.Parameters.AddWithValue("@activityid", activityId);
                    AddProgress(cmd);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Writes a rewritten config into the given activities column; fieldName is formatted into
        /// the SQL, so callers pass only fixed column names.
        /// </summary>
        private void UpdateActivityPreprocessorParams(string activityId, string preprocessorParams, string fieldName)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = string.Format("update activities set {0} = @preprocessorparams where id = @id", fieldName);
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@preprocessorparams", preprocessorParams);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Stores a queue's rewritten overflow config.
        /// </summary>
        private void UpdateQueueOverflowPreprocessorParams(string queueId, string preprocessorParams)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update queues set OverflowPreprocessorParams = @preprocessorparams where id = @id";
                    cmd.Parameters.AddWithValue("@id", queueId);
                    cmd.Parameters.AddWithValue("@preprocessorparams", preprocessorParams);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Stores the rewritten overflow config of an inbound activity.
        /// </summary>
        private void UpdateInboundActivityOverflowPreprocessorParams(string activityId, string preprocessorParams)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update inboundactivities set OverflowPreprocessorParams = @preprocessorparams where id = @id";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@preprocessorparams", preprocessorParams);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Targets the 'no agent' closed action, the one whose PlanningId is null.
        /// </summary>
        private void UpdateNoAgentPreprocessorParams(string activityId, string preprocessorParams)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update closedactions set PreprocessorParams = @preprocessorparams where Activityid = @id and PlanningId is null";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@preprocessorparams", preprocessorParams);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// When closedReasonId is null the WHERE clause uses "is null", as UpdateClosedParam does
        /// for that case.
        /// </summary>
        private void UpdateClosedPreprocessorParams(string activityId, string preprocessorParams, string closedReasonId)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    // Both forms add @reason; with the 'is null' text it is simply not referenced.
                    if (closedReasonId == null)
                        cmd.CommandText = "update closedactions set PreprocessorParams = @preprocessorparams where Activityid = @id and PlanningId is not null and ClosedReasonId is null";
                    else
                        cmd.CommandText = "update closedactions set PreprocessorParams = @preprocessorparams where Activityid = @id and PlanningId is not null and ClosedReasonId=@reason";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@preprocessorparams", preprocessorParams);
                    if (closedReasonId == null)
                        cmd.Parameters.AddWithValue("@reason", System.DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@reason", closedReasonId);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Replaces the overflow parameter with a new prompt id.
        /// </summary>
        private void UpdateInboundActivityOverflowParam(string activityId, string prms)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update inboundactivities set OverflowParam = @overflowparams where id = @id";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@overflowparams", prms);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Replaces the overflow prompt with a new prompt id.
        /// </summary>
        private void UpdateInboundActivityOverflowPrompt(string activityId, string prms)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update inboundactivities set OverflowPrompt = @overflowparams where id = @id";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@overflowparams", prms);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Replaces Param of the 'no agent' closed action with a new prompt id.
        /// </summary>
        private void UpdateNoAgentParam(string activityId, string prm)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update closedactions set Param = @prm where Activityid = @id and PlanningId is null";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@prm", prm);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Replaces the queue's overflow parameter with a new prompt id.
        /// </summary>
        private void UpdateQueueOvfParam(string queueId, string prm)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update queues set overflowparam = @prm where id = @id";
                    cmd.Parameters.AddWithValue("@id", queueId);
                    cmd.Parameters.AddWithValue("@prm", prm);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Sets Param on the closed action of an activity that has a planning. A null reason
        /// selects rows whose ClosedReasonId is null with 'is null', since '=' never matches NULL
        /// in SQL.
        /// </summary>
        private void UpdateClosedParam(string activityId, string prm, string closedReasonId)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    if(closedReasonId == null)
                        cmd.CommandText = "update closedactions set Param = @prm where Activityid = @id and PlanningId is not null and ClosedReasonId is null";
                    else
                        cmd.CommandText = "update closedactions set Param = @prm where Activityid = @id and PlanningId is not null and ClosedReasonId=@reason";
                    
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@prm", prm);
                    if (closedReasonId == null)
                        cmd.Parameters.AddWithValue("@reason", System.DBNull.Value);
                    else
                        cmd.Parameters.AddWithValue("@reason", closedReasonId);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Sets the activity's musicprompt to the first prompt of its music class; ProcessMohFile
        /// calls it once per class.
        /// </summary>
        private void UpdateWaitMusic(string activityId, string promptId)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                conn.Open();
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "update activities set musicprompt = @prm where id = @id";
                    cmd.Parameters.AddWithValue("@id", activityId);
                    cmd.Parameters.AddWithValue("@prm", promptId);
                    AddProgress(cmd);
                    AddProgress(cmd.ExecuteNonQuery());
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Overload where a non-standard type code goes before the activity id in the output file
        /// name.
        /// </summary>
        private void HandlePreprocessor(Preprocessor preproc, string activityId, string type)
        {
            HandlePreprocessor(preproc, activityId, type, false);
        }

        /// <summary>
        /// Handles one preprocessor used by an activity; only standard and callback IVRs are
        /// processed, others raise a warning. The config file chosen by type is fetched from the
        /// first resource that serves it, default first, and rewritten by the matching parser. The
        /// result goes into the database field for that type and into a file under the configs
        /// folder, and the download is renamed with '.bak'. When no resource serves the file, the
        /// IVR use is removed from the database.
        /// </summary>
        private void HandlePreprocessor(Preprocessor preproc, string activityId, string type, bool typeIsPostFix)
        {
            // Resource names are the v2 ones, since the renaming step already ran; editor URLs are
            // compared as exact strings.
            if (preproc.Resource.Equals("ivr-v2") || preproc.Resource.Equals("callback-v2") || preproc.EditorUrl.Equals("ZalriRex.IvrAdmin, IvrAdmin") || preproc.EditorUrl.Equals("ZalriRex.CallbackIvrAdmin,IvrAdmin"))
            {
                string ivrType = null;
                // Standard IVRs use the file prefix 'ivr', callback IVRs 'ivrcallback'.
                if (preproc.Resource.Equals("ivr-v2") || preproc.EditorUrl.Equals("ZalriRex.IvrAdmin, IvrAdmin"))
                {
                    ivrType = "ivr";
                }
                else
                {
                    ivrType = "ivrcallback";
                }
                AddProgress(string.Format("---- Activity uses default ivr, retrieving configuration file"));
                string cfgFile = null;
                // File name from prefix and type: 'p' with a standard IVR gives 'ivrpost.cfg', 'c'
                // with a callback IVR gives 'ivrcallbackclosed.cfg', and a closed reason id 'R1'
                // in the default case gives 'ivrR1.cfg'.
                switch (type)
                {
                    case "":
                        cfgFile = ivrType + ".cfg";
                        break;
                    case "p":
                        cfgFile = ivrType + "post.cfg";
                        break;
                    case "n":
                        cfgFile = ivrType + "noagent.cfg";
                        break;
                    case "o":
                        cfgFile = ivrType + "ovfprompt.cfg";
                        break;
                    case "c":
                        cfgFile = ivrType + "closed.cfg";
                        break;
                    default:
                        cfgFile = ivrType + type + ".cfg";
                        break;
                }

                bool success = false;
                foreach (Resource res in System.Linq.Enumerable.OrderBy(m_AdminAccess.Resources, (a) => a.Id.Equals(DefaultResourceId) ? "0" : "1"))
                {
                    // Remote path is FtpUrl / activity id / file; the local copy goes to temp
                    // folder \ sounds folder \ activity id \ file.
                    if (DownloadFile(res.FtpUrl + "/" + activityId + "/" + cfgFile, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile, res.FtpUser, res.FtpPassword))
                    {
                        success = true;
                        string newconfig = null;
                        // The prefix picks the parser: standard IVR lines or callback message
                        // lines.
                        if (ivrType == "ivr")
                            newconfig = ProcessIvrConfigFile(res.FtpUrl, activityId, res.FtpUser, res.FtpPassword, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile);
                        else
                            newconfig = ProcessCallbackIvrConfigFile(res.FtpUrl, activityId, res.FtpUser, res.FtpPassword, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile);
                        // The same type codes route the rewritten config to its column; the
                        // default case treats type as the closed reason id.
                        switch (type)
                        {
                            case "":
                                UpdateActivityPreprocessorParams(activityId, newconfig, "preprocessorparams");
                                break;
                            case "p":
                                UpdateActivityPreprocessorParams(activityId, newconfig, "postprocessorparams");
                                break;
                            case "n":
                                UpdateNoAgentPreprocessorParams(activityId, newconfig);
                                break;
                            case "o":
                                UpdateInboundActivityOverflowPreprocessorParams(activityId, newconfig);
                                break;
                            case "c":
                                UpdateClosedPreprocessorParams(activityId, newconfig, null);
                                break;
                            default:
                                UpdateClosedPreprocessorParams(activityId, newconfig, type);
                                break;
                        }

                        string cfgFileByActivity = null;
                        // typeIsPostFix puts the type after the activity id: with configs folder
                        // 'HomeSounds/Configs/', activity 'A1' and reason 'R1' the file is temp
                        // folder + '\HomeSounds/Configs/A1R1.cfg', while type 'p' gives
                        // '...\HomeSounds/Configs/pA1.cfg'.
                        if (typeIsPostFix)
                        {
                            cfgFileByActivity = txtTempSoundsFolder.Text + "\\" + txtConfigs.Text + activityId + type + ".cfg";
                        }
                        else
                            cfgFileByActivity = txtTempSoundsFolder.Text + "\\" + txtConfigs.Text + type + activityId + ".cfg";

                        // An older .bak is deleted first because File.Move throws when the
                        // destination exists.
                        if (File.Exists(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile + ".bak"))
                        {
                            File.Delete(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile + ".bak");
                        }
                        File.Move(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + cfgFile + ".bak");
                        // The configs folder is created on first use.
                        if (!Directory.Exists(Path.GetDirectoryName(cfgFileByActivity)))
                            Directory.CreateDirectory(Path.GetDirectoryName(cfgFileByActivity));

                        File.WriteAllText(cfgFileByActivity, newconfig);
                        // Stops at the first resource that served the file.
                        break;
                    }
                }
                if (!success)
                {
                    using (SqlConnection conn = new SqlConnection())
                    {
                        conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                        conn.Open();
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // A null activity id is sent as an empty string.
                            cmd.Parameters.AddWithValue("@id", (object)activityId ?? string.Empty);
                            switch (type)
                            {
                                case "":
                                    AddWarning(string.Format("---- Could not retrieve preprocessor configuration file on activity {0}, removing IVR ...", activityId));
                                    // Type '': the preprocessor is unlinked while the activity
                                    // itself stays.
                                    cmd.CommandText = "update activities set preprocessorid = null where id = @id";
                                    break;
                                case "p":
                                    AddWarning(string.Format("---- Could not retrieve postprocessor configuration file on activity {0}, removing IVR ...", activityId));
                                    cmd.CommandText = "update activities set postprocessorid = null where id = @id";
                                    break;
                                case "n":
                                    AddWarning(string.Format("---- Could not retrieve 'no agent' preprocessor configuration file on activity {0}, removing IVR ...", activityId));
                                    // Type 'n': the 'no agent' closed action is deleted.
                                    cmd.CommandText = "delete closedactions where activityid = @id and planningid is null";
                                    break;
                                case "o":
                                    AddWarning(string.Format("---- Could not retrieve overflow preprocessor configuration file on activity {0}, removing IVR ...", activityId));
                                    // Type 'o': the overflow action type is reset to 0.
                                    cmd.CommandText = "update inboundactivities set overflowactiontype = 0 where id = @id";
                                    break;
                                case "c":
                                    AddWarning(string.Format("---- Could not retrieve closed preprocessor configuration file on activity {0}, removing IVR ...", activityId));
                                    // Type 'c': the closed action with a planning and no reason is
                                    // deleted.
                                    cmd.CommandText = "delete closedactions where activityid = @id and planningid is not null and closedreasonid is null";
                                    break;
                                default:
                                    AddWarning(string.Format("---- Could not retrieve closed (with reason {1}) preprocessor configuration file on activity {0}, removing IVR ...", activityId,type));
                                    // Default case: only the closed action carrying that reason id
                                    // is deleted.
                                    cmd.CommandText = "delete closedactions where activityid = @id and planningid is not null and closedreasonid = @reason";
                                    cmd.Parameters.AddWithValue("@reason", (object)type ?? string.Empty);
                                    break;

                            }
                            
                            AddProgress(cmd);
                            AddProgress(cmd.ExecuteNonQuery());
                        }
                        conn.Close();
                    }
                }
            }
            else
            {
                // Any other preprocessor is left untouched in the database and only reported.
                AddWarning(string.Format("Non standard IVR '{0}' used on activity {1} cannot be verified. Please check V2 compatibility manually", preproc.Resource, activityId));
            }
        }


        /// <summary>
        /// Queue counterpart of HandlePreprocessor: the file name is fixed per IVR kind, the
        /// rewritten config goes to queues.OverflowPreprocessorParams and to the configs folder
        /// plus queue id plus '.cfg', and failure clears the queue's overflow action instead.
        /// </summary>
        private void HandleQueueOvfPreprocessor(Preprocessor preproc, string queueId)
        {
            if (preproc.Resource.Equals("ivr-v2") || preproc.Resource.Equals("callback-v2") || preproc.EditorUrl.Equals("ZalriRex.IvrAdmin, IvrAdmin") || preproc.EditorUrl.Equals("ZalriRex.CallbackIvrAdmin,IvrAdmin"))
            {
                string ivrType = null;
                if (preproc.Resource.Equals("ivr-v2") || preproc.EditorUrl.Equals("ZalriRex.IvrAdmin, IvrAdmin"))
                {
                    // Here ivrType holds the complete file name, not a prefix.
                    ivrType = "ivrovfqueue.cfg";
                }
                else
                {
                    ivrType = "ivrcallbackovfqueue.cfg";
                }
                AddProgress(string.Format("---- Queue uses default ivr, retrieving configuration file"));


                bool success = false;
                foreach (Resource res in System.Linq.Enumerable.OrderBy(m_AdminAccess.Resources, (a) => a.Id.Equals(DefaultResourceId) ? "0" : "1"))
                {
                    // Remote path is FtpUrl / queue id / file, the local copy goes under the
                    // sounds folder in a folder named after the queue.
                    if (DownloadFile(res.FtpUrl + "/" + queueId + "/" + ivrType, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType, res.FtpUser, res.FtpPassword))
                    {
                        success = true;
                        string newconfig = null;
                        if (ivrType.Equals("ivrovfqueue.cfg"))
                            newconfig = ProcessIvrConfigFile(res.FtpUrl, queueId, res.FtpUser, res.FtpPassword, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType);
                        else
                            newconfig = ProcessCallbackIvrConfigFile(res.FtpUrl, queueId, res.FtpUser, res.FtpPassword, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType);

                        UpdateQueueOverflowPreprocessorParams(queueId, newconfig);

                        string cfgFileByActivity = null;
                        cfgFileByActivity = txtTempSoundsFolder.Text + "\\" + txtConfigs.Text + queueId + ".cfg";
                        if (File.Exists(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType + ".bak"))
                        {
                            File.Delete(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType + ".bak");
                        }
                        File.Move(txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType, txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + queueId + "\\" + ivrType + ".bak");
                        if (!Directory.Exists(Path.GetDirectoryName(cfgFileByActivity)))
                            Directory.CreateDirectory(Path.GetDirectoryName(cfgFileByActivity));

                        File.WriteAllText(cfgFileByActivity, newconfig);
                        break;

                    }
                }
                if (!success)
                {
                    AddWarning(string.Format("---- Could not retrieve configuration file, removing IVR on queue overflow..."));
                    using (SqlConnection conn = new SqlConnection())
                    {
                        conn.ConnectionString = m_NoDbConnectionString + "Initial Catalog=" + m_TempAdminDbName;
                        conn.Open();
                        using (SqlCommand cmd = conn.CreateCommand())
                        {
                            // Clears both the parameter and the action type, so the queue is left
                            // without any overflow action.
                            cmd.CommandText = "update queues set overflowparam = null, overflowactiontype = 0 where id = @id";
                            cmd.Parameters.AddWithValue("@id", (object)queueId ?? string.Empty);

                            AddProgress(cmd);
                            AddProgress(cmd.ExecuteNonQuery());
                        }
                        conn.Close();
                    }
                }
            }
            else
            {
                AddWarning(string.Format("Non standard IVR '{0}' used on queue {1} cannot be verified. Please check V2 compatibility manually", preproc.Resource, queueId));
            }
        }
        #region IvrConfigFiles parsing
        /// <summary>
        /// Rewrites a standard IVR config line by line. Lines naming a sound (welcome, language
        /// entries other than 'language_', menu entries not ending in '_value') get a new GUID: the
        /// line becomes key=activity id/GUID, the first matching file is downloaded under that GUID
        /// and a prompt is inserted. playlanguage, playmenu, 'language_' and '_value' lines are
        /// copied, and any other line is dropped.
        /// </summary>
        private string ProcessIvrConfigFile(string ftpUrl, string activityId, string user, string password, string configFile)
        {
            StringBuilder retBuilder = new StringBuilder(500);
            // FileShare.None keeps the file exclusive while it is read.
            using (StreamReader reader = new StreamReader(System.IO.File.Open(configFile, FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                string strLine = null;
                string msg = null;
                string generatedId = null;
                bool playLanguage = false;
                bool playMenu = false;
                while ((strLine = reader.ReadLine()) != null)
                {
                    // Example: 'welcome=hello' becomes 'welcome=A1/GUID', and the first file in A1
                    // named 'hello.' plus an extension is downloaded as GUID plus that extension.
                    if (strLine.StartsWith("welcome="))
                    {
                        msg = strLine.Substring("welcome=".Length);
                        generatedId = Guid.NewGuid().ToString("N");
                        retBuilder.AppendFormat("welcome={0}/{1}\n", activityId, generatedId);
                        // Files match by prefix name + '.', so 'hello' matches 'hello.wav' but not
                        // 'hello2.wav'.
                        string[] files = ListFiles(ftpUrl, activityId, user, password);
                        foreach(string file in files)
                            if (file.StartsWith(msg + "."))
                            {
                                string generatedName = generatedId + Path.GetExtension(file);
                                string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                                DownloadFile(ftpUrl + "/" + activityId + "/" + file, generatedPath, user, password);
                                InsertPrompt(generatedId, msg, activityId, string.Format("{0}/{1}", activityId, generatedName), null);
                                break;
                            }
                    }
                    else if (strLine.StartsWith("playlanguage="))
                    {
                        // bool.Parse accepts 'True' or 'False' in any case and throws on anything
                        // else.
                        playLanguage = bool.Parse(strLine.Substring("playlanguage=".Length));
                        retBuilder.AppendLine(strLine);
                    }
                    else if (strLine.StartsWith("playmenu="))
                    {
                        playMenu = bool.Parse(strLine.Substring("playmenu=".Length));
                        retBuilder.AppendLine(strLine);
                    }
                    else if (strLine.StartsWith("language"))
                    {
                        // 'language_' lines are copied, and the code after '=CRIVRlan:' and before
                        // any following space is recorded for GenerateLanguages. Example:
                        // 'language_1=CRIVRlan:fr 1' splits into 'language_1', 'fr' and '1',
                        // adding 'fr'.
                        if (strLine.StartsWith("language_"))
                        {
                            string[] langSplit = strLine.Split(new string[] { "=CRIVRlan:", " " }, StringSplitOptions.None);
                            if (langSplit.Length > 1)
                                if (!m_Languages.Contains(langSplit[1]))
                                    m_Languages.Add(langSplit[1]);
                            retBuilder.AppendLine(strLine);
                        }
                        else
                        {
                            // Other language lines name a sound; the limit of 2 keeps '=' inside
                            // the value, and a line without a value is dropped.
                            string[] lineSplit = strLine.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                            if (lineSplit.Length == 2)
                            {
                                msg = lineSplit[1];
                                generatedId = Guid.NewGuid().ToString("N");
                                retBuilder.AppendFormat("{0}={1}/{2}\n", lineSplit[0], activityId, generatedId);
                                string[] files = ListFiles(ftpUrl, activityId, user, password);
                                foreach (string file in files)
                                    if (file.StartsWith(msg + "."))
                                    {
                                        string generatedName = generatedId + Path.GetExtension(file);
                                        string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                                        DownloadFile(ftpUrl + "/" + activityId + "/" + file, generatedPath, user, password);
                                        InsertPrompt(generatedId, msg, activityId, string.Format("{0}/{1}", activityId, generatedName), null);
                                        break;
                                    }
                            }

                        }
                    }
                    else if (strLine.StartsWith("menu"))
                    {
                        // Menu lines: '_value' entries are copied, the rest name sounds.
                        string[] lineSplit = strLine.Split(new string[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
                        if (lineSplit.Length == 2)
                        {
                            if (lineSplit[0].EndsWith("_value"))
                            {
                                retBuilder.AppendLine(strLine);
                            }
                            else
                            {
                                msg = lineSplit[1];
                                generatedId = Guid.NewGuid().ToString("N");
                                // Text between 'menu' and the first '_' is the language:
                                // 'menufr_1=hello' gives 'fr' and '1', written as
                                // 'menu-fr_1=A1/GUID' with the sound from A1/fr and prompt
                                // language 'fr'. 'menu_1=hello' gives an empty language,
                                // 'menu-_1=...' and a sound from A1 itself. A key with no '_'
                                // leaves one element and keyStrings[1] throws.
                                string[] keyStrings = lineSplit[0].Substring("menu".Length).Split(new char[] { '_' }, 2, StringSplitOptions.None);

                                if (!string.IsNullOrEmpty(keyStrings[0]))
                                {
                                    // Localized menu entries need an earlier playlanguage=true
                                    // line.
                                    if (playLanguage)
                                    {
                                        retBuilder.AppendFormat("menu-{0}_{1}={2}/{3}\n", keyStrings[0], keyStrings[1], activityId, generatedId);
                                        string[] files = ListFiles(ftpUrl, activityId + "/" + keyStrings[0], user, password);
                                        foreach (string file in files)
                                            if (file.StartsWith(msg + "."))
                                            {
                                                string generatedName = generatedId + Path.GetExtension(file);
                                                string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                                                DownloadFile(ftpUrl + "/" + activityId + "/" + keyStrings[0] + "/" + file, generatedPath, user, password);
                                                InsertPrompt(generatedId, msg, activityId, string.Format("{0}/{1}", activityId, generatedName), keyStrings[0]);
                                                break;
                                            }
                                    }
                                    else
                                    {
                                        AddProgress(string.Format("---- Anomaly in config file detected (localized menu present whithout language choice) -> processing of this file aborted."));
                                        // break leaves the line loop, so the rest of the file is
                                        // not read and the text built so far is returned.
                                        break;
                                    }
                                }
                                else
                                {
                                    retBuilder.AppendFormat("menu-{0}_{1}={2}/{3}\n", keyStrings[0], keyStrings[1], activityId, generatedId);
                                    string[] files = ListFiles(ftpUrl, activityId, user, password);
                                    foreach (string file in files)
                                        if (file.StartsWith(msg + "."))
                                        {
                                            string generatedName = generatedId + Path.GetExtension(file);
                                            string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                                            DownloadFile(ftpUrl + "/" + activityId + "/" + file, generatedPath, user, password);
                                            InsertPrompt(generatedId, msg, activityId, string.Format("{0}/{1}", activityId, generatedName), null);
                                            break;
                                        }

                                }
                            }
                            
                        }
                    }
                }
            }
            // Lines appended with AppendFormat end in '\n', copied lines in Environment.NewLine.
            return retBuilder.ToString();
        }

        /// <summary>
        /// Handles one callback message line made of the prefix, a language and '=' plus a name,
        /// e.g. 'MSGANNOUNCEfr=hello'. A file named 'hello.' plus an extension is looked for in the
        /// activity folder, then in A1/fr; on a match the line becomes 'MSGANNOUNCEfr=A1/GUID', the
        /// file is downloaded and a prompt with language 'fr' is inserted. The first prompt of a
        /// prefix is kept in msgAnnounce and later ones relate to it; with no match the line is
        /// dropped.
        /// </summary>
        private void ProcessCallbackIvrConfigFilePart(string strLine, string prefix,string ftpUrl, string activityId, string user, string password, StringBuilder builder, ref string msgAnnounce)
        {
            string[] lineSplit = null;
            string generatedId = null;
            // Splits on every '='; a line without '=' leaves one element and lineSplit[1] throws,
            // and a value containing '=' keeps only the text up to it.
            lineSplit = strLine.Substring(prefix.Length).Split(new string[] { "=" },StringSplitOptions.None);
            generatedId = Guid.NewGuid().ToString("N");
            string[] files = ListFiles(ftpUrl, activityId, user, password);
            foreach(string file in files)
                if (file.StartsWith(lineSplit[1] + "."))
                {
                    builder.AppendFormat("{2}{0}={1}\n", lineSplit[0], string.Format("{0}/{1}", activityId, generatedId),prefix);
                    string generatedName = generatedId + Path.GetExtension(file);
                    string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                    DownloadFile(ftpUrl + "/" + activityId + "/" + file, generatedPath, user, password);
                    InsertPrompt(generatedId, lineSplit[1], activityId, string.Format("{0}/{1}", activityId, generatedName), lineSplit[0], msgAnnounce);
                    if (msgAnnounce == null)
                        msgAnnounce = generatedId;
                    return;
                }
            // The subfolder lookup only runs when the line carries a language.
            if (!string.IsNullOrEmpty(lineSplit[0]))
            {
                files = ListFiles(ftpUrl, activityId+ "/" + lineSplit[0], user, password);
                foreach (string file in files)
                    if (file.StartsWith(lineSplit[1] + "."))
                    {
                        builder.AppendFormat("{2}{0}={1}\n", lineSplit[0], string.Format("{0}/{1}", activityId, generatedId), prefix);
                        string generatedName = generatedId + Path.GetExtension(file);
                        string generatedPath = txtTempSoundsFolder.Text + "\\" + txtHomeSounds.Text + "\\" + activityId + "\\" + generatedName;
                        DownloadFile(ftpUrl + "/" + activityId + "/" + lineSplit[0] + "/" + file, generatedPath, user, password);
                        InsertPrompt(generatedId, lineSplit[1], activityId, string.Format("{0}/{1}", activityId, generatedName), lineSplit[0], msgAnnounce);
                        if (msgAnnounce == null)
                            msgAnnounce = generatedId;
                        return;
                    }
            }
        }
        /// <summary>
        /// Rewrites a callback IVR config: ASKDATE, ASKTIME and ASKNUMBER lines are copied, each of
        /// the thirteen MSG prefixes goes through ProcessCallbackIvrConfigFilePart with its own
        /// related-prompt slot, and any other line is dropped.
        /// </summary>
        private string ProcessCallbackIvrConfigFile(string ftpUrl, string activityId, string user, string password, string configFile)
        {
            StringBuilder retBuilder = new StringBuilder(500);
            using (StreamReader reader = new StreamReader(System.IO.File.Open(configFile, FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                string strLine = null;
                // One slot per message prefix: null until its first prompt exists, then that
                // prompt's id, passed by ref to later lines of the same prefix.
                string MSGANNOUNCE = null;
                string MSGREQUESTNR = null;
                string MSGCURRENTNR = null;
                string MSGTOACCEPT = null;
                string MSGTOREENTER = null;
                string MSGCALLASAP = null;
                string MSGCALLLATER = null;
                string MSGASKDATE = null;
                string MSGASKTIME = null;
                string MSGREPEAT = null;
                string MSGNOTVALID = null;
                string MSGTHANKYOU = null;
                string MSGSORRY = null;
                while ((strLine = reader.ReadLine()) != null)
                {
                    // Tests run in order and the first match wins; no listed prefix begins
                    // another, so each line reaches at most one branch.
                    if (strLine.StartsWith("ASKDATE="))
                        retBuilder.AppendLine(strLine);
                    else if (strLine.StartsWith("ASKTIME="))
                        retBuilder.AppendLine(strLine);
                    else if (strLine.StartsWith("ASKNUMBER="))
                        retBuilder.AppendLine(strLine);
                    else if (strLine.StartsWith("MSGANNOUNCE"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGANNOUNCE", ftpUrl, activityId, user, password, retBuilder, ref MSGANNOUNCE);
                    else if (strLine.StartsWith("MSGREQUESTNR"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGREQUESTNR", ftpUrl, activityId, user, password, retBuilder, ref MSGREQUESTNR);
                    else if (strLine.StartsWith("MSGCURRENTNR"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGCURRENTNR", ftpUrl, activityId, user, password, retBuilder, ref MSGCURRENTNR);
                    else if (strLine.StartsWith("MSGTOACCEPT"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGTOACCEPT", ftpUrl, activityId, user, password, retBuilder, ref MSGTOACCEPT);
                    else if (strLine.StartsWith("MSGTOREENTER"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGTOREENTER", ftpUrl, activityId, user, password, retBuilder, ref MSGTOREENTER);
                    else if (strLine.StartsWith("MSGCALLASAP"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGCALLASAP", ftpUrl, activityId, user, password, retBuilder, ref MSGCALLASAP);
                    else if (strLine.StartsWith("MSGCALLLATER"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGCALLLATER", ftpUrl, activityId, user, password, retBuilder, ref MSGCALLLATER);
                    else if (strLine.StartsWith("MSGASKDATE"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGASKDATE", ftpUrl, activityId, user, password, retBuilder, ref MSGASKDATE);
                    else if (strLine.StartsWith("MSGASKTIME"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGASKTIME", ftpUrl, activityId, user, password, retBuilder, ref MSGASKTIME);
                    else if (strLine.StartsWith("MSGREPEAT"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGREPEAT", ftpUrl, activityId, user, password, retBuilder, ref MSGREPEAT);
                    else if (strLine.StartsWith("MSGNOTVALID"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGNOTVALID", ftpUrl, activityId, user, password, retBuilder, ref MSGNOTVALID);
                    else if (strLine.StartsWith("MSGTHANKYOU"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGTHANKYOU", ftpUrl, activityId, user, password, retBuilder, ref MSGTHANKYOU);
                    else if (strLine.StartsWith("MSGSORRY"))
                        ProcessCallbackIvrConfigFilePart(strLine, "MSGSORRY", ftpUrl, activityId, user, password, retBuilder, ref MSGSORRY);
                }
            }
            return retBuilder.ToString();
        }
        #endregion
        /// <summary>
        /// Mirrors an FTP folder tree into the temp sounds folder: first the files of the folder,
        /// then each subfolder is created locally and walked recursively. An empty folder stands
        /// for the FTP root; nested paths use '/' remotely and '\' locally.
        /// </summary>
        private void RetrieveSounds(string ftpurl, string strFolder, string user, string password)
        {
            string[] files = ListFiles(ftpurl, strFolder, user, password);
            foreach (string file in files)
            {
                if(string.IsNullOrEmpty(strFolder))
                    DownloadFile(string.Format("{0}/{1}", ftpurl, file), string.Format("{0}\\{1}", txtTempSoundsFolder.Text, file), user, password);
                else
                    DownloadFile(string.Format("{0}/{1}/{2}", ftpurl, strFolder, file), string.Format("{0}\\{1}\\{2}", txtTempSoundsFolder.Text, strFolder.Replace("/", "\\"), file), user, password);
            }
            files = ListSubDirectories(ftpurl, strFolder, user, password);
            foreach(string file in files)
            {
                if (string.IsNullOrEmpty(strFolder))
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}", txtTempSoundsFolder.Text, file));
                    RetrieveSounds(ftpurl, file, user, password);
                }
                else
                {
                    Directory.CreateDirectory(string.Format("{0}\\{1}\\{2}", txtTempSoundsFolder.Text, strFolder.Replace("/", "\\"), file));
                    RetrieveSounds(ftpurl, strFolder + "/" + file, user, password);
                }
            }
        }
        /// <summary>
        /// Download a file using FTP.
        /// </summary>
        private bool DownloadFile(string ftpUrl, string file, string user, string password)
        {
            AddProgress(string.Format("---- Downloading {0} to {1}", ftpUrl, file));
            bool passive = false;
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                passive = false;
            }
            FtpWebResponse ftpResponse = null; 
            Stream strm = null;
            BinaryReader reader = null;
            FileStream loc = null;
            // Copy buffer of 100000 bytes; each read adds one progress dot.
            byte[] buf = new byte[100000];
            try
            {
                FtpWebRequest request = (FtpWebRequest)System.Net.WebRequest.Create(ftpUrl);
                if(!passive)
                    request.UsePassive = false;
                request.KeepAlive = false;
                request.UseBinary = true;
                // 120000 ms, two minutes.
                request.Timeout = 120000;
                request.Method = "RETR";
                request.Credentials = new NetworkCredential(user, password);

                Trace.WriteLine(string.Format("Downloading {0}", ftpUrl));

                ftpResponse = request.GetResponse() as FtpWebResponse;
                strm = ftpResponse.GetResponseStream();
                reader = new BinaryReader(strm);
                
                if (!System.IO.Directory.Exists(Path.GetDirectoryName(file)))
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                loc = File.Open(file, FileMode.OpenOrCreate);

                Trace.WriteLine(string.Format("File {0} created", file));
                while (true)
                {
                    // Read returns 0 only at the end of the stream, which ends the loop.
                    int readBytes = reader.Read(buf, 0, buf.Length);
                    Trace.WriteLine(string.Format("Read {0} bytes...",readBytes));
                    AddDotProgress();
                    if (readBytes > 0)
                    {
                        loc.Write(buf, 0, readBytes);
                    }
                    if (readBytes == 0)
                    {
                        break;
                    }
                }
                loc.Close();
                EndDotProgress();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                // Cleanup runs on both paths; closing the file stream again after the success path
                // has no further effect.
                if (reader != null)
                    reader.Close();
                if (strm != null)
                    strm.Close();
                if (ftpResponse != null)
                    ftpResponse.Close();
                if (loc != null)
                    loc.Close();

            }

            return false;
        }

        /// <summary>
        /// List the files present in an ftp folder.
        /// </summary>
        private string[] ListFiles(string ftpUrl, string folder, string user, string password)
        {
            bool passive = false;
            // A null URL skips the prefix check; the request below then fails and the empty array
            // is returned.
            if (ftpUrl != null && ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                passive = false;
            }
            FtpWebResponse ftpResponse = null;
            Stream strm = null;
            StreamReader reader = null;
            try
            {
                FtpWebRequest request = (FtpWebRequest)System.Net.WebRequest.Create(string.Format("{0}/{1}", ftpUrl, folder));
                if(!passive)
                    request.UsePassive = false;
                request.KeepAlive = false;
                request.Method = "LIST";
                request.Credentials = new NetworkCredential(user, password);
                ftpResponse = request.GetResponse() as FtpWebResponse;
                strm = ftpResponse.GetResponseStream();
                reader = new StreamReader(strm);
                string retString = reader.ReadToEnd();

                string[] split = retString.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> files = new List<string>();
                for (int n = 0; n <  split.Length; n++)
                {
                    if (!split[n].StartsWith("d"))
                    {
                        string[] itmsplit = split[n].Split(new string[] { " ", "\t" }, 9, StringSplitOptions.RemoveEmptyEntries);
                        files.Add(itmsplit[itmsplit.Length - 1]);
                    }
                }
                return files.ToArray();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (strm != null)
                    strm.Close();
                if (ftpResponse != null)
                    ftpResponse.Close();

            }
            return new string[0];
        }

        /// <summary>
        /// Same listing as ListFiles but keeps only lines starting with 'd', returning subfolder
        /// names.
        /// </summary>
        private string[] ListSubDirectories(string ftpUrl, string folder, string user, string password)
        {
            bool passive = false;
            if (ftpUrl.StartsWith("aftp://", StringComparison.OrdinalIgnoreCase))
            {
                ftpUrl = ftpUrl.Substring(1);
                passive = false;
            }
            FtpWebResponse ftpResponse = null;
            Stream strm = null;
            StreamReader reader = null;
            try
            {
                FtpWebRequest request = (FtpWebRequest)System.Net.WebRequest.Create(string.Format("{0}/{1}", ftpUrl, folder));
                if(!passive)
                    request.UsePassive = false;
                request.KeepAlive = false;
                request.Method = "LIST";
                request.Credentials = new NetworkCredential(user, password);
                ftpResponse = request.GetResponse() as FtpWebResponse;
                strm = ftpResponse.GetResponseStream();
                reader = new StreamReader(strm);
                string retString = reader.ReadToEnd();

                string[] split = retString.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> files = new List<string>();
                for (int n = 0; n < split.Length; n++)
                {
                    if (split[n].StartsWith("d"))
                    {
                        string[] itmsplit = split[n].Split(new string[] { " ", "\t" }, 9, StringSplitOptions.RemoveEmptyEntries);
                        files.Add(itmsplit[itmsplit.Length - 1]);
                    }
                }
                return files.ToArray();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (strm != null)
                    strm.Close();
                if (ftpResponse != null)
                    ftpResponse.Close();

            }
            return new string[0];
        }

        /// <summary>
        /// Reads a downloaded musiconhold.conf. A '[name]' line selects the activity with that id,
        /// unless AdminAccess has none or it already has a MusicPrompt. In a selected section each
        /// 'directory' line is listed over SFTP and every file not starting with '.' is downloaded
        /// under a new GUID name into the activity's sound folder, with one prompt each. The first
        /// prompt becomes the activity's wait music, the rest relate to it, and every file is also
        /// copied under the moh folder.
        /// </summary>
        private void ProcessMohFile(string path, string address, string user, string password)
        {
            using (StreamReader reader = new StreamReader(System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)))
            {
                string strLine = null;
                IActivity currentActivity = null;
                string currentPromptId = null;
                while ((strLine = reader.ReadLine()) != null)
                {
                    // Lines starting with ';' are comments.
                    if (strLine.StartsWith(";"))
                        continue;
                    if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                    {
                        currentActivity = null;
                        // Section name without brackets: '[A1]' looks up activity 'A1'.
                        currentActivity = m_AdminAccess.GetActivity(strLine.Substring(1, strLine.Length - 2));
                        if (currentActivity != null && !string.IsNullOrEmpty(currentActivity.MusicPrompt))
                        {
                            AddProgress(string.Format("Ignoring music class for {0} as wait music as already been retrieved", currentActivity.Id));
                            currentActivity = null;
                        }
                        // A new section starts a new music class, so the next file becomes its
                        // first prompt.
                        currentPromptId = null;
                    }
                    else if (currentActivity != null && strLine.StartsWith("directory"))
                    {
                        AddProgress(string.Format("A music class is defined for {0}", currentActivity.Id));
                        // The value after the first '=' is trimmed: 'directory = moh/a1' gives
                        // 'moh/a1'; further '=' cut the value short.
                        string[] lineSplit = strLine.Split(new char[] { '=' });
                        string directory = lineSplit[1].Trim();

                        string user1 = System.Configuration.ConfigurationManager.AppSettings["SSH_User_" + address] ?? user;
                        string password1 = System.Configuration.ConfigurationManager.AppSettings["SSH_Password_" + address] ?? password;
                        // A new SFTP session per directory line, closed in the finally below.
                        Sftp prot = new Sftp(address, user1);
                        try
                        {
                            prot.Password = password1;
                            int port = 22;
                            try
                            {
                                port = int.Parse(System.Configuration.ConfigurationManager.AppSettings["SSH_" + address]);
                            }
                            catch
                            { }
                            prot.Connect(port);

                            // Local folder temp folder \ sounds folder \ activity id, the same
                            // place the other sound downloads use.
                            string strFolder = string.Format("{0}\\{1}\\{2}", txtTempSoundsFolder.Text, txtHomeSounds.Text, currentActivity.Id);

                            if (!Directory.Exists(strFolder))
                                Directory.CreateDirectory(strFolder);
                            try
                            {
                                // Any failure while listing or downloading becomes one warning for
                                // the directory; files already fetched and prompts already
                                // inserted stay.
                                foreach (string file in prot.GetFileList(directory))
                                {
                                    if (!file.StartsWith("."))
                                    {
                                        string generatedId = Guid.NewGuid().ToString("N");
                                        string generatedName = generatedId + Path.GetExtension(file);
                                        AddProgress(string.Format("---- Downloading {0} to {1}", file, strFolder + "\\" + generatedName));
                                        prot.Get(directory + "/" + file, strFolder + "\\" + generatedName);
                                        InsertPrompt(generatedId, file, currentActivity.Id, string.Format("{0}/{1}", currentActivity.Id, generatedName), null, currentPromptId);
                                        // Only the first file sets musicprompt and becomes the id
                                        // the others relate to.
                                        if (currentPromptId == null)
                                        {
                                            UpdateWaitMusic(currentActivity.Id, generatedId);
                                            currentPromptId = generatedId;
                                        }

                                        // '/' in txtMoh becomes '\': with 'HomeSounds/Moh/' and
                                        // first prompt P the copy goes to temp folder \
                                        // HomeSounds\Moh\P\ new file name, so all files of one
                                        // class share folder P.
                                        string mohFolder = txtTempSoundsFolder.Text + "\\" + txtMoh.Text.Replace('/', '\\') + currentPromptId + "\\" + generatedName;
                                        if (!Directory.Exists(Path.GetDirectoryName(mohFolder)))
                                            Directory.CreateDirectory(Path.GetDirectoryName(mohFolder));
                                        AddProgress(string.Format("---- Copying file in moh folder ({0})", mohFolder));
                                        // An existing copy is overwritten.
                                        File.Copy(strFolder + "\\" + generatedName, mohFolder, true);

                                    }
                                }
                            }
                            catch
                            {
                                AddWarning(string.Format("Invalid directory specified ({0}) when processing musiconhold.conf", directory));
                            }
                        }
                        finally
                        {
                            prot.Close();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Fills the '{0}' in the designer title 'V2 Migration tool ({0})' with the executable's
        /// file version.
        /// </summary>
        private void MigrateV2_Load(object sender, EventArgs e)
        {
            this.Text = string.Format(this.Text, FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion);
        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtHttpConfigPath;
        private System.Windows.Forms.Button btnBrowseHttpConfig;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button btnMigrate;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Run log; AddProgress, AddRawProgress and the dot helpers append here.
        /// </summary>
        private System.Windows.Forms.TextBox txtProgress;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Temporary database name; designer default 'AdminV2Migration'.
        /// </summary>
        private System.Windows.Forms.TextBox txtV2DbName;
        /// <summary>
        /// Local root for every downloaded file and rewritten config.
        /// </summary>
        private System.Windows.Forms.TextBox txtTempSoundsFolder;
        private System.Windows.Forms.Button btnBrowseForSoundsFolder;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        /// <summary>
        /// Moh folder, relative to the temp sounds folder; designer default 'HomeSounds/Moh/'.
        /// </summary>
        private System.Windows.Forms.TextBox txtMoh;
        /// <summary>
        /// Configs prefix, concatenated directly with the type and id to name output files;
        /// designer default 'HomeSounds/Configs/'.
        /// </summary>
        private System.Windows.Forms.TextBox txtConfigs;
        /// <summary>
        /// Sounds folder name, used under the temp folder and inside prompt URLs; designer default
        /// 'HomeSounds'.
        /// </summary>
        private System.Windows.Forms.TextBox txtHomeSounds;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        /// <summary>
        /// Upload service name written into prompt URLs; designer default 'upload'.
        /// </summary>
        private System.Windows.Forms.TextBox txtUpload;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox grpProgress;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.PictureBox picRunAdminAccess;
        private System.Windows.Forms.PictureBox picDuplicateDb;
        /// <summary>
        /// picCritical, picOk, picRun and picStep are hidden and only hold the four state images
        /// that SetProgress copies and GetProgress compares.
        /// </summary>
        private System.Windows.Forms.PictureBox picCritical;
        private System.Windows.Forms.PictureBox picOk;
        private System.Windows.Forms.PictureBox picRun;
        private System.Windows.Forms.PictureBox picStep;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.PictureBox picMoh;
        private System.Windows.Forms.PictureBox picQueues;
        private System.Windows.Forms.PictureBox picOutbound;
        private System.Windows.Forms.PictureBox picInbound;
        private System.Windows.Forms.PictureBox picSync;
        private System.Windows.Forms.PictureBox picPlannings;
        private System.Windows.Forms.PictureBox picDefaults;

        /// <summary>
        /// Disposes the designer container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: input paths at top left, output settings below them, step icons with
        /// their labels at the right, the log under all of them and the Migrate button at the
        /// bottom.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MigrateV2));
            this.txtHttpConfigPath = new System.Windows.Forms.TextBox();
            this.btnBrowseHttpConfig = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnMigrate = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.txtProgress = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtV2DbName = new System.Windows.Forms.TextBox();
            this.txtTempSoundsFolder = new System.Windows.Forms.TextBox();
            this.btnBrowseForSoundsFolder = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.txtMoh = new System.Windows.Forms.TextBox();
            this.txtConfigs = new System.Windows.Forms.TextBox();
            this.txtHomeSounds = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtUpload = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.grpProgress = new System.Windows.Forms.GroupBox();
            this.picStep = new System.Windows.Forms.PictureBox();
            this.picCritical = new System.Windows.Forms.PictureBox();
            this.picOk = new System.Windows.Forms.PictureBox();
            this.picRun = new System.Windows.Forms.PictureBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.picRunAdminAccess = new System.Windows.Forms.PictureBox();
            this.picDuplicateDb = new System.Windows.Forms.PictureBox();
            this.picDefaults = new System.Windows.Forms.PictureBox();
            this.picPlannings = new System.Windows.Forms.PictureBox();
            this.picSync = new System.Windows.Forms.PictureBox();
            this.picInbound = new System.Windows.Forms.PictureBox();
            this.picOutbound = new System.Windows.Forms.PictureBox();
            this.picQueues = new System.Windows.Forms.PictureBox();
            this.picMoh = new System.Windows.Forms.PictureBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.grpProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picStep)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCritical)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRun)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRunAdminAccess)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDuplicateDb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDefaults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPlannings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSync)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInbound)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOutbound)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picQueues)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMoh)).BeginInit();
            this.SuspendLayout();
            // 
            // txtHttpConfigPath
            // 
            this.txtHttpConfigPath.Location = new System.Drawing.Point(138, 35);
            this.txtHttpConfigPath.Name = "txtHttpConfigPath";
            this.txtHttpConfigPath.Size = new System.Drawing.Size(428, 20);
            this.txtHttpConfigPath.TabIndex = 0;
            this.txtHttpConfigPath.TextChanged += new System.EventHandler(this.txtHttpConfigPath_TextChanged);
            // 
            // btnBrowseHttpConfig
            // 
            this.btnBrowseHttpConfig.Location = new System.Drawing.Point(572, 35);
            this.btnBrowseHttpConfig.Name = "btnBrowseHttpConfig";
            this.btnBrowseHttpConfig.Size = new System.Drawing.Size(23, 20);
            this.btnBrowseHttpConfig.TabIndex = 1;
            this.btnBrowseHttpConfig.Text = "...";
            this.btnBrowseHttpConfig.UseVisualStyleBackColor = true;
            this.btnBrowseHttpConfig.Click += new System.EventHandler(this.btnBrowseHttpConfig_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "\"Http.config\" location:";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "\"Config files|*.config|All files|*.*\"";
            // 
            // btnMigrate
            // 
            this.btnMigrate.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnMigrate.Enabled = false;
            this.btnMigrate.Location = new System.Drawing.Point(422, 638);
            this.btnMigrate.Name = "btnMigrate";
            this.btnMigrate.Size = new System.Drawing.Size(75, 23);
            this.btnMigrate.TabIndex = 4;
            this.btnMigrate.Text = "Migrate";
            this.btnMigrate.UseVisualStyleBackColor = true;
            this.btnMigrate.Click += new System.EventHandler(this.btnMigrate_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // txtProgress
            // 
            this.txtProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProgress.Location = new System.Drawing.Point(15, 242);
            this.txtProgress.Multiline = true;
            this.txtProgress.Name = "txtProgress";
            this.txtProgress.ReadOnly = true;
            this.txtProgress.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtProgress.Size = new System.Drawing.Size(884, 390);
            this.txtProgress.TabIndex = 5;
            this.txtProgress.WordWrap = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(103, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Admin V2 Db Name:";
            // 
            // txtV2DbName
            // 
            this.txtV2DbName.Location = new System.Drawing.Point(131, 26);
            this.txtV2DbName.Name = "txtV2DbName";
            this.txtV2DbName.Size = new System.Drawing.Size(464, 20);
            this.txtV2DbName.TabIndex = 7;
            this.txtV2DbName.Text = "AdminV2Migration";
            this.txtV2DbName.TextChanged += new System.EventHandler(this.txtV2DbName_TextChanged);
            // 
            // txtTempSoundsFolder
            // 
            this.txtTempSoundsFolder.Location = new System.Drawing.Point(131, 52);
            this.txtTempSoundsFolder.Name = "txtTempSoundsFolder";
            this.txtTempSoundsFolder.Size = new System.Drawing.Size(435, 20);
            this.txtTempSoundsFolder.TabIndex = 8;
            this.txtTempSoundsFolder.TextChanged += new System.EventHandler(this.txtSoundsFolder_TextChanged);
            // 
            // btnBrowseForSoundsFolder
            // 
            this.btnBrowseForSoundsFolder.Location = new System.Drawing.Point(572, 52);
            this.btnBrowseForSoundsFolder.Name = "btnBrowseForSoundsFolder";
            this.btnBrowseForSoundsFolder.Size = new System.Drawing.Size(23, 20);
            this.btnBrowseForSoundsFolder.TabIndex = 9;
            this.btnBrowseForSoundsFolder.Text = "...";
            this.btnBrowseForSoundsFolder.UseVisualStyleBackColor = true;
            this.btnBrowseForSoundsFolder.Click += new System.EventHandler(this.btnBrowseForSoundsFolder_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(103, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Temp sounds folder:";
            // 
            // txtMoh
            // 
            this.txtMoh.Location = new System.Drawing.Point(439, 87);
            this.txtMoh.Name = "txtMoh";
            this.txtMoh.Size = new System.Drawing.Size(156, 20);
            this.txtMoh.TabIndex = 11;
            this.txtMoh.Text = "HomeSounds/Moh/";
            // 
            // txtConfigs
            // 
            this.txtConfigs.Location = new System.Drawing.Point(138, 86);
            this.txtConfigs.Name = "txtConfigs";
            this.txtConfigs.Size = new System.Drawing.Size(156, 20);
            this.txtConfigs.TabIndex = 12;
            this.txtConfigs.Text = "HomeSounds/Configs/";
            // 
            // txtHomeSounds
            // 
            this.txtHomeSounds.Location = new System.Drawing.Point(138, 60);
            this.txtHomeSounds.Name = "txtHomeSounds";
            this.txtHomeSounds.Size = new System.Drawing.Size(156, 20);
            this.txtHomeSounds.TabIndex = 13;
            this.txtHomeSounds.Text = "HomeSounds";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(323, 90);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(89, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Moh folder name:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 89);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(103, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "Configs folder name:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(104, 13);
            this.label6.TabIndex = 16;
            this.label6.Text = "Sounds folder name:";
            // 
            // txtUpload
            // 
            this.txtUpload.Location = new System.Drawing.Point(439, 60);
            this.txtUpload.Name = "txtUpload";
            this.txtUpload.Size = new System.Drawing.Size(156, 20);
            this.txtUpload.TabIndex = 17;
            this.txtUpload.Text = "upload";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(323, 64);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(110, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "Upload service name:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtHttpConfigPath);
            this.groupBox1.Controls.Add(this.txtMoh);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtConfigs);
            this.groupBox1.Controls.Add(this.btnBrowseHttpConfig);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.txtHomeSounds);
            this.groupBox1.Controls.Add(this.txtUpload);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(609, 128);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Configuration and input";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.txtV2DbName);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.txtTempSoundsFolder);
            this.groupBox2.Controls.Add(this.btnBrowseForSoundsFolder);
            this.groupBox2.Location = new System.Drawing.Point(12, 146);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(609, 90);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Output";
            // 
            // grpProgress
            // 
            this.grpProgress.Controls.Add(this.label16);
            this.grpProgress.Controls.Add(this.label15);
            this.grpProgress.Controls.Add(this.label14);
            this.grpProgress.Controls.Add(this.label13);
            this.grpProgress.Controls.Add(this.label12);
            this.grpProgress.Controls.Add(this.label11);
            this.grpProgress.Controls.Add(this.label10);
            this.grpProgress.Controls.Add(this.picMoh);
            this.grpProgress.Controls.Add(this.picQueues);
            this.grpProgress.Controls.Add(this.picOutbound);
            this.grpProgress.Controls.Add(this.picInbound);
            this.grpProgress.Controls.Add(this.picSync);
            this.grpProgress.Controls.Add(this.picPlannings);
            this.grpProgress.Controls.Add(this.picDefaults);
            this.grpProgress.Controls.Add(this.picStep);
            this.grpProgress.Controls.Add(this.picCritical);
            this.grpProgress.Controls.Add(this.picOk);
            this.grpProgress.Controls.Add(this.picRun);
            this.grpProgress.Controls.Add(this.label9);
            this.grpProgress.Controls.Add(this.label8);
            this.grpProgress.Controls.Add(this.picRunAdminAccess);
            this.grpProgress.Controls.Add(this.picDuplicateDb);
            this.grpProgress.Location = new System.Drawing.Point(628, 13);
            this.grpProgress.Name = "grpProgress";
            this.grpProgress.Size = new System.Drawing.Size(271, 223);
            this.grpProgress.TabIndex = 23;
            this.grpProgress.TabStop = false;
            this.grpProgress.Text = "Steps";
            // 
            // picStep
            // 
            this.picStep.Image = global::MigrateV2.Properties.Resources.Step;
            this.picStep.Location = new System.Drawing.Point(337, 100);
            this.picStep.Name = "picStep";
            this.picStep.Size = new System.Drawing.Size(16, 16);
            this.picStep.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picStep.TabIndex = 7;
            this.picStep.TabStop = false;
            this.picStep.Visible = false;
            // 
            // picCritical
            // 
            this.picCritical.Image = ((System.Drawing.Image)(resources.GetObject("picCritical.Image")));
            this.picCritical.Location = new System.Drawing.Point(337, 78);
            this.picCritical.Name = "picCritical";
            this.picCritical.Size = new System.Drawing.Size(16, 16);
            this.picCritical.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picCritical.TabIndex = 6;
            this.picCritical.TabStop = false;
            this.picCritical.Visible = false;
            // 
            // picOk
            // 
            this.picOk.Image = ((System.Drawing.Image)(resources.GetObject("picOk.Image")));
            this.picOk.Location = new System.Drawing.Point(337, 56);
            this.picOk.Name = "picOk";
            this.picOk.Size = new System.Drawing.Size(16, 16);
            this.picOk.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picOk.TabIndex = 5;
            this.picOk.TabStop = false;
            this.picOk.Visible = false;
            // 
            // picRun
            // 
            this.picRun.Image = ((System.Drawing.Image)(resources.GetObject("picRun.Image")));
            this.picRun.Location = new System.Drawing.Point(337, 34);
            this.picRun.Name = "picRun";
            this.picRun.Size = new System.Drawing.Size(16, 16);
            this.picRun.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picRun.TabIndex = 4;
            this.picRun.TabStop = false;
            this.picRun.Visible = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(24, 45);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(202, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Structure update through \"AdminAccess\"";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(24, 23);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(137, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "Admin database duplication";
            // 
            // picRunAdminAccess
            // 
            this.picRunAdminAccess.Image = global::MigrateV2.Properties.Resources.Step;
            this.picRunAdminAccess.Location = new System.Drawing.Point(7, 43);
            this.picRunAdminAccess.Name = "picRunAdminAccess";
            this.picRunAdminAccess.Size = new System.Drawing.Size(16, 16);
            this.picRunAdminAccess.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picRunAdminAccess.TabIndex = 1;
            this.picRunAdminAccess.TabStop = false;
            // 
            // picDuplicateDb
            // 
            this.picDuplicateDb.Image = global::MigrateV2.Properties.Resources.Step;
            this.picDuplicateDb.Location = new System.Drawing.Point(7, 21);
            this.picDuplicateDb.Name = "picDuplicateDb";
            this.picDuplicateDb.Size = new System.Drawing.Size(16, 16);
            this.picDuplicateDb.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picDuplicateDb.TabIndex = 0;
            this.picDuplicateDb.TabStop = false;
            // 
            // picDefaults
            // 
            this.picDefaults.Image = global::MigrateV2.Properties.Resources.Step;
            this.picDefaults.Location = new System.Drawing.Point(7, 65);
            this.picDefaults.Name = "picDefaults";
            this.picDefaults.Size = new System.Drawing.Size(16, 16);
            this.picDefaults.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picDefaults.TabIndex = 8;
            this.picDefaults.TabStop = false;
            // 
            // picPlannings
            // 
            this.picPlannings.Image = global::MigrateV2.Properties.Resources.Step;
            this.picPlannings.Location = new System.Drawing.Point(7, 87);
            this.picPlannings.Name = "picPlannings";
            this.picPlannings.Size = new System.Drawing.Size(16, 16);
            this.picPlannings.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picPlannings.TabIndex = 9;
            this.picPlannings.TabStop = false;
            // 
            // picSync
            // 
            this.picSync.Image = global::MigrateV2.Properties.Resources.Step;
            this.picSync.Location = new System.Drawing.Point(7, 109);
            this.picSync.Name = "picSync";
            this.picSync.Size = new System.Drawing.Size(16, 16);
            this.picSync.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picSync.TabIndex = 10;
            this.picSync.TabStop = false;
            // 
            // picInbound
            // 
            this.picInbound.Image = global::MigrateV2.Properties.Resources.Step;
            this.picInbound.Location = new System.Drawing.Point(7, 131);
            this.picInbound.Name = "picInbound";
            this.picInbound.Size = new System.Drawing.Size(16, 16);
            this.picInbound.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picInbound.TabIndex = 11;
            this.picInbound.TabStop = false;
            // 
            // picOutbound
            // 
            this.picOutbound.Image = global::MigrateV2.Properties.Resources.Step;
            this.picOutbound.Location = new System.Drawing.Point(7, 153);
            this.picOutbound.Name = "picOutbound";
            this.picOutbound.Size = new System.Drawing.Size(16, 16);
            this.picOutbound.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picOutbound.TabIndex = 12;
            this.picOutbound.TabStop = false;
            // 
            // picQueues
            // 
            this.picQueues.Image = global::MigrateV2.Properties.Resources.Step;
            this.picQueues.Location = new System.Drawing.Point(7, 175);
            this.picQueues.Name = "picQueues";
            this.picQueues.Size = new System.Drawing.Size(16, 16);
            this.picQueues.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picQueues.TabIndex = 13;
            this.picQueues.TabStop = false;
            // 
            // picMoh
            // 
            this.picMoh.Image = global::MigrateV2.Properties.Resources.Step;
            this.picMoh.Location = new System.Drawing.Point(7, 197);
            this.picMoh.Name = "picMoh";
            this.picMoh.Size = new System.Drawing.Size(16, 16);
            this.picMoh.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picMoh.TabIndex = 14;
            this.picMoh.TabStop = false;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(24, 67);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(132, 13);
            this.label10.TabIndex = 15;
            this.label10.Text = "Default objects verification";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(24, 89);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(108, 13);
            this.label11.TabIndex = 16;
            this.label11.Text = "Plannings conversion";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(24, 111);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(157, 13);
            this.label12.TabIndex = 17;
            this.label12.Text = "\"AdminAccess\" synchronization";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(24, 133);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(217, 13);
            this.label13.TabIndex = 18;
            this.label13.Text = "Inbound sounds and preprocessor download";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(24, 155);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(225, 13);
            this.label14.TabIndex = 19;
            this.label14.Text = "Outbound sounds and preprocessor download";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(24, 177);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(215, 13);
            this.label15.TabIndex = 20;
            this.label15.Text = "Queues sounds and preprocessor download";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(24, 199);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(122, 13);
            this.label16.TabIndex = 21;
            this.label16.Text = "Music on hold download";
            // 
            // MigrateV2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(918, 675);
            this.Controls.Add(this.grpProgress);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtProgress);
            this.Controls.Add(this.btnMigrate);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MigrateV2";
            this.Text = "V2 Migration tool ({0})";
            this.Load += new System.EventHandler(this.MigrateV2_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.grpProgress.ResumeLayout(false);
            this.grpProgress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picStep)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCritical)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRun)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRunAdminAccess)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDuplicateDb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDefaults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picPlannings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picSync)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picInbound)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picOutbound)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picQueues)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMoh)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
