/*
 * Static helpers that check a subscription XML file against an XSD, deserialize it into a
 * Subscription, and pick the first PublishTarget whose filter accepts the local environment. The
 * methods share no state apart from the logger, so they can be called in any order. Each one
 * reports failure by returning false or null instead of throwing. Validation and parsing each open
 * the file on their own.
 */
using System;
using System.Collections.Generic;
using System.IO; 
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;  

using NLog;
using Norvomex.Updater.Models;

namespace Norvomex.Updater.Models
{
    class SubscriptionValidator
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        public static Boolean ValidateXmlByXsd(String xmlFileFullPath, String xsdFileFullPath)
        {
            Boolean result = false;

            try
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(null, xsdFileFullPath);

                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are skipped and the reader has no resolver, so it fetches no external
                // resources while validating against the loaded schema set.
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                settings.ValidationType = ValidationType.Schema;
                settings.Schemas.Add(schemaSet);

                Boolean isValid = true;
                settings.ValidationEventHandler += (sender, e) =>
                {
                    // Warnings are ignored; only errors fail validation, and every error is logged
                    // because reading goes on past the first one.
                    if (e.Severity == XmlSeverityType.Error)
                    {
                        isValid = false;
                        _Logger.Error(e.Message);
                    }
                };

                using (XmlReader reader = XmlReader.Create(xmlFileFullPath, settings))
                {
                    // Validation runs as the reader moves through the document, so reading to the
                    // end is all the loop has to do.
                    while (reader.Read())
                    {
                    }
                }

                result = isValid;
            }
            catch (Exception ex)
            {
                // A missing file, a schema that cannot be loaded, or XML that is not well-formed
                // throws and ends up here.
                result = false;
                _Logger.Error(ex);
            }

            return result;
        }

        public static Subscription ParseSubscriptionFromXml(String xmlFileFullPath)
        { 
            Subscription result = null;

            try
            { 
                // FileMode.Open needs the file to exist; any IO or deserialization failure returns
                // null, and nothing is logged.
                using (FileStream objFileStream = File.Open(xmlFileFullPath, FileMode.Open))
                {
                    XmlSerializer objXmlSerializer = new XmlSerializer(typeof(Subscription));
                    result = objXmlSerializer.Deserialize(objFileStream) as Subscription;
                } 
            }
            catch
            {
                result = null;
            }


            return result;
        }

        public static PublishTarget GetMatchedTarget(List<PublishTarget> targets,String localAppVersion,String localOSVersion,String localAppChannel,String localOSLanguage,int localOSRegion)
        {
            PublishTarget result = null;

            try
            {
                // Targets are checked in list order, so earlier ones win; a null list or a target
                // with no filter throws, and the whole lookup then returns null instead of
                // skipping that target.
                foreach (PublishTarget target in targets)
                {
                    if (target.LocalFilter.IsMatched(localAppVersion, localOSVersion, localAppChannel, localOSLanguage, localOSRegion))
                    {
                        result = target;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = null;
                _Logger.Error(ex);
            }

            return result;
        }
    }
}
