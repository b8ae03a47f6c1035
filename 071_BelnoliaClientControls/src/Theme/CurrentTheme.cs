/*
 * Saves, restores and edits theme values held in private static fields of the Dimensions, Options
 * and Brushes classes, reaching them by reflection. Serialize builds a Theme document with one
 * element per class and one child per field, each wrapping XmlSerializer output. Deserialize walks
 * the same shape, finds each class from its element name and writes the values back into the
 * fields. Field names lose their first two characters to form element and brush names, so all four
 * public members depend on the m_ prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace Belnolia.Client.Controls.Theme
{
    public static class CurrentTheme
    {
        /// <summary>
        /// Last dictionary built by the BrushesList getter; null until that getter runs, and
        /// SetBrush keeps it in step afterwards.
        /// </summary>
        static IDictionary<string, Brush> m_BrushesList = null;
        /// <summary>
        /// Cache of serializers, because the framework does not reuse an XmlSerializer built with
        /// extra types and each construction generates new code.
        /// </summary>
        static readonly Dictionary<string, XmlSerializer> m_Serializers = new Dictionary<string, XmlSerializer>();

        static XmlSerializer GetSerializer(Type type, Type[] extra)
        {
            // Key is the assembly-qualified names joined by "|", so a double field gets one entry
            // with no extra types and another with the five brush-related types.
            string key = type.AssemblyQualifiedName;
            if (extra != null)
                foreach (var t in extra) key += "|" + t.AssemblyQualifiedName;
            lock (m_Serializers)
            {
                XmlSerializer xs;
                if (!m_Serializers.TryGetValue(key, out xs))
                {
                    xs = new XmlSerializer(type, extra);
                    m_Serializers[key] = xs;
                }
                return xs;
            }
        }
        
        #region Serialization

        public static XmlDocument Serialize()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, "yes");
            doc.AppendChild(dec);
            XmlNode root = doc.CreateElement("Theme");
            doc.AppendChild(root);
            Serialize(typeof(Dimensions), root);
            Serialize(typeof(Options), root);
            // Brush fields may hold derived brush types and transforms, so those types are
            // declared to the serializer; the other sections pass none.
            Serialize(typeof(Brushes), root, new Type[] { typeof(Brush), typeof(SolidColorBrush), typeof(LinearGradientBrush), typeof(RadialGradientBrush), typeof(MatrixTransform) });
            return doc;
        }

        static void Serialize(Type type, XmlNode node, Type[] extra = null)
        {
            try
            {
                // Section element is appended before its fields, so a failure part way leaves the
                // fields written so far in place.
                XmlNode subNode = node.OwnerDocument.CreateElement(type.Name);
                node.AppendChild(subNode);

                foreach (var fld in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                {
                    var value = fld.GetValue(null);
                    // Fields with these two names are skipped so that only theme values are
                    // written.
                    if (fld.Name != "StaticPropertyChanged" && fld.Name != "NotifyStaticPropertyChanged")
                    {
                        XmlSerializer xs = GetSerializer(fld.FieldType, extra);
                        using (var xw = new StringWriter())
                        {
                            // The using covers only the Serialize call, so the writer is disposed
                            // and flushed before the string is read.
                            using(var writer = XmlWriter.Create(xw))
                            xs.Serialize(writer, value);
                            var doc = new XmlDocument();
                            // Reparsed and imported because a node must be imported into an
                            // XmlDocument before it can be added there.
                            doc.LoadXml(xw.ToString());
                            // Element name drops the first two characters, e.g.
                            // m_BelnoliaButtonWidth becomes BelnoliaButtonWidth.
                            var pn = node.OwnerDocument.CreateElement(fld.Name.Substring(2));
                            var impnode = node.OwnerDocument.ImportNode(doc.DocumentElement, true);
                            pn.AppendChild(impnode);
                            subNode.AppendChild(pn);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure ends this section only; the caller still writes the other sections.
                Trace.WriteLine(ex.ToString());
            }
        }

        public static void Deserialize(XmlDocument doc)
        {
            if (doc != null)
            {
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    Deserialize(node);
                }
                // Raised once after all sections so listeners rebuild the brush list from the new
                // values.
                NotifyStaticPropertyChanged("BrushesList");
            }
        }

        static void Deserialize(XmlNode nde)
        {
            try
            {
                // Case-insensitive lookup; an element naming no type here yields null, and the
                // exception from GetFields lands in the outer catch, skipping that section only.
                var type = Type.GetType(typeof(CurrentTheme).Namespace + "." + nde.Name, false, true);
                var brushes = (nde.Name == "Brushes");
                foreach (var fld in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                {
                    if (fld.Name != "StaticPropertyChanged" && fld.Name != "NotifyStaticPropertyChanged")
                    {
                        // The same five extra types for every section, so these serializers are
                        // cached apart from those Serialize creates for Dimensions and Options.
                        XmlSerializer xs = GetSerializer(fld.FieldType, new Type[] { typeof(Brush), typeof(SolidColorBrush), typeof(LinearGradientBrush), typeof(RadialGradientBrush), typeof(MatrixTransform) });
                        // If no child element matches the field name without its prefix, the field
                        // keeps its current value.
                        XmlNode rootNode = nde.SelectSingleNode(fld.Name.Substring(2));
                        if (rootNode != null)
                        {
                            // FirstChild is the serializer's element that Serialize placed inside
                            // the field element.
                            using (XmlNodeReader reader = new XmlNodeReader(rootNode.FirstChild))
                            {
                                try
                                {
                                    var v = xs.Deserialize(reader);
                                    fld.SetValue(null, v);
                                    // Only Brushes fields raise a per-field notification;
                                    // Dimensions and Options values change silently.
                                    if(brushes) Brushes.NotifyStaticPropertyChanged(fld.Name.Substring(2));
                                }
                                catch (Exception exc)
                                {
                                    // A value that fails to deserialize is traced and skipped, and
                                    // the remaining fields still load.
                                    Trace.WriteLine(exc.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        #endregion Serialization

        public static IDictionary<string, Brush> BrushesList
        {
            get
            {
                // A new dictionary on every read, so it reflects the current field values.
                Dictionary<string, Brush> dico = new Dictionary<string, Brush>();
                try
                {
                    var type = Type.GetType(typeof(CurrentTheme).Namespace + ".Brushes", false, true);
                    foreach (var fld in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                    {
                        var v = fld.GetValue(null) as Brush;
                        // Null fields and fields that are not a Brush are left out; keys lose
                        // their first two characters.
                        if (v != null) dico.Add(fld.Name.Substring(2), v);
                    }
                }catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
                m_BrushesList = dico;
                return m_BrushesList;
            }
        }

        public static void SetBrush(string name, Brush value)
        {
            var type = Type.GetType(typeof(CurrentTheme).Namespace + ".Brushes", false, true);
            foreach (var fld in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
            {
                // Exact, case-sensitive match on the prefixed field name; an unknown name changes
                // nothing.
                if (fld.Name.Equals("m_" + name))
                {
                    fld.SetValue(null, value);
                    Brushes.NotifyStaticPropertyChanged(name);
                    if (m_BrushesList != null)
                        m_BrushesList[name] = value;
                    break;
                }
            }

        }

        /// <summary>
        /// Restores defaults by rerunning each Init; Dimensions.Init and Options.Init raise no
        /// change notification.
        /// </summary>
        public static void Reset()
        {
            Dimensions.Init();
            Options.Init();
            Brushes.Init();
        }

        #region StaticNotifyPropertyChangedEvent

        /// <summary>
        /// Raised when a static property is changed on a type.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Notifies listeners that a static property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        public static void NotifyStaticPropertyChanged(string propertyName)
        {
            // Sender is null because the changed property is static.
            if (StaticPropertyChanged != null)
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion StaticNotifyPropertyChangedEvent

    }
}
