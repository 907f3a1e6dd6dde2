/*
 * Holds a tag's profile read from an XML document: the constructor copies the first "item"
 * element's namespaced children into string properties and gathers numbered website entries into
 * Webseiten. Favorite state is not stored in the object but read from and written to the
 * Settings.MyFavoriteTags name list, and the logo URL and German header texts are computed from
 * TagName on each read.
 */
using Acr.UserDialogs;
using Evvonia.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Evvonia.Data
{
    public class TagDetails
    {
        public string TagName { get; set; }
        public string TwitterTag { get; set; }
        /// <summary>
        /// Replaces the "[tagname]" placeholder in Settings.TagsIconsLargeUrl with the result of
        /// Tag.CreateURLName for the current TagName, recomputed on every get.
        /// </summary>
        public string LogoURL {
            get { return Settings.TagsIconsLargeUrl.Replace("[tagname]", Tag.CreateURLName(TagName)); }
        }
        public string Category { get; set; }
        public string Homepage { get; set; }
        public string Arena { get; set; }
        public string ArenaAddress { get; set; }
        public string ArenaPostCode { get; set; }
        public string ArenaCity { get; set; }
        public string ArenaRegion { get; set; }
        public string ArenaCountry { get; set; }
        public string ArenaHomepage { get; set; }
        public string Facebook { get; set; }
        public string Twitter { get; set; }
        public string Youtube { get; set; }
        public string Instagram { get; set; }
        public string GooglePlus { get; set; }
        public string ClubTV { get; set; }
        public string Tickets { get; set; }
        public string Fanshop { get; set; }
        public string Wikipedia { get; set; }
        public string Description { get; set; }
        public string RSS { get; set; }
        /// <summary>
        /// Favorite means the tag name appears in Settings.MyFavoriteTags.
        /// </summary>
        public bool IsFavorite
        {
            get
            {
                return Settings.MyFavoriteTags.Contains(this.TagName);
            }
            set
            {
                // Get List
                List<string> liste = Settings.MyFavoriteTags;
                // False on a listed name removes it; true on an unlisted name adds it; true when
                // listed or false when unlisted leaves the list unchanged, so no duplicates arise.
                // The list is assigned back through the Settings property only when it changed.
                if ((liste.Contains(this.TagName)) && (!value))
                {
                    // Delete Entry
                    liste.Remove(this.TagName);
                    Settings.MyFavoriteTags = liste;
                }
                else if (!liste.Contains(this.TagName))
                {
                    // insert Entry
                    if (value)
                    {
                        liste.Add(this.TagName);
                        Settings.MyFavoriteTags = liste;
                    }
                }
            }
        }
        /// <summary>
        /// Header texts are German display strings with TagName inserted, e.g. TagName "X" gives
        /// "Über X:" for HeaderDescription.
        /// </summary>
        public string HeaderSocialMedia 
        {
            get { return string.Format("{0} in sozialen Netzwerken:", this.TagName); } 
        }
        public string HeaderTagSites
        {
            get { return string.Format("Weitere Angebote von {0}:", this.TagName); }
        }
        public string HeaderMoreSites
        {
            get { return string.Format("Andere Seiten über {0}:", this.TagName); }
        }
        public string HeaderDescription
        {
            get { return string.Format("Über {0}:", this.TagName); }
        }
        public string HeaderAddToFavorites
        {
            get { return string.Format("{0} hinzufügen", this.TagName); }
        }
        public string HeaderRemoveFromFavorites
        {
            get { return string.Format("{0} entfernen", this.TagName); }
        }

        public List<TagDetailsWebsites> Webseiten { get; set; }

        /// <summary>
        /// Properties stay null, including Webseiten, when xDoc is null or holds no "item" element;
        /// only the first item found at any depth is read.
        /// </summary>
        public TagDetails(XDocument xDoc)
        {
            XNamespace ns = Settings.ItemNamespace;

            if (xDoc != null)
            {
                XElement item = xDoc.Descendants("item").FirstOrDefault();
                if (item != null)
                {
                    // Every element read here is required: Element returns null when the child is
                    // missing, so .Value throws NullReferenceException and construction fails.
                    this.TagName = item.Element(ns + "TagName").Value;
                    this.TwitterTag = item.Element(ns + "TwitterTag").Value;
                    this.Category = item.Element(ns + "Category").Value;
                    this.Homepage = item.Element(ns + "Homepage").Value;
                    this.Arena = item.Element(ns + "Arena").Value;
                    this.ArenaAddress = item.Element(ns + "ArenaAddress").Value;
                    this.ArenaPostCode = item.Element(ns + "ArenaPostCode").Value;
                    this.ArenaCity = item.Element(ns + "ArenaCity").Value;
                    this.ArenaRegion = item.Element(ns + "ArenaRegion").Value;
                    this.ArenaCountry = item.Element(ns + "ArenaCountry").Value;
                    this.ArenaHomepage = item.Element(ns + "ArenaHomepage").Value;
                    this.Facebook = item.Element(ns + "Facebook").Value;
                    this.Twitter = item.Element(ns + "Twitter").Value;
                    this.Youtube = item.Element(ns + "Youtube").Value;
                    this.Instagram = item.Element(ns + "Instagram").Value;
                    this.GooglePlus = item.Element(ns + "GooglePlus").Value;
                    this.ClubTV = item.Element(ns + "ClubTV").Value;
                    this.Tickets = item.Element(ns + "Tickets").Value;
                    this.Fanshop = item.Element(ns + "Fanshop").Value;
                    this.Wikipedia = item.Element(ns + "Wikipedia").Value;
                    this.Description = item.Element(ns + "Description").Value;
                    this.RSS = item.Element(ns + "RSS").Value;
                    int i = 0;
                    this.Webseiten = new List<TagDetailsWebsites>();
                    // Website entries use index suffixes starting at 0 and the loop stops at the
                    // first missing websiteURL index, e.g. websiteURL0, websiteURL1 and
                    // websiteURL3 yield two entries and index 3 is never reached.
                    while (item.Element(ns + string.Format("websiteURL{0}", i.ToString())) != null)
                    {
                        TagDetailsWebsites w = new TagDetailsWebsites();
                        w.URL = item.Element(ns + string.Format("websiteURL{0}", i.ToString())).Value;
                        // The title, description, sort and logo elements for the same index must
                        // all exist once its URL exists.
                        w.Title = item.Element(ns + string.Format("websiteTitle{0}", i.ToString())).Value;
                        w.Description = item.Element(ns + string.Format("websiteDescription{0}", i.ToString())).Value;
                        // Convert.ToInt32 throws FormatException for non-numeric text; Sort is
                        // only stored, so Webseiten keeps document index order.
                        w.Sort = Convert.ToInt32(item.Element(ns + string.Format("websiteSort{0}", i.ToString())).Value);
                        w.LogoURL = item.Element(ns + string.Format("websiteLogoURL{0}", i.ToString())).Value;
                        this.Webseiten.Add(w);
                        i += 1;
                    }
                }
            }
        }
    }
}
