/*
 * Builds an imprint record from the XML held in Settings.ImpressumXML: the constructor reads the
 * first "item" element and copies its child values into string properties. Every property stays
 * null when that document is null or has no item.
 */
using System.Linq;

using Evvonia.Helpers;
using System.Xml.Linq;

namespace Evvonia.Data
{
    public class Impressum
    {
		public string Title 
        {
			get;
			set;
		}
		public string Description 
        {
			get;
			set;
		}
		public string Homepage 
        {
			get;
			set;
		}
		public string Address1 
        {
			get;
			set;
		}
		public string Address2 
        {
			get;
			set;
		}
		public string Address3 
        {
			get;
			set;
		}
		public string Address4 
        {
			get;
			set;
		}
		public string Telephone 
        {
			get;
			set;
		}
		public string Telefax 
        {
			get;
			set;
		}
		public string Email 
        {
			get;
			set;
		}
		public string ImpressumHomepage 
        {
			get;
			set;
		}
		public string ImpressumDetails 
        {
			get;
			set;
		}
        public string FeedbackWebsite
        {
            get;
            set;
        }

        public string ImpressumPrivacyPolicy
        {
            get;
            set;
        }

        public string ImpressumPrivacyPolicyURL
        {
            get;
            set;
        }

        /// <summary>
        /// Reads Settings.ItemNamespace and Settings.ImpressumXML each time an instance is created,
        /// so a new instance reflects whatever the settings hold at that moment.
        /// </summary>
        public Impressum()
        {
            XNamespace ns = Settings.ItemNamespace;
            XDocument xDoc = Settings.ImpressumXML;
            if (xDoc != null)
            {
                // Descendants searches the whole tree, so "item" is found at any depth; only the
                // first match is used and later items are ignored.
                XElement item = xDoc.Descendants("item").FirstOrDefault();
                if (item != null)
                {
                    // "title" is looked up without the namespace, unlike every other field below.
                    // Element returns null for a missing child, so a missing required element
                    // throws NullReferenceException here and aborts the constructor.
                    this.Title = item.Element("title").Value;
                    this.Description = item.Element(ns + "Description").Value;
                    this.Homepage = item.Element(ns + "Homepage").Value;
                    this.Address1 = item.Element(ns + "Address1").Value;
                    this.Address2 = item.Element(ns + "Address2").Value;
                    this.Address3 = item.Element(ns + "Address3").Value;
                    this.Address4 = item.Element(ns + "Address4").Value;
                    this.Telephone = item.Element(ns + "Telephone").Value;
                    this.Telefax = item.Element(ns + "Telefax").Value;
                    this.Email = item.Element(ns + "Email").Value;
                    this.ImpressumHomepage = item.Element(ns + "ImpressumHomepage").Value;
                    this.ImpressumDetails = item.Element(ns + "ImpressumDetails").Value;
                    this.FeedbackWebsite = item.Element(ns + "FeedbackWebsite").Value;

                    // The two privacy-policy elements are the only optional ones: when absent they
                    // become empty strings instead of throwing.
                    if (item.Element(ns + "ImpressumPrivacyPolicy") == null)
                        this.ImpressumPrivacyPolicy = string.Empty;
                    else
                        this.ImpressumPrivacyPolicy = item.Element(ns + "ImpressumPrivacyPolicy").Value;
                    if (item.Element(ns + "ImpressumPrivacyPolicyURL") == null)
                        this.ImpressumPrivacyPolicyURL = string.Empty;
                    else
                        this.ImpressumPrivacyPolicyURL = item.Element(ns + "ImpressumPrivacyPolicyURL").Value;
                }
            }
        }
	}
}
