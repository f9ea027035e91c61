/*
 * Stores string settings as child elements of a root element in an XML file. The root is named by
 * Section ("config" by default), and the file defaults to config.xml in the application's base
 * directory. Every ReadNode and WriteNode call reloads the whole file through OpenFile. When the
 * file is missing, OpenFile first creates it with an XML declaration and an empty root. WriteNode
 * saves at once, and errors are printed and reported as the caller's default or false.
 */
using System;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Reflection;

namespace ZalneNex.Utility
{
  ///<summary>
  /// Xml操作.
  ///</summary>
    public class Xml
    {
        private string m_strPath = "";
        private string m_strSection="config";
        private XmlDocument m_doc;
        public Xml()
        {
            // m_strPath is still empty here, so every new instance starts with the default path;
            // subclasses can replace it through ConfigPath.
            if (string.IsNullOrEmpty(m_strPath))
                m_strPath = AppDomain.CurrentDomain.BaseDirectory + "config.xml";
        }
        ///<summary>
        /// 配制根节点名称.
        ///</summary>
        public string Section
        {
            get { return m_strSection; }
            set { m_strSection = value; }
        }
        protected string ConfigPath
        {
            get { return m_strPath; }
            set { m_strPath = value; }
        }
        ///<summary>
        /// 打开配制文件.
        ///</summary>
        /// <returns>成功true,否则false</returns>
        private bool OpenFile()
        {
            if (string.IsNullOrEmpty(m_strPath))
                m_strPath = AppDomain.CurrentDomain.BaseDirectory + "config.xml";
            if (!File.Exists(m_strPath))
                CreateConfig();//如果配制文件不存在,则建立配制文件
            m_doc = new XmlDocument();
            // A null XmlResolver stops Load from fetching external resources, such as a DTD the
            // file refers to.
            m_doc.XmlResolver = null;
            try
            {
                m_doc.Load(m_strPath);//加载配制文件
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return false;
        }
        ///<summary>
        /// 创建配制文件.
        ///</summary>
        private void CreateConfig()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration dec=doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.InsertBefore(dec,doc.DocumentElement);
            // The root takes the current Section name. Changing Section later does not rename the
            // root of an existing file.
            doc.AppendChild(doc.CreateElement(m_strSection));	
            doc.Save(m_strPath);
        }
        ///<summary>
        /// 从配制文件里读某个节点的值.
        ///</summary>
        /// <param name="nodeName">节点名称</param>
        /// <param name="strRet">缺省返回值,打开配制文件失败，或者值不存在</param>
        /// <returns>值存在返回值，否则返回缺省值</returns>
        public string ReadNode(string nodeName,string strRet)
        {
            XmlNode node;
            try
            {
                if (!OpenFile())
                    return strRet;
                // The XPath is relative to the document, so Section "config" and node "port"
                // select the port element directly under a config root. A name that is not valid
                // XPath throws, and the call falls back to strRet.
                node=m_doc.SelectSingleNode(m_strSection+"/"+nodeName);
                if (node == null) 
                    return strRet;
                // An element that exists but is empty returns "" rather than the default.
                return node.InnerText;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return strRet;
        }
        ///<summary>
        ///写某个节点的配制文件.如果节点名不存在，则创建之.
        ///</summary>
        /// <param name="strNodeName">节点名</param>
        /// <param name="strNodeText">字符串值</param>
        /// <returns>成功返回true,否则返回false</returns>
        public bool WriteNode(string strNodeName, string strNodeText)
        {
            if (!OpenFile())
                return false;
            try
            {              
                XmlElement xe = (XmlElement)m_doc.SelectSingleNode(m_strSection + "/" + strNodeName);
                if (xe == null)
                {
                    // The root is looked up only when the element is missing, and the new element
                    // is appended as the root's last child.
                    XmlNode xn = m_doc.SelectSingleNode(m_strSection);
                    if (xn == null)
                    {
                        xn = m_doc.CreateElement(m_strSection);
                        m_doc.AppendChild(xn);
                    }
                    xe = m_doc.CreateElement(strNodeName);
                    xn.AppendChild(xe);
                }
                xe.InnerText = strNodeText;
                // The file is saved after each change because the next call reloads it from disk.
                m_doc.Save(m_strPath);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error<<{0}>>", MethodBase.GetCurrentMethod().Name);
                Console.WriteLine("{0}", ex.Message);
            }
            return false;
            
        }
    }
}
