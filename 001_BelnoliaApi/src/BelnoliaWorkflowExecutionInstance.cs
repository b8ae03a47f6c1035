using Belnolia.Api.Models;
using System;
using System.Activities;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Belnolia.Api
{
	/// <summary>
	/// Defines a workflow execution instance that can be invoked on demande with parameters.
	/// </summary>
	/// <remarks>The instance could run multiple parameters</remarks>
	public class BelnoliaWorkflowExecutionInstance : MarshalByRefObject
	{
		/// <summary>
		/// Executes the workflow for a giver manifest, workflow event and parameters
		/// </summary>
		/// <param name="manifest">The workflow manifest</param>
		/// <param name="workflow">The workflow event code</param>
		/// <param name="parameters">The workflow parameters based on the workflow event</param>
		/// <returns></returns>
		public IDictionary<string, object> Execute(WorkflowManifest manifest, string workflow, params object[] parameters)
		{
			// Uses the same dot-to-underscore, case-insensitive mapping as the manifest, and an
			// unknown event name throws. Only the first handler registered for the event runs.
			WorkflowEventCodes EventCode = (WorkflowEventCodes)Enum.Parse(typeof(WorkflowEventCodes), workflow.Replace('.', '_'), true);
			WorkflowHandler handler = manifest.Handlers.FirstOrDefault(h => h.EventCode == EventCode);
			// If no handler found, then ignore execution
			if (handler == null)
			{
				// Callers get null, not an empty dictionary, when the manifest has no handler for
				// this event.
				return null;
			}
			Activity activity = null;
			IDictionary<string, object> inputs = new Dictionary<string, object>(5);
			if (handler.ExecutionMode == WorkflowExecutionModes.XamlSource)
			{
				activity = ActivityXamlServices.Load(Path.Combine(manifest.Path, handler.Target));
			}
			else if (handler.ExecutionMode == WorkflowExecutionModes.Compiled)
			{
                try
                {
                    // The target is a type name resolved by Type.GetType. The constructor taking
                    // the manifest parameters is tried first, and any failure falls back to the
                    // parameterless one.
                    activity = Activator.CreateInstance(System.Type.GetType(handler.Target), new object[] { manifest.Parameters }) as Activity;
                }
                catch
                {
                    activity = Activator.CreateInstance(System.Type.GetType(handler.Target)) as Activity;
                }
			}
			
			// Inject parameters by guess, types need be unique amongst parameters inside a workflow
			foreach (var prop in activity.GetType().GetProperties())
			{
				// Only InArgument and InOutArgument properties are filled. OutArgument results
				// come back only from Invoke.
				if (prop.PropertyType.IsConstructedGenericType)
				{
					// Support InArgument and InOutArgument
					if (prop.PropertyType.GetGenericTypeDefinition().FullName == typeof(InOutArgument<>).FullName
						|| prop.PropertyType.GetGenericTypeDefinition().FullName == typeof(InArgument<>).FullName)
					{
						// Find a suitable parameter type for this property
						var paramTypes = prop.PropertyType.GetGenericArguments();
						for (int i = 0; i < paramTypes.Length; i++ )
						{
						    Type ArgType = paramTypes[i];
						    // The first parameter that is an instance of the argument type wins,
						    // and null parameters never match. Two parameters of one type cannot
						    // both be routed.
						    var parameter = parameters.FirstOrDefault(p => ArgType.IsInstanceOfType(p));
						    // Invoke the setter
						    if (parameter != null)
						    {
							    inputs.Add(prop.Name, parameter);
						    }
					    }
					}
				}
			}

			// Finally: Invoke activity
			return WorkflowInvoker.Invoke(activity, inputs);
		}
	}
}
