/*
 * A command-line tool that manages a per-domain RSA key container reached through
 * EncryptionService: it can show its status, create, delete, import or export it. Main reads every
 * argument into the shared static Settings first, then runs the one chosen command. Each command
 * opens the domain's service with EncryptionService.Create, passing true to create a context or
 * false to open an existing one. It then reads the service's private _PersistentCryptoProvider
 * field by reflection and works on that RSACryptoServiceProvider directly. Exit codes are 101 for
 * bad arguments, 200 for a declined confirmation, 300 for a failed creation and 301 for a failed
 * file read or write.
 */
using Newtonsoft.Json;
using Belnolia.Cryptography;
using System;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace Belnolia.Security
{
	/// <summary>
	/// Command verbs, matched case-insensitively against bare arguments; Help runs when no verb is
	/// given, and when several are given the last one wins.
	/// </summary>
	enum Commands
	{
		Help,
		Status,
		Init,
		Delete,
		Import,
		Export
	}
	class Program
	{
		/// <summary>
		/// Shared option store written by Main's parsing loop and read by every command through its
		/// indexer with keys such as "-domain", "-force" and "-output"; flag entries are cast
		/// straight to bool.
		/// </summary>
		static Settings Settings = new Settings();

		/// <summary>
		/// Switches to the URL-safe alphabet and drops padding, e.g. "a+b/==" becomes "a-b_";
		/// status uses it to print the Key ID.
		/// </summary>
		static string Base64ToBase64Url(string base64)
		{
			return base64.Replace('+', '-').Replace('/', '_').TrimEnd('=');
		}

		/// <summary>
		/// Reverses the URL-safe alphabet and restores padding from the length mod 4: a length of 6
		/// (mod 2) gets "==", 7 (mod 3) gets "=", and a multiple of 4 gets nothing.
		/// </summary>
		static string Base64UrlToBase64(string base64url)
		{
			string b = base64url.Replace('-', '+').Replace('_', '/');

			switch (b.Length % 4)
			{
				case 2:
					b = b + "==";
					break;
				case 3:
					b = b + "=";
					break;
			}

			return b;
		}

		/// <summary>
		/// Parses all arguments before acting, so options may come before or after the command
		/// word.
		/// </summary>
		static void Main(string[] args)
		{
			Commands command = Commands.Help;

			for (int i = 0; i < args.Length; i++)
			{
				// Any argument starting with "-" or "/" is an option; anything else must be a
				// command name.
				if (args[i].StartsWith("-") || args[i].StartsWith("/"))
				{
					string n = null;
					string v = null;

					if (args[i].StartsWith("/"))
					{
						// Slash form is "/name=value", split at the first '=' only, so the value
						// itself may contain '='.
						string[] a = args[i].Split(new char[] { '=' }, 2);

						n = a[0].Substring(1);

						if (!Settings.Exists(n))
						{
							Console.WriteLine("Unknown option");
							Environment.Exit(101);
						}

						// A value given to a flag that takes none is an error; a value-taking
						// option written without "=" reaches Set with a null value.
						if (a.Length > 1)
						{
							if (!Settings.NeedsValue(n))
							{
								Console.WriteLine("Unexpected option value");
								Environment.Exit(101);
							}

							v = a[1];
						}
					}
					else
					{
						// The name is the argument minus its first character, so "-d" yields "d"
						// and "--domain" yields "-domain".
						n = args[i].Substring(1);

						if (!Settings.Exists(n))
						{
							Console.WriteLine("Unknown option");
							Environment.Exit(101);
						}

						if (Settings.NeedsValue(n))
						{
							// Dash form takes the next argument as the value, so in "-o out.keys
							// export" the text "out.keys" is consumed and is not read as a
							// command.
							if (i < args.Length - 1)
							{
								v = args[++i];
							}
							else
							{
								Console.WriteLine("Missing option value");
								Environment.Exit(101);
							}
						}
					}

					if (string.IsNullOrEmpty(n))
					{
						Console.WriteLine("Invalid option");
						Environment.Exit(101);
					}
					else if (!Settings.Set(n, v))
					{
						Console.WriteLine("Invalid option value");
						Environment.Exit(101);
					}
				}
				else if (!Enum.TryParse(args[i], true, out command))
				{
					Console.WriteLine("Unknown command");
					Environment.Exit(101);
				}
			}

			switch (command)
			{
				case Commands.Help:
					DisplayHelp();
					break;
				case Commands.Status:
					DisplayStatus();
					break;
				case Commands.Init:
					InitKeys();
					break;
				case Commands.Delete:
					DeleteKeys();
					break;
				case Commands.Import:
					ImportKeys();
					break;
				case Commands.Export:
					// With -licensing set, export writes the JSON instance description instead of
					// the bare key blob.
					if ((bool)Settings["-licensing"]) ExportInstanceDescription(); else ExportKeys();
					break;
			}
		}

		/// <summary>
		/// Prints the machine signature, then the domain's key container details, then the
		/// licensing environment if -licensing is set.
		/// </summary>
		private static void DisplayStatus()
		{
			string domain = Settings["-domain"].ToString();
			EncryptionService service = null;

			Console.WriteLine("Machine information");
			Console.WriteLine("-------------------");
			Console.WriteLine("Signature:     {0}", EncryptionService.MachineSignature);
			Console.WriteLine();

			try
			{
				// Opens without creating; any exception leaves service null and is reported as a
				// missing context.
				service = EncryptionService.Create(domain, false) as EncryptionService;
			}
			catch { }

			if (service != null)
			{
				// InvokeMember with GetField returns the value of the private instance field,
				// which every command needs in order to reach CspKeyContainerInfo and the key
				// itself.
				RSACryptoServiceProvider cryptoProvider = service.GetType().InvokeMember("_PersistentCryptoProvider", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, service, new object[] { }) as RSACryptoServiceProvider;

				Console.WriteLine("Domain information");
				Console.WriteLine("------------------");
				// The Key ID is SimpleHash of the persistent signature, rewritten in the URL-safe
				// alphabet.
				Console.WriteLine("Key ID:        {0}", Base64ToBase64Url(service.SimpleHash(service.PersistentSignature)));
				Console.WriteLine("Signature:     {0}", service.PersistentSignature);
				Console.WriteLine("Accessible:    {0}", cryptoProvider.CspKeyContainerInfo.Accessible);
				Console.WriteLine("Exportable:    {0}", cryptoProvider.CspKeyContainerInfo.Exportable);
				Console.WriteLine("Key store:     {0}", cryptoProvider.CspKeyContainerInfo.MachineKeyStore ? "Machine" : "User");
				Console.WriteLine("Container:     {0} ({1})", cryptoProvider.CspKeyContainerInfo.KeyContainerName, cryptoProvider.CspKeyContainerInfo.UniqueKeyContainerName);
				Console.WriteLine("Hardware:      {0}", cryptoProvider.CspKeyContainerInfo.HardwareDevice);
				Console.WriteLine("Removable:     {0}", cryptoProvider.CspKeyContainerInfo.Removable);
				Console.WriteLine("Protected:     {0}", cryptoProvider.CspKeyContainerInfo.Protected);
				Console.Write("Authorization: ");

				// Rules are read as NTAccount so identities print as account names rather than
				// SIDs; both explicit and inherited rules are listed. Key stores without access
				// control lists (Mono's) have none to list.
				var rules = cryptoProvider.CspKeyContainerInfo.CryptoKeySecurity?.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount));
				if (rules == null) Console.WriteLine();
				for (int i = 0; i < (rules?.Count ?? 0); i++)
				{
					var rule = rules[i];

					// Lines after the first rule are indented 15 spaces, the width of
					// "Authorization: ", so every rule lines up under the first.
					if (i > 0) Console.Write("               ");

					// Key rules print identity, Allow or Deny, and rights; any other rule type
					// prints only its identity and type name.
					if (rule is CryptoKeyAccessRule)
					{
						var ckRule = rule as CryptoKeyAccessRule;
						Console.WriteLine(rule.IdentityReference.Value + " " + ckRule.AccessControlType.ToString() + " " + ckRule.CryptoKeyRights.ToString().Replace(" | ", ", "));
					}
					else
					{
						Console.WriteLine(rule.IdentityReference.Value + " " + rule.ToString());
					}
				}
			}
			else
			{
				Console.WriteLine("No security context found for the {0} domain", domain);
			}

			// This section runs whether or not a domain context was found.
			if ((bool)Settings["-licensing"])
			{
				Licensing.MachineInformation machineInformation = Licensing.Manifest;

				Console.WriteLine();
				Console.WriteLine("Environment information");
				Console.WriteLine("-----------------------");
				// Missing keys print the literal text "null"; in the sections below, null hardware
				// fields are left out.
				Console.WriteLine("System key:       {0}", machineInformation.SystemKey ?? "null");
				Console.WriteLine("Hardware key:     {0}", machineInformation.HardwareKey ?? "null");
				Console.WriteLine("Activation data:  {0}", machineInformation.ActivationData);
				Console.WriteLine("Interfaces:");
				for (int i = 0; i < machineInformation.NetworkInterfaces.Count; i++)
				{
					Console.WriteLine("   {0}", machineInformation.NetworkInterfaces[i]);
				}
				Console.WriteLine("Bios:");
				if (machineInformation.Bios.Name != null) Console.WriteLine("   Name:          {0}", machineInformation.Bios.Name);
				if (machineInformation.Bios.Manufacturer != null) Console.WriteLine("   Manufacturer:  {0}", machineInformation.Bios.Manufacturer);
				if (machineInformation.Bios.Version != null) Console.WriteLine("   Version:       {0}", machineInformation.Bios.Version);
				if (machineInformation.Bios.SerialNumber != null) Console.WriteLine("   Serial number: {0}", machineInformation.Bios.SerialNumber);
				Console.WriteLine("System:");
				if (machineInformation.System.Name != null) Console.WriteLine("   Name:          {0}", machineInformation.System.Name);
				if (machineInformation.System.Manufacturer != null) Console.WriteLine("   Manufacturer:  {0}", machineInformation.System.Manufacturer);
				if (machineInformation.System.Version != null) Console.WriteLine("   Version:       {0}", machineInformation.System.Version);
				if (machineInformation.System.SerialNumber != null) Console.WriteLine("   Serial number: {0}", machineInformation.System.SerialNumber);
				Console.WriteLine("Enclosure:");
				if (machineInformation.Enclosure.Name != null) Console.WriteLine("   Name:          {0}", machineInformation.Enclosure.Name);
				if (machineInformation.Enclosure.Manufacturer != null) Console.WriteLine("   Manufacturer:  {0}", machineInformation.Enclosure.Manufacturer);
				if (machineInformation.Enclosure.Version != null) Console.WriteLine("   Version:       {0}", machineInformation.Enclosure.Version);
				if (machineInformation.Enclosure.SerialNumber != null) Console.WriteLine("   Serial number: {0}", machineInformation.Enclosure.SerialNumber);
				for (int i = 0; i < machineInformation.Processors.Count; i++)
				{
					Console.WriteLine("Processor {0}:", i);
					if (machineInformation.Processors[i].Name != null) Console.WriteLine("   Name:          {0}", machineInformation.Processors[i].Name);
					if (machineInformation.Processors[i].Manufacturer != null) Console.WriteLine("   Manufacturer:  {0}", machineInformation.Processors[i].Manufacturer);
					if (machineInformation.Processors[i].Version != null) Console.WriteLine("   Version:       {0}", machineInformation.Processors[i].Version);
					if (machineInformation.Processors[i].SerialNumber != null) Console.WriteLine("   Serial number: {0}", machineInformation.Processors[i].SerialNumber);
				}
			}
		}

		/// <summary>
		/// Creates a fresh context, replacing any existing one.
		/// </summary>
		private static void InitKeys()
		{
			string domain = Settings["-domain"].ToString();
			EncryptionService service = null;

			// An existing context is confirmed (unless -force is set) and removed first; declining
			// exits with 200 before anything is created.
			DeleteKeys(true);

			try
			{
				// Passing true creates the context; a failure prints the message and exits with
				// 300.
				service = EncryptionService.Create(domain, true) as EncryptionService;
			}
			catch (Exception x)
			{
				Console.WriteLine(x.Message);
				Environment.Exit(300);
			}

			RSACryptoServiceProvider cryptoProvider = service.GetType().InvokeMember("_PersistentCryptoProvider", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, service, new object[] { }) as RSACryptoServiceProvider;

			Console.WriteLine("{0} provider {1} initialized.", cryptoProvider.CspKeyContainerInfo.MachineKeyStore ? "Machine" : "User", cryptoProvider.CspKeyContainerInfo.KeyContainerName, cryptoProvider.CspKeyContainerInfo.UniqueKeyContainerName);
		}

		/// <summary>
		/// Deletes the domain's key container; forInit changes the prompt wording and stays silent
		/// when there is nothing to delete.
		/// </summary>
		private static void DeleteKeys(bool forInit = false)
		{
			string domain = Settings["-domain"].ToString();
			EncryptionService service = null;

			try
			{
				service = EncryptionService.Create(domain, false) as EncryptionService;
			}
			catch { }

			if (service != null)
			{
				if (!(bool)Settings["-force"])
				{
					if (forInit) Console.Write("Security context for the {0} domain already exists, enter \"yes\" to overwrite: ", domain);
					else Console.Write("Security context for the {0} domain will be permanently deleted, enter \"yes\" to confirm: ", domain);

					// Only "yes", in any letter case, lets the deletion go ahead.
					if (Console.ReadLine().ToLower() != "yes") Environment.Exit(200);
				}

				RSACryptoServiceProvider cryptoProvider = service.GetType().InvokeMember("_PersistentCryptoProvider", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, service, new object[] { }) as RSACryptoServiceProvider;

				// Turning off persistence and then calling Clear removes the key from the key
				// store rather than just releasing the handle.
				cryptoProvider.PersistKeyInCsp = false;
				cryptoProvider.Clear();

				service.Dispose();
			}
			else if (!forInit)
			{
				Console.WriteLine("No security context found for the {0} domain", domain);
			}
		}

		/// <summary>
		/// Writes a JSON description of this machine and domain key.
		/// </summary>
		private static void ExportInstanceDescription()
		{
			string domain = Settings["-domain"].ToString();
			EncryptionService service = null;

			try
			{
				service = EncryptionService.Create(domain, false) as EncryptionService;
			}
			catch { }

			if (service == null)
			{
				Console.WriteLine("No security context found for the {0} domain", domain);
				return;
			}

			RSACryptoServiceProvider cryptoProvider = service.GetType().InvokeMember("_PersistentCryptoProvider", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, service, new object[] { }) as RSACryptoServiceProvider;

			string outputPath = null;
			dynamic instance = new ExpandoObject();

            // The blob includes the private key only when -private is set.
            byte[] cryptoKeys = cryptoProvider.ExportCspBlob((bool)Settings["-private"]);

            instance.serverId = EncryptionService.MachineSignature;
			instance.domainId = Settings["-domain"].ToString();
			// cryptoKey is the Base64 blob, a dot, then the Base64 SHA-256 signature of that blob
			// made with the same container key, so a reader can check the blob against its own
			// public key.
			instance.cryptoKey = Convert.ToBase64String(cryptoKeys) + "." + Convert.ToBase64String(cryptoProvider.SignData(cryptoKeys, SHA256.Create()));
			instance.manifest = Licensing.Manifest;

			string keysString = null;

			if (Settings["-output"] != null)
			{
				outputPath = Settings["-output"].ToString();
			}

			// With -console, indented JSON goes to the screen and a file is written only if
			// -output was given; otherwise compact JSON goes to -output or "<domain>.json".
			if ((bool)Settings["-console"])
			{
				keysString = (string)JsonConvert.SerializeObject(instance, Formatting.Indented);

				Console.WriteLine(keysString);
				Console.WriteLine();
			}
			else
			{
				keysString = (string)JsonConvert.SerializeObject(instance, Formatting.None);

				if (outputPath == null)
				{
					outputPath = Settings["-domain"].ToString() + ".json";
				}
			}

			if (outputPath != null)
			{
				try
				{
					File.WriteAllText(outputPath, keysString);
				}
				catch (Exception x)
				{
					Console.WriteLine(x.Message);
					Environment.Exit(301);
				}

				Console.WriteLine("{0} provider {1} exported to " + outputPath, cryptoProvider.CspKeyContainerInfo.MachineKeyStore ? "Machine" : "User", cryptoProvider.CspKeyContainerInfo.KeyContainerName, cryptoProvider.CspKeyContainerInfo.UniqueKeyContainerName);
			}
		}

		/// <summary>
		/// Exports the domain key as Base64 of the CSP blob.
		/// </summary>
		private static void ExportKeys()
		{
			string domain = Settings["-domain"].ToString();
			EncryptionService service = null;

			try
			{
				service = EncryptionService.Create(domain, false) as EncryptionService;
			}
			catch { }

			if (service == null)
			{
				Console.WriteLine("No security context found for the {0} domain", domain);
				return;
			}

			// The service's PersistentKey is printed on every run, before the output choice is
			// made.
			Console.WriteLine(service.PersistentKey);

			RSACryptoServiceProvider cryptoProvider = service.GetType().InvokeMember("_PersistentCryptoProvider", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, service, new object[] { }) as RSACryptoServiceProvider;
			string outputPath = null;
			string keysString = null;

			keysString = Convert.ToBase64String(cryptoProvider.ExportCspBlob((bool)Settings["-private"]));

			if (Settings["-output"] != null)
			{
				outputPath = Settings["-output"].ToString();
			}

			// Same output rules as the JSON export, but the default file is "<domain>.keys".
			if ((bool)Settings["-console"])
			{
				Console.WriteLine(keysString);
				Console.WriteLine();
			}
			else if (outputPath == null)
			{
				outputPath = Settings["-domain"].ToString() + ".keys";
			}

			if (outputPath != null)
			{
				try
				{
					File.WriteAllText(outputPath, keysString);
				}
				catch (Exception x)
				{
					Console.WriteLine(x.Message);
					Environment.Exit(301);
				}

				Console.WriteLine("{0} provider {1} exported to " + outputPath, cryptoProvider.CspKeyContainerInfo.MachineKeyStore ? "Machine" : "User", cryptoProvider.CspKeyContainerInfo.KeyContainerName, cryptoProvider.CspKeyContainerInfo.UniqueKeyContainerName);
			}
		}

		/// <summary>
		/// Replaces the domain key with one read from a Base64 CSP blob file.
		/// </summary>
		private static void ImportKeys()
		{
			string domain = Settings["-domain"].ToString();
			EncryptionService service = null;

			string inputPath = null;
			string keysString = null;

			// With no -input, the file defaults to "<domain>.keys", matching ExportKeys' default
			// output.
			if (Settings["-input"] == null)
			{
				inputPath = Settings["-domain"].ToString() + ".keys";
			}
			else
			{
				inputPath = Settings["-input"].ToString();
			}

			try
			{
				// A read failure exits with 301 before any context is opened or created.
				keysString = File.ReadAllText(inputPath);
			}
			catch (Exception x)
			{
				Console.WriteLine(x.Message);
				Environment.Exit(301);
			}

			try
			{
				service = EncryptionService.Create(domain, false) as EncryptionService;
			}
			catch { }

			// An existing context needs confirmation unless -force is set; a missing one is
			// created here, and a failure in that creation is not caught.
			if (service != null)
			{
				if (!(bool)Settings["-force"])
				{
					Console.Write("Security context for the {0} domain will be permanently altered, enter \"yes\" to confirm: ", domain);

					if (Console.ReadLine().ToLower() != "yes") Environment.Exit(200);
				}
			}
			else
			{
				service = EncryptionService.Create(domain, true) as EncryptionService;
			}

			RSACryptoServiceProvider cryptoProvider = service.GetType().InvokeMember("_PersistentCryptoProvider", BindingFlags.Instance | BindingFlags.GetField | BindingFlags.NonPublic, null, service, new object[] { }) as RSACryptoServiceProvider;

			// The file must hold standard Base64 of a CSP blob; malformed text or a blob the
			// provider rejects throws here, before anything changes, and is not caught.
			RSACryptoServiceProvider imported = new RSACryptoServiceProvider();
			imported.ImportCspBlob(Convert.FromBase64String(keysString));
			// A key store keeps the key a container was made with (Mono's does not save a blob
			// imported into it), so the container is removed and made anew, under the same name,
			// holding the imported key.
			string container = cryptoProvider.CspKeyContainerInfo.KeyContainerName;
			cryptoProvider.PersistKeyInCsp = false;
			cryptoProvider.Clear();
			// Only the container name is carried into the new provider; the other CspParameters
			// settings take their defaults.
			cryptoProvider = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container });
			// Private parameters are copied only when the blob held them, so importing a
			// public-only blob leaves the container with just the public key.
			cryptoProvider.ImportParameters(imported.ExportParameters(!imported.PublicOnly));
			// Setting persistence keeps the imported key in the store after this provider is
			// released.
			cryptoProvider.PersistKeyInCsp = true;

			Console.WriteLine("{0} provider {1} updated from " + inputPath, cryptoProvider.CspKeyContainerInfo.MachineKeyStore ? "Machine" : "User", cryptoProvider.CspKeyContainerInfo.KeyContainerName, cryptoProvider.CspKeyContainerInfo.UniqueKeyContainerName);
		}

		/// <summary>
		/// Prints usage, the command list, and an options table built from Settings.Definitions.
		/// </summary>
		private static void DisplayHelp()
		{
			Console.WriteLine("Usage:   {0} [Options] Command", Process.GetCurrentProcess().MainModule.FileName);
			Console.WriteLine();
			Console.WriteLine("Commands:");
			Console.WriteLine();
			Console.WriteLine("{0,-10}  {1}", "help", "Displays this help");
			Console.WriteLine("{0,-10}  {1}", "status", "Displays the current status of the domain security context");
			Console.WriteLine("{0,-10}  {1}", "init", "Initializes a new domain security context.");
			Console.WriteLine("{0,-10}  {1}", "", "Use -f or --force to overwrite an existing context without confirmation.");
			Console.WriteLine("{0,-10}  {1}", "delete", "Deletes the domain security context.");
			Console.WriteLine("{0,-10}  {1}", "", "Use -f or --force to avoid prompting for confirmation.");
			Console.WriteLine("{0,-10}  {1}", "import", "Imports the domain security context.");
			Console.WriteLine("{0,-10}  {1}", "", "Use -i or --input to set the input file name.  Defaults to \"<domain>.keys\".");
			Console.WriteLine("{0,-10}  {1}", "", "Use -f or --force to overwrite an existing context without confirmation.");
			Console.WriteLine("{0,-10}  {1}", "export", "Exports the domain security context.");
			Console.WriteLine("{0,-10}  {1}", "", "Use -p or --private to include the private key.");
			Console.WriteLine("{0,-10}  {1}", "", "Use -o or --output to set the output file name.  Defaults to \"<domain>.keys\" if no -c or --console.");
			Console.WriteLine("{0,-10}  {1}", "", "Use -c or --console to output to the console.");
			Console.WriteLine();
			Console.WriteLine("Options:");
			Console.WriteLine();
			Console.WriteLine("{0,-6}  {1,-22}  {2}    ", "Short", "Long", "Type");
			Console.WriteLine("------------------------------------------------------");
			foreach (Settings.Setting setting in Settings.Definitions)
			{
				// The type column lower-cases the first letter of the value type and adds the
				// default in parentheses, e.g. String with default "x" gives "string(x)"; enum
				// defaults are lower-cased, and settings with no ValueType get an empty column.
				Console.WriteLine("-{0,-5}  --{1,-20}  {2}    ", setting.ShortName, setting.LongName, setting.ValueType == null ? "" : setting.ValueType.Name.Substring(0, 1).ToLower() + setting.ValueType.Name.Substring(1) + (setting.DefaultValue == null ? "" : "(" + (setting.ValueType.IsEnum ? setting.DefaultValue.ToString().ToLower() : setting.DefaultValue.ToString()) + ")"));
			}
		}
	}
}
