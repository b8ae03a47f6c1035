/*
 * Hooks API support into the application server: OnLoad reads an XML settings file listing
 * extension libraries and registers a type factory under "ApiProcessor", OnStart loads each listed
 * assembly by name, and OnStop removes that factory. Settings and Monitoring are static, so OnLoad
 * must run before OnStart, and every failure here is logged through Monitoring.
 * HelperJsonConverter checks identifiers and, for types marked to track modified properties,
 * records which JSON paths the caller sent and fills unsent properties from their default
 * attributes. MessagingConversationConverter round-trips two messaging types, keeping JSON keys
 * that match no property in their 'others' dictionary.
 */
using ZalriRex.ApplicationServer;
using ZalriRex.ApplicationServer.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belnolia.Api.Admin;
using Belnolia.Api.Admin.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web.Http.Validation;
using System.Xml;

namespace Belnolia.Api
{
	public class ApiAddOn : IApplicationServerAddOn
	{
		/// <summary>
		/// Set once by the static constructor from the app-domain data slot "Monitoring"; the cast
		/// yields null when the slot holds no IMonitoring, and every logging call in this file goes
		/// through this field.
		/// </summary>
		public static IMonitoring Monitoring;
		static ApiAddOn()
		{
			// Any exception while reading the slot is swallowed, so type initialization never
			// throws; Monitoring then stays null.
			try
			{
				Monitoring = AppDomain.CurrentDomain.GetData("Monitoring") as IMonitoring;
			}
			catch { }
		}

		/// <summary>
		/// Replaced on each OnLoad; OnStart reads its Libraries, so it is null until OnLoad has
		/// run.
		/// </summary>
		public static AddOnSettings Settings { get; private set; }

		public class AddOnSettings
		{
			/// <summary>
			/// Assembly names in document order; duplicates are kept, and OnStart tries to load
			/// each entry.
			/// </summary>
			public List<string> Libraries = new List<string>();

			/// <summary>
			/// A null or empty file name, or a file that fails to load or parse, gives an empty
			/// Libraries list rather than an exception; load errors are logged.
			/// </summary>
			internal AddOnSettings(string fileName)
			{
				XmlDocument doc = null;
				if(!string.IsNullOrEmpty(fileName))
				{
					try
					{
						doc = new XmlDocument();
						doc.Load(fileName);
					}
					catch (Exception ex)
					{
						Monitoring.Log(ex, "ApiAddOn");
						// Reset so the node query below is skipped after a failed load.
						doc = null;
					}
				}

				if(doc != null)
				{
					// Only library elements directly under /api/load with a non-empty name
					// attribute count; e.g. <api><load><library name="X"/></load></api> adds "X",
					// while a library element without a name is skipped silently.
					foreach(XmlNode n in doc.SelectNodes("/api/load/library"))
					{
						try
						{
							string file = n.Attributes["name"]?.Value;
							if(!string.IsNullOrEmpty(file))
							{
								Libraries.Add(file);
							}
						}
						catch (Exception ex)
						{
							Monitoring.Log(ex, "ApiAddOn");
						}
					}
				}
			}
		}

		public void OnLoad(IApplicationServer mainApplication, string[] args, string settings)
		{
			// The settings argument is taken as the path of the XML settings file.
			Settings = new AddOnSettings(settings);
			mainApplication.RegisterTypeFactory("ApiProcessor", new ApiProcessorTypeFactory());
		}

		public void OnStart(IApplicationServer mainApplication)
		{
			foreach(string s in Settings.Libraries)
			{
				try
				{
					// Each failure is logged and the remaining libraries are still tried; loaded
					// assemblies become visible to AppDomain.GetAssemblies, which
					// SwaggerController scans for versioned controller types.
					Assembly.Load(s);
					Monitoring.Log("Loaded Api extension " + s, "ApiAddOn", MonitoringLevel.Info);
				}
				catch (Exception ex)
				{
					Monitoring.Log(ex, "ApiAddOn");
				}
			}
		}

		public void OnStop(IApplicationServer mainApplication)
		{
			// Uses the same key OnLoad registered.
			mainApplication.UnregisterTypeFactory("ApiProcessor");
		}
	}

