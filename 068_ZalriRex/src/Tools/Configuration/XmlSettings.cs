using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Diagnostics;

namespace ZalriRex.Tools.Configuration
{
	/// <summary>
	/// This class parses xml configuration files and assigns the subnodes to Properties of c# objects.
	/// 
	/// Each xml node correspondes to a previously defined class.  The xml name can be nested to reference
	/// c# classes contained within it.  But can not reference fully qualified assembly names:
	/// <code>
	/// <CallLog>
	///		<Interval>10000</Interval>
	/// </CallLog>
	/// </code>
	/// This will create a new object of type CallLog and assign the value 10000 to the Interval property
	/// using the default constructor and then set the Property Interval.  The class CallLog must have a default
	/// constructor as well as a public property defined as Interval.  Both will be accessed via reflection.
	/// 
	/// The method signatures are:
	/// public static object AssignSettings(Xmlnode node)
	/// or
	/// public static void AssignSettings(Xmlnode node, object target)
	/// </summary>
	public static class XmlSettings
	{
		/// <summary>
		/// Will create a new object instance of the type named by this xml node.  Uses the namespace of the caller
		/// as the prefix for the xml node name and uses reflection to create the object instance.
		/// </summary>
		/// <param name="node">The node that specifies an object type and holds the values in its child nodes</param>
		/// <returns>The new object instance or null</returns>
		/// <example>
		/// <UserManager>
		///		<CallLog>
		///			<Interval>10000</Interval>
		///			<LogFile>Calls.log</LogFile>
		///		</CallLog>
		/// </UserManager>
		/// This would create a new object called UserManager with a new object CallLog attached with Interval assigned 10000 and LogFile with the default value set Calls.log
		/// Class objects are UserManager, CallLog with properties Interval and LogFile.
		/// </example>
		public static object AssignSettings(XmlNode node)
		{
			object root = null;
			try
			{
				// Frame 0 of a trace that skips one frame is the caller, so the type name is the
				// caller's namespace plus the element name, matched ignoring case. With
				// throwOnError false an unknown name gives a null type, CreateInstance then
				// throws, and the catch turns any failure into a null return.
				root = Activator.CreateInstance(Type.GetType(new StackTrace(1).GetFrame(0).GetMethod().ReflectedType.Namespace  + "." + node.LocalName, false, true));
				if (root != null)
				{
					// Only reached when the type has a public default constructor.
					AssignSettings(node, root);
				}
			}
			catch (Exception e)
			{
			}
			return root;
		}

		/// <summary>
		/// This method assigns the inner text of each xml node contained in the parent to the property of the
		/// target with the same name, converting the text to the property type where possible.
		/// </summary>
		/// <param name="node">The node whose child nodes hold the property values</param>
		/// <param name="target">The target object whose properties are assigned</param>
		/// <example>
		/// <UserManager>
		///		<CallLog>
		///			<Interval>10000</Interval>
		///			<LogFile>Calls.log</LogFile>
		///		</CallLog>
		///		<FrameDataSource>true</FrameDataSource>
		/// </UserManager>
		/// This would create a new UserManager instance of type ZalriRex.Api.UserManager and assign a new CallLog type with the inner values for Interval
		/// and LogFile and then create a new FrameDataSource value of true inside UserManager.  Class type objects are
		/// ZalriRex.Api.UserManager, ZalriRex.Api.CallLog, ZalriRex.Api.FrameDataSource
		/// </example>
		public static void AssignSettings(XmlNode node, object target)
		{
			// A null target throws here; nothing in this method catches it.
			Type objecttype = target.GetType();
			// ChildNodes also holds text and comment nodes; their names such as "#text" normally
			// match no property and are skipped.
			foreach (XmlNode child in node.ChildNodes)
			{
				//This will allow for private properties because we pass it an instance
				PropertyInfo property = objecttype.GetProperty(child.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
				if (property != null)
				{
					bool hasvalue = false;
					object value = null;

					//See if the property is a string and just do an assign no parsing
					if (property.PropertyType.IsAssignableFrom(typeof(String)))
					{
						value = child.InnerText;
						hasvalue = true;
					}
					else if (property.PropertyType.IsEnum)
					{
						try
						{
							// Parsing ignores case and accepts a comma-separated list of names as
							// well as a numeric value.
							value = Enum.Parse(property.PropertyType, child.InnerText, true);
							hasvalue = true;
						}
						catch
						{
						}
					}
					else
					{
						//Try to convert it
						try
						{
							// ChangeType uses the current culture, so "10000" becomes an int 10000
							// for an int property, and decimal text depends on the culture's
							// separator.
							value = Convert.ChangeType(child.InnerText, property.PropertyType);
							hasvalue = true;
						}
						catch
						{
						}
					}

					//Try to convert using a constructor
					if (!hasvalue)
					{
						// A type with a single string constructor can still be built when the
						// conversions above fail.
						ConstructorInfo constructor = property.PropertyType.GetConstructor(new Type[] { typeof(String) });
						if (constructor != null)
						{
							try
							{
								value = constructor.Invoke(new object[] { child.InnerText });
								hasvalue = true;
							}
							catch
							{
							}
						}
					}

					//This might be a collection so we need to figure out how to fill it
					if (!hasvalue)
					{
						if (typeof(IList).IsAssignableFrom(property.PropertyType))
						{
							IList ilist = (IList)property.GetValue(target, null);
							if (ilist == null)
							{
								ConstructorInfo constructor = property.PropertyType.GetConstructor(Type.EmptyTypes);
								if (constructor != null)
								{
									try
									{
										ilist = (IList)constructor.Invoke(new object[] { });
										property.SetValue(target, ilist, null);
									}
									catch
									{
									}
								}
							}

							// When this branch runs, the value is added as an item rather than
							// replacing the property.
							if (ilist != null)
							{
								ilist.Add(child.InnerText);
								hasvalue = true;
							}
						}

						//continue to the next node this was a list and we assigned it already
						if (hasvalue)
							continue;
					}
					else
					{
						try
						{
							// Each converted value is assigned individually; a failing setter
							// leaves that property unchanged and the loop continues with the next
							// element.
							property.SetValue(target, value, null);
						}
						catch (Exception e)
						{
						}
					}
				}
			}
		}
	}
}
