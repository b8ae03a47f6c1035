using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace Belnolia.Api
{
	/// <summary>
	/// Defines how the workflow handler is executed.
	/// </summary>
	public enum WorkflowExecutionModes
	{
		/// <summary>
		/// The behaviour is defined by WorkflowManifest.
		/// </summary>
		Default = 0,
		/// <summary>
		/// The handler is a compiled assembly.
		/// </summary>
		Compiled = 1,
		/// <summary>
		/// The handler is a loose xaml file.
		/// </summary>
		XamlSource = 2,
		/// <summary>
		/// The handler is a text workflow. (Not implemented by default here)
		/// </summary>
		Code = 3,
	}

	/// <summary>
	/// Defines a workflow handler data structure.
	/// </summary>
	[Serializable]
	public class WorkflowHandler
	{
		/// <summary>
		/// The event for which this handler is created.
		/// </summary>
		public WorkflowEventCodes EventCode { get; private set; }

		/// <summary>
		/// The execution mode to use whith this handler.
		/// </summary>
		public WorkflowExecutionModes ExecutionMode { get; private set; }

		/// <summary>
		/// The workflow path.
		/// </summary>
		public string Target { get; private set; }

		/// <summary>
		/// Initializes a new instance of the WorkflowHandler class.
		/// </summary>
		/// <param name="eventCode"></param>
		/// <param name="executionMode"></param>
		/// <param name="target"></param>
		public WorkflowHandler(WorkflowEventCodes eventCode, WorkflowExecutionModes executionMode, string target)
		{
			this.EventCode = eventCode;
			this.ExecutionMode = executionMode;
			this.Target = target;
		}
	}

	/// <summary>
	/// Defines a workflow as described by its manifest file.
	/// </summary>
	[Serializable]
	public class WorkflowManifest
	{
		/// <summary>
		/// The ID of the workflow
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// The full path
		/// </summary>
		public string Path { get; protected set; }

		/// <summary>
		/// The name of the workflow
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// The editor declared by the manifest, if any.
		/// </summary>
		public string Editor { get; protected set; }

		/// <summary>
		/// The list of handlers that need be invoked by the work flow.
		/// </summary>
		public IEnumerable<WorkflowHandler> Handlers { get; private set; }

        /// <summary>
        /// Holds the manifest parameters keyed by id. A repeated id keeps every value, so Get
        /// returns them joined with commas.
        /// </summary>
        public NameValueCollection Parameters { get; private set; }

        /// <summary>
        /// Initializes a new instance of the WorkflowManifest class.
        /// </summary>
        /// <param name="fileName"></param>
        public WorkflowManifest(string fileName)
		{
			// Initialize the path for this workflow
			this.Path = System.IO.Path.GetDirectoryName(fileName);
			// Load the Xml document
			XmlDocument doc = new XmlDocument();
			// Load throws on a missing or malformed file, and nothing here catches it, so a bad
			// manifest fails the whole constructor.
			doc.Load(fileName);
			// The Xml document need contain the workflow element
			XmlNode node = doc.SelectSingleNode("/workflow");
			if (node == null)
			{
				throw new InvalidOperationException();
			}
			// The workflow element need contain an identifier
			if (node.Attributes["id"] == null)
			{
				throw new InvalidCastException("Missing manifest id");
			}
			// Guid.Parse throws FormatException when the id is not a valid GUID.
			this.Id = Guid.Parse(node.Attributes["id"].Value);
			// If a name attribute is present, the use it, otherwise use the name of the directory that contain this current file.
			if (node.Attributes["name"] != null)
			{
				this.Name = node.Attributes["name"].Value;
			}
			else
			{
				// Falls back to the last directory segment, so a manifest in "flows/Dialer" gets
				// the name "Dialer".
				this.Name = this.Path.Substring(this.Path.LastIndexOfAny(new[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar }) + 1);
			}

			if (node.Attributes["editor"] != null)
			{
				this.Editor = node.Attributes["editor"].Value;
			}

			// Build the worflow handler list
			List<WorkflowHandler> handlers = new List<WorkflowHandler>(10);
			// Every handler needs "for", "type" and "source" attributes. A missing attribute or an
			// unknown enum name throws, so one bad handler fails the whole manifest. Dots in "for"
			// become underscores and matching ignores case, so "a.b" parses as a_b.
			foreach (XmlNode eventDescriptor in node.SelectNodes("./handler"))
			{
				// For each event, build a worflow handler object
				handlers.Add(
					new WorkflowHandler(
						(WorkflowEventCodes)Enum.Parse(typeof(WorkflowEventCodes), eventDescriptor.Attributes["for"].Value.Replace('.', '_'), true),
						(WorkflowExecutionModes)Enum.Parse(typeof(WorkflowExecutionModes), eventDescriptor.Attributes["type"].Value, true),
						eventDescriptor.Attributes["source"].Value));
			}

            // Process parameters
            Parameters = new NameValueCollection();
            foreach (XmlNode param in node.SelectNodes("./parameters/parameter"))
            {
                // A parameter without an id throws inside this block and is dropped silently,
                // while the rest still load.
                try
                {
                    if (param.Attributes["value"] != null)
                    {
                        Parameters.Add(param.Attributes["id"].Value, param.Attributes["value"].Value);
                    }
                    else
                    {
                        // With no value attribute, the inner markup is stored as raw text, child
                        // elements included.
                        Parameters.Add(param.Attributes["id"].Value, param.InnerXml);
                    }
                }
                catch { }
            }
			// Save the manifest
			this.Handlers = handlers;
        }
    }
}