	/// <summary>
	/// On read, Identifier values must carry an Id or a Uri; other accepted types get defaults
	/// applied to properties absent from the JSON, and the list of paths present is handed to
	/// ApiHelper.AddModifiedProperties.
	/// </summary>
	public class HelperJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Written with the serializer's other converters: serializing through this one would come back here.
			var inner = JsonSerializer.Create(new JsonSerializerSettings { Converters = serializer.Converters.Where(c => !(c is HelperJsonConverter)).ToList() });
			JToken.FromObject(value, inner).WriteTo(writer);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// The whole object is buffered so it can be both converted and walked for paths; a
			// token that is not a JSON object makes JObject.Load throw.
			var jo = JObject.Load(reader);
			// ToObject is called without the serializer passed in, so the object is converted with
			// default settings rather than the caller's.
			var res = jo.ToObject(objectType);

			if(objectType == typeof(Identifier))
			{
				var i = (Identifier)res;
				// Rejected only when both are missing; e.g. {"Id":""} with no Uri throws, while
				// {"Id":"a"} passes.
				if (string.IsNullOrEmpty(i.Id) && i.Uri == null)
				{
					throw new JsonSerializationException("Incomplete identifier property", string.Empty, 0, 0, null);
				}
			}
			else if(objectType == typeof(Identifier?))
			{
				var i = (Identifier?)res;
				// For the nullable form, a missing value is treated as incomplete as well.
				if (!i.HasValue || (string.IsNullOrEmpty(i.Value.Id) && i.Value.Uri == null))
				{
					throw new JsonSerializationException("Incomplete identifier property", string.Empty, 0, 0, null);
				}
			}
			else
			{
				List<string> specifiedProperties = new List<string>();
				// Paths are Json.NET token paths and only property tokens are recorded; e.g.
				// {"A":{"B":1}} yields "A" and "A.B".
				WalkNode(jo, (data) => { specifiedProperties.Add(data.Path); });
				// Runs before AddModifiedProperties, which receives only the paths the JSON
				// actually contained; defaults filled in here are not added to that list.
				RecurseObject(res, string.Empty, specifiedProperties);
				ApiHelper.AddModifiedProperties(res, specifiedProperties);
			}
			return res;
		}

		/// <summary>
		/// Walks public properties depth-first, building dotted paths from parent; a property whose
		/// path was not sent gets its DefaultValue only when a DataMember attribute with
		/// EmitDefaultValue true is also present. E.g. at parent "Customer", unsent Name with
		/// [DefaultValue("x")] and [DataMember] becomes "x", since EmitDefaultValue defaults to
		/// true.
		/// </summary>
		public static void RecurseObject(object obj, string parent, List<string> specifiedProperties)
		{
			if(obj != null)
			{
				Type t = obj.GetType();
				if (!string.IsNullOrEmpty(parent))
				{
					parent += ".";
				}
				var ets = t.GetProperties();
				foreach(var pi in ets)
				{
					if(!specifiedProperties.Contains(parent + pi.Name))
					{
						bool emit = false;
						object value = null;
						var atts = pi.GetCustomAttributes(true);
						foreach(var att in atts)
						{
							if(att is System.ComponentModel.DefaultValueAttribute)
							{
								// For Identifier properties the default may be given either as an
								// Identifier or as a plain string, which becomes the Id.
								if(pi.PropertyType == typeof(Identifier) || pi.PropertyType == typeof(Identifier?))
								{
									var id = (att as DefaultValueAttribute).Value as Identifier?;
									if (id.HasValue)
									{
										value = id;
									}
									else
									{
										string idstr = (att as DefaultValueAttribute).Value as string;
										if (idstr != null)
										{
											value = new Identifier() { Id = (att as DefaultValueAttribute).Value as string};
										}
									}
								}
								else
								{
									value = (att as DefaultValueAttribute).Value;
								}
							}
							else if(att is DataMemberAttribute)
							{
								if((att as DataMemberAttribute).EmitDefaultValue)
								{
									emit = true;
								}
							}
						}
						if(emit && value != null && value != null)
						{
							pi.SetValue(obj, value);
						}
					}
					// Descends into every non-indexed reference-type property whether or not it
					// was sent, skipping JToken values and properties named SyncRoot; a null value
					// ends that branch at the null check on entry.
					if(!pi.PropertyType.IsValueType && pi.PropertyType != typeof(JToken) && pi.Name != "SyncRoot" && pi.GetIndexParameters().Length == 0)
					{
						RecurseObject(pi.GetValue(obj), parent + pi.Name, specifiedProperties);
					}
				}
			}
		}

		/// <summary>
		/// Visits every JProperty depth-first, each parent before its children, passing through
		/// arrays without reporting the array elements themselves.
		/// </summary>
		public static void WalkNode(JToken node, Action<JProperty> action)
		{
			if (node.Type == JTokenType.Object)
			{
				foreach (JProperty child in node.Children<JProperty>())
				{
					action(child);
					WalkNode(child.Value, action);
				}
			}
			else if (node.Type == JTokenType.Array)
			{
				foreach (JToken child in node.Children())
				{
					WalkNode(child, action);
				}
			}
		}

		public override bool CanConvert(Type objectType)
		{
			// Identifier and Identifier? are accepted regardless of the attribute; any other type
			// needs TrackModifiedPropertiesAttribute with Track true.
			var att = objectType.GetCustomAttributes(typeof(TrackModifiedPropertiesAttribute), true).FirstOrDefault() as TrackModifiedPropertiesAttribute;
			if ((att == null || att.Track == false) && objectType != typeof(Identifier) && objectType != typeof(Identifier?))
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Keys matching a writable property are deserialized with the caller's serializer; the rest go
	/// into the 'others' dictionary, and writing flattens that dictionary back into the same JSON
	/// object.
	/// </summary>
	public class MessagingConversationConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
			=> objectType == typeof(Api.Models.Messaging.MessagingConversationCustomer) ||
			   objectType == typeof(Api.Models.Messaging.MessagingConversationContext) ;

		public override object ReadJson(
			JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var jo = JObject.Load(reader);

			// Create instance of the target type
			var instance = Activator.CreateInstance(objectType)
				?? throw new JsonSerializationException($"Cannot create instance of {objectType}");

			// Find the 'others' dictionary property
			var othersProp = objectType.GetProperty("others");
			var others = othersProp?.GetValue(instance) as IDictionary<string, object>;
			// A null dictionary is replaced by a new one; when the type has no 'others' property,
			// unknown keys are dropped.
			if (othersProp != null && others == null)
			{
				others = new System.Collections.Generic.Dictionary<string, object>();
				othersProp.SetValue(instance, others);
			}

			// Get all writable property names and keys from JSON
			var props = objectType.GetProperties()
				.Where(p => p.CanWrite && p.Name != "others")
				.ToDictionary(p => p.Name, p => p);

			foreach (var property in jo.Properties())
			{
				// Matching uses the CLR property name exactly and case-sensitively; e.g. a key
				// "name" would not match a property Name and would land in others.
				if (props.TryGetValue(property.Name, out var prop))
				{
					// Deserialize known property
					var value = property.Value.ToObject(prop.PropertyType, serializer);
					prop.SetValue(instance, value);
				}
				else if (others != null)
				{
					// Put unknown value in 'others'
					others[property.Name] = ExtractValue(property.Value);
				}
			}

			return instance;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var jo = new JObject();

			var type = value.GetType();
			var othersProp = type.GetProperty("others");
			var others = othersProp?.GetValue(value) as IDictionary<string, object>;

			// Write all properties except 'others'
			foreach (var prop in type.GetProperties())
			{
				if (prop.Name == "others" || !prop.CanRead)
					continue;

				var propValue = prop.GetValue(value);
				// Values are written under their CLR names with the caller's serializer, and nulls
				// are written explicitly.
				jo.Add(prop.Name, propValue == null ? JValue.CreateNull() : JToken.FromObject(propValue, serializer));
			}

			// Write dictionary back into main object
			if (others != null)
			{
				foreach (var kvp in others)
				{
					// Written after the properties through the indexer, so an 'others' key equal
					// to a property name replaces that property's value in the output.
					jo[kvp.Key] = kvp.Value == null ? JValue.CreateNull() : JToken.FromObject(kvp.Value, serializer);
				}
			}

			jo.WriteTo(writer);
		}

		/// <summary>
		/// Converts a JSON token to plain CLR values: integers as long, floats as double, and
		/// arrays and objects as List&lt;object&gt; and Dictionary&lt;string, object&gt; whose
		/// inner values are left to Json.NET's default handling rather than this method.
		/// </summary>
		private object ExtractValue(JToken token)
		{
			if (token == null || token.Type == JTokenType.Null)
				return null;

			switch (token.Type)
			{
				case JTokenType.String:
					return token.Value<string>();
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Date:
					return token.Value<DateTime>();
				case JTokenType.Array:
					return token.ToObject<List<object>>();
				case JTokenType.Object:
					return token.ToObject<Dictionary<string, object>>();
				default:
					// Any other token kind, such as Guid, Uri or TimeSpan, is kept as its text.
					return token.ToString();
			}
		}
	}
}
