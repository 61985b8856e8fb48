/*
 * Holds display settings as strings read from or written to XML: software names, company texts,
 * contact, help, feedback and install texts, links and image references. XmlSerializer maps each
 * property to the child element named in its XmlElement attribute, under a root element called
 * root. Element names must match exactly, case included, and an element missing from the XML
 * leaves its property null.
 */
using System;
using System.Xml;
using Spring.Context;
using Spring.Context.Support;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace MELVABEX.Utils
{
    /// <summary>
    /// The implicit public parameterless constructor lets XmlSerializer create instances; sealed
    /// means no subclass can add elements.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "root")]
    public sealed class OEM
    {
        /// <summary>
        /// 软件名称
        /// </summary>		
        [XmlElement("softName")]
        public string SoftName { get; set; }
        /// <summary>
        /// 网站标题
        /// </summary>		
        [XmlElement("softTitle")]
        public string SoftTitle { get; set; }
        /// <summary>
        /// 开发商
        /// </summary>		
        [XmlElement("softCompany1")]
        public string SoftCompany1 { get; set; }
        /// <summary>
        /// 开发商
        /// </summary>		
        [XmlElement("softCompany2")]
        public string SoftCompany2 { get; set; }
        /// <summary>
        /// 开发商网址
        /// </summary>		
        [XmlElement("softCompanySite")]
        public string SoftCompanySite { get; set; }
        /// <summary>
        /// 联系我们
        /// </summary>		
        [XmlElement("contactMEText")]
        public string ContactMEText { get; set; }
        /// <summary>
        /// 联系我们
        /// </summary>		
        [XmlElement("contactMELink")]
        public string ContactMELink { get; set; }

        /// <summary>
        /// 站点logo图片
        /// </summary>
        [XmlElement("softLogo")]
        public string SoftLogo { get; set; }

        /// <summary>
        /// 登录图片Logo
        /// </summary>		
        [XmlElement("softLoginLogo")]
        public string SoftLoginLogo { get; set; }

        /// <summary>
        /// Help menu texts come from elements menuHelpTxt1 to menuHelpTxt4, and only menuHelpUrl1
        /// and menuHelpUrl3 are read as URLs here.
        /// </summary>
        [XmlElement("menuHelpTxt1")]
        public string MenuHelpTxt1 { get; set; }

        [XmlElement("menuHelpUrl1")]
        public string MenuHelpUrl1 { get; set; }

        [XmlElement("menuHelpTxt2")]
        public string MenuHelpTxt2 { get; set; }

        [XmlElement("menuHelpTxt3")]
        public string MenuHelpTxt3 { get; set; }

        [XmlElement("menuHelpTxt4")]
        public string MenuHelpTxt4 { get; set; }

        [XmlElement("menuHelpUrl3")]
        public string MenuHelpUrl3 { get; set; }

        /// <summary>
        /// Feedback text and link are kept as plain strings, with no check on the link's form when
        /// loaded.
        /// </summary>
        [XmlElement("feedBackText")]
        public string FeedBackText { get; set; }

        [XmlElement("feedBackLink")]
        public string FeedBackLink { get; set; }
        
        /// <summary>
        ///使用帮助背景图片
        /// </summary>
        [XmlElement("menuHelpPic")]
        public string MenuHelpPic { get; set; }

        /// <summary>
        ///关于我们的图片
        /// </summary>
        [XmlElement("menuHelpAboutPic")]
        public string MenuHelpAboutPic { get; set; }

        /// <summary>
        ///安装说明图片
        /// </summary>
        [XmlElement("installPic")]
        public string InstallPic { get; set; }

        /// <summary>
        /// Install section strings come from installTxt, installUrl and installTxt1; each property
        /// name is its element name with the first letter in upper case.
        /// </summary>
        [XmlElement("installTxt")]
        public string InstallTxt { get; set; }

        [XmlElement("installUrl")]
        public string InstallUrl { get; set; }

        [XmlElement("installTxt1")]
        public string InstallTxt1 { get; set; }
    }
}
