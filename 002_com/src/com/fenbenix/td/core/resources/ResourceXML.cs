/*
 * Loads a resource of type T by deserializing an XML text asset with XmlSerializer and storing the
 * result in ResourceData. LoadResource reads from Unity's Resources folder, while the
 * ExternalLoadResource coroutine downloads from a URL and falls back to LoadResource when the URL
 * is empty or the download reports an error. Both paths set IsLoading while working, then set
 * IsLoaded and raise the loaded event. SaveResource writes ResourceData back out as indented XML.
 */
using System;
using System.Collections;
using System.Xml;
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;

namespace com.fenbenix.td.core.resources
{
    public class ResourceXML<T> : Resource
    {
        public ResourceXML(string name, ResourceTypes type) : base(name, type)
        {

        }

        protected override String ResourcePath()
        {
            return "TextResources/XML/";
        }
        protected override String ResourceExtention()
        {
            return ".xml";
        }

        public override bool LoadResource()
        {
            IsLoading = true;

            string resourcePath = ResourcePath() + resourceName;
            bool result = false;
            // OpenXmlFileForRead returns null when no asset exists; DeserializeData then returns
            // false.
            using (XmlTextReader xmlReader = OpenXmlFileForRead(resourcePath))
            {
                result = DeserializeData(xmlReader);
            }
            
            // IsLoaded is set and the event raised whatever result holds, so listeners must check
            // ResourceData themselves.
            IsLoading = false;
            IsLoaded = true;
            RaiseResourceLoaded();
            return result;
        }

        private bool DeserializeData(XmlTextReader xmlReader)
        {
            Logger.LogInfo("Deserializing " + resourceName);
            
            T resData = default( T );

            XmlSerializer serializer = SerializeUtility.GetSerializer(typeof(T));

            if (xmlReader != null)
            {
                // Clearing the resolver stops any external DTD or entity that the document
                // references from being fetched.
                xmlReader.XmlResolver = null;
                resData = (T)serializer.Deserialize(xmlReader);
            }
            else
            {
                Logger.LogWarning("Nothin to deserialize");
                return false;
            }

            // ResourceData is only replaced after a successful deserialize, so a missing reader
            // leaves the previous data in place.
            ResourceData = resData;

            return true;
        }

        public override IEnumerator ExternalLoadResource(string url)
        {
            IsLoading = true;

            if (String.IsNullOrEmpty(url) == false)
            {
                // The name is appended with no separator or extension, so a base of "base/" and a
                // name of "units" requests "base/units".
                url += resourceName;
                Logger.LogInfo("Loading external resource: " + url);
                WWW loader = new WWW(url);
                // Yielding the WWW suspends the coroutine until the download finishes.
                yield return loader;

                if (String.IsNullOrEmpty(loader.error))
                {
                    string Data = loader.text;

                    using (XmlTextReader xmlReader = new XmlTextReader(new StringReader(Data)))
                    {
                        DeserializeData(xmlReader);
                    }

                    IsLoading = false;
                    IsLoaded = true;
                    RaiseResourceLoaded();
                }
                else
                {
                    Logger.LogWarning("ExternalLoadResource (" + resourceName + "): " + loader.error);
                    // The local load sets the flags and raises the event itself, so this branch
                    // does not repeat them.
                    LoadResource();
                }

                loader.Dispose();
            }
            else
            {
                LoadResource();
            }
            
            yield break;
        }

        public void SaveResource()
        {
            XmlTextWriter writer = null;

            string resourcePath = ResourcePath() + resourceName + ResourceExtention();
            resourcePath = "Assets/Resources/TextResources/XML/" + resourceName + ".xml";

            writer = OpenXmlFileForWrite(resourcePath);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 4;

            XmlSerializer serializer = new XmlSerializer(typeof(T));

            Logger.LogInfo("Serializing resource file " + resourcePath);

            if (writer != null)
            {
                serializer.Serialize(writer, ResourceData);
            }
            else
            {
                Logger.LogInfo("can't serialize");
            }

            writer.Close();
        }

        protected XmlTextWriter OpenXmlFileForWrite(String filename)
        {
            // FileMode.Create truncates any existing file at this path.
            FileStream stream = new FileStream(filename, FileMode.Create);
            // Encoding.Unicode makes the saved file UTF-16.
            return new XmlTextWriter(stream, Encoding.Unicode);
        }

        protected XmlTextReader OpenXmlFileForRead(String filename)
        {
            // Resources.Load takes a path relative to a Resources folder with no extension, which
            // is why no extension is appended here.
            TextAsset confText = (TextAsset)Resources.Load(filename);
            if (confText != null)
            {
                StringReader reader = new StringReader(XMLMapLoader.GetTextWithoutBOM(confText));
                XmlTextReader out_value = new XmlTextReader(reader);
                confText = null;
                return out_value;
            }
            return null;
        }

        static void Serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            Logger.LogInfo("Unknown Node: " + e.Name + " entry:" + e.Text);
        }

        static void Serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            Logger.LogInfo("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
        }
    }
}
