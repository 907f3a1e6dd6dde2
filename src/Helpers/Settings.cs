/*
 * Persists the app's preferences as key/value pairs through the Plugin.Settings store, which it
 * reaches through the AppSettings property. Lists and purchase products are kept as JSON strings,
 * and cached feeds are kept as XML text. SetDefaultsFromFile seeds calendar, link and licence
 * values from an embedded XML resource. NewAppUpdates reads an embedded history resource, gathers
 * the release notes the user has not yet seen, and on a version change records the new version and
 * reloads those defaults. Each cached feed's setter stamps a retrieval time, and the NeedUpdate
 * properties compare that time against fixed ages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Newtonsoft.Json;
using Plugin.InAppBilling.Abstractions;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

namespace Evvonia.Helpers
{
	public static class Settings
	{
		/// <summary>
		/// Each property stores its value under one of these key strings, so renaming a key loses
		/// the value already saved on installed devices.
		/// </summary>
		const string LastUsedAppVersionKey = "lastusedappversion_key";
		const string impressumUriKey = "impressumuri_key";
		const string itemNamespaceKey = "itemnamespace_key";
		const string selectedViewKey = "selectedview_key";
		const string currentCalendarIdKey = "currentcalendarid_key";
		const string rootURLsKey = "rooturls_key";
		const string applicationShortcutKey = "applicationshortcut_key";
		const string showFavoritesDetailsPageKey = "showfavoritesdetailspage_key";
		const string appointmentsXmlKey = "appointmentsxml_key";
		const string myFavoritesAppointmentKey = "myfavoritesappointments_key";
		const string tagsXmlKey = "tagsxml_key";
		const string tagsIconsUriKey = "tagsiconsuri_key";
		const string tagsIconsLargeUriKey = "tagsiconslargeuri_key";
		const string tagDetailsUriKey = "tagdetailsuri_key";
		const string iOSAppStoreLinkKey = "iosappstorelink_key";
		const string androidAppStoreLinkKey = "androidappstorelink_key";
		const string appDownloadLinkKey = "appdownloadlink_key";
		const string myFavoritesTagsKey = "myfavoritestags_key";
		const string mySearchTagsKey = "mysearchtags_key";
		const string tagCategoriesKey = "tagcategories_key";
		const string mySearchDateKey = "mysearchdate_key";
		const string locationsXmlKey = "locationsxml_key";
		const string ignoreLocationsKey = "ignorelocations_key";
		const string categoriesXmlKey = "categoriesxml_key";
		const string ignoreCategoriesKey = "ignorecategories_key";
		const string impressumXmlKey = "impressumxml_key";
		const string showFavoritesOnlyKey = "showfavoritesonly_key";
		const string showFilteredByCategoryKey = "showfilteredbycategory_key";
		const string showFilteredByLocationKey = "showfilteredbylocation_key";
		const string interstitialAdCounterKey = "interstitialadcounter_key";
		const string daysWithoutLicenseKey = "dayswithoutlicense_key";
		const string LastDataRetrievalAppointmentsKey = "lastretrievalappointments_key";
		const string LastDataRetrievalTagsKey = "lastretrievaltags_key";
		const string LastDataRetrievalLocationsKey = "lastretrievallocations_key";
		const string LastDataRetrievalCategoriesKey = "lastretrievalcategories_key";
		const string LastDataRetrievalInAppPurchasesKey = "lastretrievalinapppurchases_key";
		const string LicenseEndDateKey = "licenseenddate_key";
		const string SelectedCalendarKey = "selectedcalendar_key";
		const string CalendarReminderMinutesKey = "calendarreminderminutes_key";
		const string AskForRatingDateKey = "askforrating_key";
		const string AllAvailableInAppPurchasesKey = "allavailableinapppurchases_key";
		const string SettingsKey = "settings_key";
        static readonly string SettingsDefault = string.Empty;

        /// <summary>
        /// Loads defaults when forced or when ApplicationShortcut is still empty.
        /// ApplicationShortcut is written here, so an empty value means the defaults have never
        /// been loaded. Every element read below must exist in the resource, because .Value is
        /// taken on each lookup without a null check. Always returns true.
        /// </summary>
        public static bool SetDefaultsFromFile(bool alwaysReloadFromFile)
        {
            if (alwaysReloadFromFile || string.IsNullOrEmpty(Settings.ApplicationShortcut))
            {
                XDocument rd = Settings.GetSettingsXDoc();
                XElement item = (from xml2 in rd.Descendants("currentcalendar")
                            select xml2).FirstOrDefault();
                // The calendar id picks which calendar block to read. For example, a
                // currentcalendar of "3" selects the element named "calendar3".
                int calId = Convert.ToInt32(item.Value);
                Settings.CurrentCalendarID = calId;
                string calIdDescName = string.Format("calendar{0}", item.Value);
                XElement calendarRootNode = (from xml2 in rd.Descendants(calIdDescName)
                                             select xml2).FirstOrDefault();

                List<string> urlList = new List<string>();
                // Every root element under the calendar block is collected in document order and
                // replaces the stored list.
                foreach (var xml in from xml2 in calendarRootNode.Descendants("root")
                                    select xml2)
                {
                    urlList.Add(xml.Value);
                }
                Settings.RootURLs = urlList;

                item = (from xml2 in calendarRootNode.Descendants("applicationshortcut")
                        select xml2).FirstOrDefault();
                Settings.ApplicationShortcut = item.Value;
                // The uri entries are told apart by their type attribute, so every uri element in
                // the block needs that attribute for these queries to evaluate.
                item = (from xml2 in calendarRootNode.Descendants("uri")
						where xml2.Attribute("type").Value == "tagsicons"
						select xml2).FirstOrDefault();
				Settings.TagsIconsUrl = item.Value;
				item = (from xml2 in calendarRootNode.Descendants("uri")
						where xml2.Attribute("type").Value == "tagsiconslarge"
						select xml2).FirstOrDefault();
				Settings.TagsIconsLargeUrl = item.Value;
				item = (from xml2 in calendarRootNode.Descendants("uri")
						where xml2.Attribute("type").Value == "tagdetails"
						select xml2).FirstOrDefault();
				Settings.TagDetailsUrl = item.Value;
                item = (from xml2 in calendarRootNode.Descendants("uri")
                        where xml2.Attribute("type").Value == "iOSAppStore"
                        select xml2).FirstOrDefault();
                Settings.iOSAppStoreLink = item.Value;
                item = (from xml2 in calendarRootNode.Descendants("uri")
                        where xml2.Attribute("type").Value == "AndroidPlayStore"
                        select xml2).FirstOrDefault();
                Settings.AndroidAppStoreLink = item.Value;
                item = (from xml2 in calendarRootNode.Descendants("uri")
                        where xml2.Attribute("type").Value == "AppDownload"
                        select xml2).FirstOrDefault();
                Settings.AppDownloadLink = item.Value;
                item = (from xml2 in calendarRootNode.Descendants("itemnamespace")
                        select xml2).FirstOrDefault();
                Settings.ItemNamespace = item.Value;
                item = (from xml2 in calendarRootNode.Descendants("dayswithoutlicense")
                        select xml2).FirstOrDefault();
                int days;
                // If parsing fails, days stays 0 and 0 is stored, so the getter's default of 28
                // applies only before this method has run.
                int.TryParse(item.Value, out days);
                Settings.DaysWithoutLicense = days;

                item = (from xml2 in calendarRootNode.Descendants("showfavoritesdetailspage")
                        select xml2).FirstOrDefault();
                bool showfav;
                // If parsing fails, the value is false. bool.TryParse accepts "true" or "false" in
                // any letter case.
                bool.TryParse(item.Value, out showfav);
                Settings.ShowFavoritesDetailsPage = showfav;

                item = (from xml2 in calendarRootNode.Descendants("categorysort")
                        select xml2).FirstOrDefault();
                List<string> tagCat = new List<string>();
                // A value such as "A#B#C" becomes the list [A, B, C]. Empty segments, as in
                // "A##B", are kept as empty strings.
                if (!string.IsNullOrWhiteSpace(item.Value))
                {
					string[] cats = item.Value.Split("#".ToCharArray());
					foreach (var cat in cats)
					{
                        tagCat.Add(cat);
                    }
                    Settings.TagCategories = tagCat;
                }
                else 
                {
                    // A null list serializes as the JSON text "null", so the TagCategories getter
                    // then returns null rather than an empty list.
                    Settings.TagCategories = null;
                }

                // The view default is applied only when none is stored, so the user's chosen view
                // survives a forced reload after an update.
                if (string.IsNullOrEmpty(Settings.SelectedView))
                {
                    item = (from xml2 in calendarRootNode.Descendants("defaults").Elements("view")
                            select xml2).FirstOrDefault();
                    Settings.SelectedView = item.Value;
                }
            }
            return true;
        }

        private static XDocument GetSettingsXDoc()
        {
            // Reads the settings XML embedded in the assembly that holds
            // VersionUpdateInformationPage. The manifest resource name must match exactly, or no
            // stream is found.
            using (var stream = typeof(VersionUpdateInformationPage).GetTypeInfo().Assembly.GetManifestResourceStream("Evvonia.Helpers.Settings.xml"))
            {
                return XDocument.Load(stream);
            }
        }

        #region Settings

        public static int CurrentCalendarID
		{
			get
			{
				// -1 signals that no calendar has been stored yet.
				return AppSettings.GetValueOrDefault(currentCalendarIdKey, -1);
			}
			set
			{
				AppSettings.AddOrUpdateValue(currentCalendarIdKey, value);
			}
		}

		public static string CurrentAppVersion
		{
			get
			{
				// Holds the last app version whose release notes were handled. NewAppUpdates
				// treats an empty value as a first run.
				return AppSettings.GetValueOrDefault(LastUsedAppVersionKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LastUsedAppVersionKey, value);
			}
		}

		public static List<string> RootURLs
		{
			get
			{
				// Stored as a JSON array. An absent value reads back as an empty list.
				return GetStringList(rootURLsKey);
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(rootURLsKey, strValue);
			}
		}

		public static string ApplicationShortcut
		{
			get
			{
				return AppSettings.GetValueOrDefault(applicationShortcutKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(applicationShortcutKey, value);
			}
		}

		public static bool ShowFavoritesDetailsPage
		{
			get
			{
				return AppSettings.GetValueOrDefault(showFavoritesDetailsPageKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(showFavoritesDetailsPageKey, value);
			}
		}
		public static string TagsIconsUrl
		{
			get
			{
				return AppSettings.GetValueOrDefault(tagsIconsUriKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(tagsIconsUriKey, value);
			}
		}
		public static string TagsIconsLargeUrl
		{
			get
			{
				return AppSettings.GetValueOrDefault(tagsIconsLargeUriKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(tagsIconsLargeUriKey, value);
			}
		}
		public static string TagDetailsUrl
		{
			get
			{
				return AppSettings.GetValueOrDefault(tagDetailsUriKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(tagDetailsUriKey, value);
			}
		}
		public static int DaysWithoutLicense
		{
			get
			{
				// 28 is returned only until SetDefaultsFromFile stores the value from the
				// resource.
				return AppSettings.GetValueOrDefault(daysWithoutLicenseKey, 28);
			}
			set
			{
				AppSettings.AddOrUpdateValue(daysWithoutLicenseKey, value);
			}
		}

        public static string iOSAppStoreLink
        {
            get
            {
                return AppSettings.GetValueOrDefault(iOSAppStoreLinkKey, string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(iOSAppStoreLinkKey, value);
            }
        }

		public static string AndroidAppStoreLink
		{
			get
			{
				return AppSettings.GetValueOrDefault(androidAppStoreLinkKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(androidAppStoreLinkKey, value);
			}
		}

        public static string AppDownloadLink
        {
            get
            {
                return AppSettings.GetValueOrDefault(appDownloadLinkKey, string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(appDownloadLinkKey, value);
            }
        }

		public static XDocument AppointmentsXML
		{
			get
			{
				// Returns null when nothing has been cached yet.
				return GetXDocument(appointmentsXmlKey);
			}
			set
			{
				// SetXDocument ignores null, so assigning null keeps the previous XML and does not
				// touch the retrieval time.
				SetXDocument(appointmentsXmlKey, value);
				if (value != null)
				{
					// Stamping the time resets NeedUpdateAppointments to false for the current
					// day.
					LastDataRetrievalAppointments = DateTime.Now;
				}
			}
		}
		public static XDocument TagsXML
		{
			get
			{
				return GetXDocument(tagsXmlKey);
			}
			set
			{
				// A null assignment is ignored, so cached tags are never cleared through this
				// setter, and the refresh time stays as it was.
				if (value != null)
				{
					SetXDocument(tagsXmlKey, value);
					LastDataRetrievalTags = DateTime.Now;
				}
			}
		}

		public static XDocument LocationsXML
		{
			get
			{
				return GetXDocument(locationsXmlKey);
			}
			set
			{
				if (value != null)
				{
					SetXDocument(locationsXmlKey, value);
					LastDataRetrievalLocations = DateTime.Now;
				}
			}
		}
		public static XDocument CategoriesXML
		{
			get
			{
				return GetXDocument(categoriesXmlKey);
			}
			set
			{
				if (value != null)
				{
					SetXDocument(categoriesXmlKey, value);
					LastDataRetrievalCategories = DateTime.Now;
				}
			}
		}

		public static XDocument ImpressumXML
		{
			get
			{
				return GetXDocument(impressumXmlKey);
			}
			set
			{
				// Unlike the other XML caches, the impressum has no retrieval time.
				if (value != null)
				{
					SetXDocument(impressumXmlKey, value);
				}
			}
		}

		/// <summary>
		/// Shared reader for the XML caches. It turns an empty or absent entry into null instead of
		/// parsing it.
		/// </summary>
		static XDocument GetXDocument(string key)
		{
			string xml = AppSettings.GetValueOrDefault(key, string.Empty);
			if (string.IsNullOrEmpty(xml))
			{
				return null;
			}
			return XDocument.Parse(xml);
		}
		static void SetXDocument(string key, XDocument value)
		{
			if (value != null)
			{
				// XDocument.ToString writes the indented markup without the XML declaration, which
				// XDocument.Parse reads back without trouble.
				AppSettings.AddOrUpdateValue(key, value.ToString());
			}
		}
		public static string ItemNamespace
		{
			get
			{
				return AppSettings.GetValueOrDefault(itemNamespaceKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(itemNamespaceKey, value);
			}
		}

		public static string SelectedView
		{
			get
			{
				return AppSettings.GetValueOrDefault(selectedViewKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(selectedViewKey, value);
			}
		}
		public static List<int> MyFavoriteAppointments
		{
			get
			{
				// Favourite appointments are kept as a JSON array of integer ids.
				return GetIntList(myFavoritesAppointmentKey);
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(myFavoritesAppointmentKey, strValue);
			}
		}
		public static List<string> MyFavoriteTags
		{
			get
			{
				return GetStringList(myFavoritesTagsKey);
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(myFavoritesTagsKey, strValue);
			}
		}
		public static List<string> MySearchTags
		{
			get
			{
				return GetStringList(mySearchTagsKey);
			}
			set
			{
				// A null list is stored as a null string rather than the JSON text "null".
				if (value == null)
				{
					AppSettings.AddOrUpdateValue(mySearchTagsKey, (string)null);
				}
				else
				{
					string strValue = JsonConvert.SerializeObject(value);
					AppSettings.AddOrUpdateValue(mySearchTagsKey, strValue);
				}
			}
		}
		public static DateTime MySearchDate
		{
			get
			{
				// DateTime.MinValue means no date filter is set.
				return AppSettings.GetValueOrDefault(mySearchDateKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(mySearchDateKey, value);
			}
		}
		/// <summary>
		/// A search counts as active when at least one tag is chosen or the search date is today or
		/// later. With no tags and the MinValue default, the result is false.
		/// </summary>
		public static bool IsSearchActive()
		{
			if ((MySearchTags.Count() > 0) || (MySearchDate >= DateTime.Today))
			{
				return true;
			}
			return false;
		}
		public static List<string> IgnoreLocations
		{
			get
			{
				return GetStringList(ignoreLocationsKey);
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(ignoreLocationsKey, strValue);
			}
		}
		public static List<string> IgnoreCategories
		{
			get
			{
				return GetStringList(ignoreCategoriesKey);
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(ignoreCategoriesKey, strValue);
			}
		}
		public static List<string> TagCategories 
		{
			get
			{
				return GetStringList(tagCategoriesKey);
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(tagCategoriesKey, strValue);
			}
		}

		public static bool ShowFavoritesOnly
		{
			get
			{
				return AppSettings.GetValueOrDefault(showFavoritesOnlyKey, false);
			}
			set
			{
				AppSettings.AddOrUpdateValue(showFavoritesOnlyKey, value);
			}
		}
		public static bool ShowFilteredByCategory
		{
			get
			{
				// Both location and category filtering are on until the user turns them off.
				return AppSettings.GetValueOrDefault(showFilteredByCategoryKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(showFilteredByCategoryKey, value);
			}
		}
		public static bool ShowFilteredByLocation
		{
			get
			{
				return AppSettings.GetValueOrDefault(showFilteredByLocationKey, true);
			}
			set
			{
				AppSettings.AddOrUpdateValue(showFilteredByLocationKey, value);
			}
		}

        /// <summary>
        /// Reading this property changes state. The counter climbs from 0 to 5 over five reads that
        /// return false, and the sixth read sees 5, resets the counter to 0 and returns true. With
        /// a valid licence it returns false and leaves the counter untouched.
        /// </summary>
        public static bool ShowInterstitialAdCounterNow
        {
            get
			{
				if (!ShowAds)
				{
					return false;
				}
				int counter = AppSettings.GetValueOrDefault(interstitialAdCounterKey, 0);
                if (counter >= 5)
                {
                    AppSettings.AddOrUpdateValue(interstitialAdCounterKey, 0);
                    return true;
                }
                AppSettings.AddOrUpdateValue(interstitialAdCounterKey, (counter+1));
                return false;
            }
        }

		/// <summary>
		/// Absent or empty data gives a new empty list. The JSON text "null" deserializes to null.
		/// </summary>
		static List<int> GetIntList(string key)
		{
			var json = AppSettings.GetValueOrDefault(key, string.Empty);
			List<int> deserializedList;
			if (string.IsNullOrEmpty(json))
			{
				deserializedList = new List<int>();
			}
			else
			{
				deserializedList = JsonConvert.DeserializeObject<List<int>>(json);
			}
			return deserializedList;
		}
		static List<string> GetStringList(string key)
		{
			var json = AppSettings.GetValueOrDefault(key, string.Empty);
			List<string> deserializedList;
			if (string.IsNullOrEmpty(json))
			{
				deserializedList = new List<string>();
			}
			else
			{
				deserializedList = JsonConvert.DeserializeObject<List<string>>(json);
			}
			return deserializedList;
		}

		/// <summary>
		/// Walks the history resource in document order and takes the first version entry as the
		/// newest. It collects the notes marked show="true" from each version newer than the stored
		/// one. Every node under history and under each version is cast to XElement, so the
		/// resource must contain elements only.
		/// </summary>
		public static List<string> NewAppUpdates
		{
			get
			{
				List<string> res = new List<string>();
				var assembly = typeof(VersionUpdateInformationPage).GetTypeInfo().Assembly;
				
				string currentVersion = Settings.CurrentAppVersion;
				string newestAppVersion = string.Empty;

				XDocument rd;
				using (var stream = assembly.GetManifestResourceStream("Evvonia.Helpers.History.xml"))
				{
					rd = XDocument.Load(stream);
				}
                foreach (var xml in rd.Element("history").Nodes())
				{
					XElement version = (XElement)xml;
					string ver = version.Attribute("version").Value;
					// The newest version is recorded before either break below, so it is known
					// even on a first run.
					if (string.IsNullOrEmpty(newestAppVersion))
					{
						newestAppVersion = ver;
					}

					// For example, with history 3.0, 2.1, 2.0 and a stored "2.0", the notes for
					// 3.0 and 2.1 are gathered, and the loop stops at 2.0. A stored version that
					// is not listed makes every version's notes count.
					if (ver == currentVersion) 
					{
						break;
					}
					// On a first run the stored version is empty, so no notes are shown, and only
					// the newest version gets recorded below.
					if (currentVersion == string.Empty)
					{
						break;
					}
					foreach (XNode child in version.Nodes())
					{
						XAttribute show = ((XElement)child).Attribute("show");
						if (show != null)
						{
							if (show.Value.ToLower() == "true")
							{
								res.Add(((XElement)child).Value);
							}
						}
					}
				}

				// After a version change, the stored version is updated so the notes appear once,
				// and the bundled defaults are reloaded with force set to true.
				if (currentVersion != newestAppVersion)
				{
					CurrentAppVersion = newestAppVersion;
					SetDefaultsFromFile(true);
				}
				return res;
			}
		}
	
		public static DateTime LastDataRetrievalAppointments
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastDataRetrievalAppointmentsKey, DateTime.MinValue);
            }
            set
            {
                AppSettings.AddOrUpdateValue(LastDataRetrievalAppointmentsKey, value);
            }
        }

        public static bool NeedUpdateAppointments
        {
			get
			{
				// Appointments use the 24-hour rule, which also expires the cache on any new
				// calendar day.
				return IsOutdated(LastDataRetrievalAppointments, 24);
			}
        }

		/// <summary>
		/// Data counts as stale once more than the given number of hours have passed since
		/// retrieval. For ages of 24 hours or less, it is also stale once the retrieval fell on an
		/// earlier date. For example, data fetched yesterday at 23:00 is stale today at 08:00, even
		/// though only 9 hours have passed. A never-stamped MinValue is always stale.
		/// </summary>
		static bool IsOutdated(DateTime lastRetrieval, int hours) 
		{
			if (lastRetrieval.AddHours(hours) < DateTime.Now)
			{
				return true;
			}
			if ((hours <= 24) && (lastRetrieval.Date < DateTime.Today))
			{
				return true;
			}
			return false;
		}

		public static DateTime LastDataRetrievalTags
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastDataRetrievalTagsKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LastDataRetrievalTagsKey, value);
			}
		}

		public static bool NeedUpdateTags
		{
			get
			{
				// 144 hours is six days. Only the elapsed-time rule applies at this age, so the
				// calendar-day check is skipped.
				return IsOutdated(LastDataRetrievalTags, 144);
			}
		}

		public static DateTime LastDataRetrievalLocations
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastDataRetrievalLocationsKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LastDataRetrievalLocationsKey, value);
			}
		}

		public static bool NeedUpdateLocations
		{
			get
			{
				return IsOutdated(LastDataRetrievalLocations, 144);
			}
		}

		public static DateTime LastDataRetrievalCategories
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastDataRetrievalCategoriesKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LastDataRetrievalCategoriesKey, value);
			}
		}

		public static bool NeedUpdateCategories
		{
			get
			{
				return IsOutdated(LastDataRetrievalCategories, 144);
			}
		}
		public static DateTime LastDataRetrievalInAppPurchases
		{
			get
			{
				return AppSettings.GetValueOrDefault(LastDataRetrievalInAppPurchasesKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LastDataRetrievalInAppPurchasesKey, value);
			}
		}

		public static bool NeedUpdateInAppPurchases
		{
			get
			{
				return IsOutdated(LastDataRetrievalInAppPurchases, 144);
			}
		}

		public static DateTime LicenseEndDate
		{
			get
			{
				return AppSettings.GetValueOrDefault(LicenseEndDateKey, DateTime.MinValue);
			}
			set
			{
				AppSettings.AddOrUpdateValue(LicenseEndDateKey, value);
			}
		}

		/// <summary>
		/// The licence counts through the whole of its end date, because only the date parts are
		/// compared. The MinValue default means no licence.
		/// </summary>
		public static bool HasValidLicense
		{
			get
			{
				if (LicenseEndDate.Date >= DateTime.Today)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Always the opposite of HasValidLicense, since it applies the same date test with the
		/// results swapped.
		/// </summary>
		public static bool ShowAds
		{
			get
			{
				if (LicenseEndDate.Date >= DateTime.Today)
				{
					return false;
				}
				return true;
			}
		}

		public static string SelectedCalendar
		{
			get
			{
				return AppSettings.GetValueOrDefault(SelectedCalendarKey, string.Empty);
			}
			set
			{
				AppSettings.AddOrUpdateValue(SelectedCalendarKey, value);
			}
		}

		public static int CalendarReminderMinutes
		{
			get
			{
				// 15 minutes applies until a value is stored.
				return AppSettings.GetValueOrDefault(CalendarReminderMinutesKey, 15);
			}
			set
			{
				AppSettings.AddOrUpdateValue(CalendarReminderMinutesKey, value);
			}
		}

        public static DateTime AskForRatingDate
        {
			get
			{
				// The first read stores a date 30 days from today, so later reads return the same
				// fixed date instead of moving forward. For example, a first read on the 1st gives
				// the 31st of a 30-day-later schedule.
				DateTime res = AppSettings.GetValueOrDefault(AskForRatingDateKey, DateTime.MinValue);
				if (res == DateTime.MinValue)
				{
					res = DateTime.Today.AddDays(30);
					AskForRatingDate = res;
				}
				return res;
			}
			set
			{
				AppSettings.AddOrUpdateValue(AskForRatingDateKey, value);
			}
		}
		/// <summary>
		/// Products round-trip through Json.NET. An absent value reads back as an empty list.
		/// </summary>
		public static IEnumerable<InAppBillingProduct> AllAvailableInAppPurchases
		{
			get
			{
				var json = AppSettings.GetValueOrDefault(AllAvailableInAppPurchasesKey, string.Empty);
				List<InAppBillingProduct> deserializedList;
				if (string.IsNullOrEmpty(json))
				{
					deserializedList = new List<InAppBillingProduct>();
				}
				else
				{
					deserializedList = JsonConvert.DeserializeObject<List<InAppBillingProduct>>(json);
				}
				return deserializedList;
			}
			set
			{
				string strValue = JsonConvert.SerializeObject(value);
				AppSettings.AddOrUpdateValue(AllAvailableInAppPurchasesKey, strValue);
				// Saving the list stamps the retrieval time, so NeedUpdateInAppPurchases stays
				// false for the next 144 hours.
				LastDataRetrievalInAppPurchases = DateTime.Now;
			}
		}

        /// <summary>
        /// Every property reads and writes through the current cross-platform settings instance,
        /// which is fetched again on each access.
        /// </summary>
        static ISettings AppSettings
		{
			get
			{
				return Plugin.Settings.CrossSettings.Current;
			}
		}
		public static string GeneralSettings
		{
			get
			{
				// Returns the empty-string default when nothing has been stored.
				return AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
			}
			set
			{
				AppSettings.AddOrUpdateValue(SettingsKey, value);
			}
		}
		#endregion
	}
}
