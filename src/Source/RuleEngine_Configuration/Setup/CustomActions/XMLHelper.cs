using System;
using System.Xml;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend
{
    /// <summary>
    /// Both helpers catch every exception and report failure through the return value and the log,
    /// never by throwing.
    /// </summary>
    public static class XMLHelper
    {
        #region Static methods
        /// <summary>
        /// Sets an XML attribute value at the given XPath and creates the
        /// attribute if it is missing.
        /// </summary>
        /// <param name="xPath">XPath pointing to a specifc node.</param>
        /// <returns>Success Yes/No</returns>
        internal static bool SetAttribute(XmlDocument xDoc, string xPath, string AttributeName, string AttributeValue)
        {
            try
            {
                if (xDoc == null)
                {
                    Log.WriteLine("SetAtttribute: xDoc == null" + xPath, Severity.Error);
                    return false;
                }

                // Get node from xPath
                XmlNode nodeConfig = xDoc.SelectSingleNode(xPath);
                // SelectSingleNode uses only the first match. An invalid XPath throws and is
                // caught, returning false.
                if (nodeConfig == null)
                {
                    Log.WriteLine("SetAtttribute: Node not found: " + xPath, Severity.Error);
                    return false;
                }

                // Create Attribute if not present
                if (nodeConfig.Attributes[AttributeName] == null)
                {
                    Log.WriteLine("SetAtttribute: Attribute '" + AttributeName +
                        "' does not exist, so I will create it" + xPath, Severity.Information);

                    // The attribute is appended empty and then filled in below. The change is only
                    // in memory until the caller saves xDoc.
                    nodeConfig.Attributes.Append(xDoc.CreateAttribute(AttributeName));
                }

                // Write value to Attribute
                nodeConfig.Attributes[AttributeName].Value = AttributeValue;

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine("SetAtttribute: Exception: " + ex.Message, Severity.Error);
                return false;
            }
        }

        /// <summary>
        /// Retrieves an attribute value from the given XML document at the given
        /// XPath location. Returns empty string on failure.
        /// </summary>
        internal static string GetAttribute(XmlDocument xDoc, string xPath, string AttributeName)
        {
            try
            {
                if (xDoc == null)
                {
                    Log.WriteLine("GetAtttribute: xDoc == null" + xPath, Severity.Error);
                    return "";
                }

                // Get node from xPath
                XmlNode nodeConfig = xDoc.SelectSingleNode(xPath);
                if (nodeConfig == null)
                {
                    Log.WriteLine("GetAtttribute: Node not found: " + xPath, Severity.Warning);
                    return "";
                }

                // An empty return is the same for a missing doc, node or attribute as for an
                // attribute whose value is empty.
                if (nodeConfig.Attributes[AttributeName] == null)
                {
                    Log.WriteLine("GetAtttribute: Attribute '" + AttributeName +
                        "' not found in " + xPath, Severity.Warning);
                    return "";
                }

                return nodeConfig.Attributes[AttributeName].Value;
            }
            catch (Exception ex)
            {
                Log.WriteLine("GetAtttribute: Exception: " + ex.Message, Severity.Error);
                return "";
            }
        }

        #endregion

    }
}
