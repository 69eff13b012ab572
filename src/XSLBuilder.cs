/*
 * Applies an XSLT stylesheet to XML input and writes the result to the first output file. Run
 * needs an input, an output and a stylesheet path. LoadXml then fills m_document from the first
 * input, either one file or the XML files under a directory merged beneath a new Objects root.
 * Only when that succeeds are LoadXslt and Transform called, in that order, and Transform reads
 * both m_document and the compiled m_xslt.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.IO;
using audAssetPostBuilderCommon;
using System.Xml.XPath;

namespace audXSLBuilder
{
    public class XSLBuilder : PostBuildBase
    {
        private const string XML_SEARCH_PATTERN = "*.xml";

        public XSLBuilder(string[] args) : base(args)
        {
            m_document = new XDocument();
            m_xslt = new XslCompiledTransform();
        }

        public override void Run()
        {
            // If any of these is missing, Run returns without writing output or throwing.
            if ((InputFiles.Count > 0) && (OutputFiles.Count > 0) && (!String.IsNullOrEmpty(XSLFile)))
            {
                if (LoadXml())
                {
                    LoadXslt();
                    Transform();
                }
            }
        }

        #region Private member functions
        
        private void LoadXslt()
        {
            XsltSettings settings = new XsltSettings() 
            { 
                EnableDocumentFunction = true, 
                EnableScript = true 
            };
            // Errors while loading or compiling the stylesheet propagate out of Run to Main.
            m_xslt.Load(XSLFile, settings, null);            
        }

        private bool LoadXml()
        {
            // Only the first input path is used; other entries in InputFiles are ignored.
            string inputPath = InputFiles[0];
            if (File.Exists(inputPath))
            {
                m_document = XDocument.Load(inputPath);
                return true;
            }
            else if (Directory.Exists(inputPath))
            {
                // Collect and merge all the XML files we find in the directory
                String[] filePaths = Directory.GetFiles(inputPath, XML_SEARCH_PATTERN, SearchOption.AllDirectories);
                // Copied elements become direct children of this root, so files whose root is not
                // named Objects contribute nothing.
                XElement xmlRoot = new XElement("Objects");

                // Walk the XML tree, collecting all up into our DB
                if (TypeFilters.Count > 0)
                {
                    foreach (String filePath in filePaths)
                    {
                        // A file that fails to load is reported and skipped, so one bad file does
                        // not stop the merge.
                        try
                        {
                            XDocument doc = XDocument.Load(filePath);
                            if (doc.Root != null && doc.Root.Name == "Objects")
                            {
                                foreach (string filter in TypeFilters)
                                {
                                    IEnumerable<XElement> objectDefinitions = doc.Root.Elements(filter);
                                    foreach (XElement result in objectDefinitions)
                                    {
                                        XElement clone = new XElement(result);
                                        xmlRoot.Add(clone);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            string msgStr = String.Format("XSLBuilder: Failed to process input file - {0}", filePath);
                            Console.Out.WriteLine(msgStr);
                        }
                    }
                }
                else
                {
                    // Without filters, every top-level child of each Objects root is copied, in
                    // file order.
                    foreach (String filePath in filePaths)
                    {
                        try
                        {
                            XDocument doc = XDocument.Load(filePath);
                            if (doc.Root != null && doc.Root.Name == "Objects")
                            {
                                foreach (XElement objectDefinition in doc.Root.Elements())
                                {
                                    XElement clone = new XElement(objectDefinition);
                                    xmlRoot.Add(clone);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            string msgStr = String.Format("XSLBuilder: Failed to process input file - {0}", filePath);
                            Console.Out.WriteLine(msgStr);
                        }
                    }
                }
                m_document = new XDocument(xmlRoot);
                return true;
            }
            // A path that is neither an existing file nor a directory returns false, so Run skips
            // the transform.
            return false;
        }

        private void Transform()
        {
            XPathNavigator navigator = m_document.CreateNavigator();
            // A null encoding makes the writer emit UTF-8 with no encoding attribute in the
            // declaration.
            XmlTextWriter writer = new XmlTextWriter(OutputFiles[0], null);
            writer.Formatting = Formatting.Indented;
            try
            {
                m_xslt.Transform(navigator, writer);
                writer.Close();
            }
            catch (Exception)
            {
                // The writer is closed on failure too, releasing the output file before the
                // exception reaches Main.
                writer.Close();
                throw;
            }
        }

        #endregion
        private readonly XslCompiledTransform m_xslt;
        /// <summary>
        /// Starts empty and is replaced by LoadXml before Transform reads it.
        /// </summary>
        private XDocument m_document;
    }
}
