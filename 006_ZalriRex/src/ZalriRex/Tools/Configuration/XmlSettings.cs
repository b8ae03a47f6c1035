/*
 * Fills an object's properties from the child elements of an XML node by reflection. Each
 * element's local name picks a property, ignoring case and including non-public ones. The inner
 * text is converted by trying, in turn, plain string assignment, a case-insensitive enum parse,
 * Convert.ChangeType, a constructor taking one string, and finally adding the text to an IList
 * property, which is created through its parameterless constructor when null. Each failure is
 * written to debug output and skipped.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Diagnostics;

namespace ZalriRex.Tools.Configuration
{
	public static class XmlSettings
	{
		public static object AssignSettings(XmlNode node)
		{
			object result = null;

			try
			{
				// Skipping one frame makes frame 0 the caller, so the type is the caller's
				// namespace plus the element name. Example: a caller in A.B and element Server
				// give A.B.Server, matched ignoring case. An unknown type makes CreateInstance
				// throw, and the result stays null.
				StackTrace stTrace = new StackTrace(1, false);
				string assemblyName = stTrace.GetFrame(0).GetMethod().ReflectedType.Namespace + "." + node.LocalName;
				result = Activator.CreateInstance(Type.GetType(assemblyName, false, true));
				if (result != null)
					AssignSettings(node, result);
			}
			catch (Exception exc)
			{
				Debug.WriteLine(exc.ToString(), "XmlSettings");
			}

			return result;
		}

        public static void AssignSettings(XmlNode node, object target)
        {
            Type type = target.GetType();
            foreach (XmlNode child in node.ChildNodes)
            {
                PropertyInfo pri;
                pri = type.GetProperty(child.LocalName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pri == null)
                {
                    Debug.WriteLine("No parameter named " + child.LocalName, "XmlSettings");
                    continue;
                }

				// unresolved turns true once a step has produced a value, and the later steps are
				// then skipped.
				bool unresolved = false;
				object converted = null;

                #region Attempt Conversion Directly or by an associated enum.
                // True for string and object properties, which take the text as it is.
                if (pri.PropertyType.IsAssignableFrom(typeof(String)))
				{
					converted = child.InnerText;
					unresolved = true;
				}
				else if (pri.PropertyType.IsEnum)
				{
					// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfsystemenumclassparsetopic.asp
					try
					{
						converted = Enum.Parse(pri.PropertyType, child.InnerText, true);
						unresolved = true;
					}
					catch
					{
					}
				}
				else
				{
					try
					{
						converted = Convert.ChangeType(child.InnerText, pri.PropertyType);
						unresolved = true;
					}
					catch
					{
					}
				}
                #endregion
                #region Attempt Constructor Conversion
                if (!unresolved)
				{
					ConstructorInfo ci = pri.PropertyType.GetConstructor(new Type[] { typeof(string) });
					if (ci != null)
					{
						try
						{
							converted = ci.Invoke(new object[] { child.InnerText });
							unresolved = true;
						}
						catch
						{
						}
					}
                }
                #endregion
                #region Attempt Container Conversion
                if (!unresolved)
				{
				    // Each repeated element adds its text to the list in place, so two Item
				    // elements yield two entries, and no value is assigned afterwards.
				    if (typeof(IList).IsAssignableFrom(pri.PropertyType))
					{
						IList container = (IList)pri.GetValue(target, null);
						if (container == null)
						{
							ConstructorInfo ci = pri.PropertyType.GetConstructor(Type.EmptyTypes);
							if (ci != null)
							{
								try
								{
									container = (IList)ci.Invoke(new object[0]);
									pri.SetValue(target, container, null);
								}
								catch
								{
								}
							}
						}
						if (container != null)
						{
							container.Add(child.InnerText);
							unresolved = true;
						}
					}

                    #region Debugging message when no container is available nor conversion is possible
                    if (!unresolved)
					{
						Debug.WriteLine("No parameter type conversion to " + pri.PropertyType.FullName, "XmlSettings");
					}
                    #endregion
				}
                #endregion
				else
				{
					try
					{
						// Reached only when an earlier step produced a value; a property without a
						// usable setter or a value of the wrong type is logged.
						pri.SetValue(target, converted, null);
					}
					catch (Exception exc)
					{
						Debug.WriteLine(exc.ToString(), "XmlSettings");
					}
				}
			}
		}
	}
}
