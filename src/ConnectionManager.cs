/*
 * Downloads the app's XML data files from a list of server roots and stores the results in
 * Settings. GetXMLFile is the shared path: it tries each root in order, returns the first document
 * that downloads and parses, or null, and logs each outcome through General.TrackEvent. The
 * Refresh methods build file names from Settings values and decide whether a failed download
 * overwrites the stored document. RefreshAllDataFromServer runs five of them one after another.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evvonia.Helpers;
using Plugin.Connectivity;
using System.Collections.Generic;
using Plugin.DeviceInfo;

namespace Evvonia
{
	public class ConnectionManager
	{
		public ConnectionManager()
		{
		}

		/// <summary>
		/// Returns true as soon as any entry in Settings.RootURLs reports online. An empty RootURLs
		/// gives false.
		/// </summary>
		public static bool IsOnline() {
			var isOnline = false;
			foreach (string url in Settings.RootURLs) {
				isOnline = IsOnline (url);
				if (isOnline) {
					break;
				}						
			}
			return isOnline;

		}


		public static bool IsOnline(string root)
		{
			return CrossConnectivity.Current.IsConnected;
		}

		/// <summary>
		/// Checks the device connection first, then probes the root host on port 80 with a 5000 ms
		/// timeout. The probe is skipped when the device is offline.
		/// </summary>
		public static async Task<bool> IsOnlineAsync(string root)
		{
			var r = CrossConnectivity.Current.IsConnected;
			if (r) {
				r = await CrossConnectivity.Current.IsRemoteReachable (root, 80, 5000);
			}
			return r;
		}

		/// <summary>
		/// The URL is the root and the file name joined with no separator, so each root must end
		/// with "/". Exceptions such as timeouts or malformed XML are caught per root and the next
		/// root is tried. Returns null for an empty file name, an empty root list, or when every
		/// root fails.
		/// </summary>
		private static async Task<XDocument> GetXMLFile(string filename, List<string> rootUrls) {
			XDocument xmlSourceX = null;
			if (!string.IsNullOrEmpty (filename)) {
				foreach (string rootURL in rootUrls) {
					try {
						if (IsOnline (rootURL)) {
							var url = string.Format ("{0}{1}", rootURL, filename);
							// Ten seconds per root, so the worst-case wait is ten seconds times
							// the number of roots.
							var client = new HttpClient {Timeout = TimeSpan.FromSeconds (10)};
							var response = await client.GetAsync (url);
							if (response.IsSuccessStatusCode) {

								xmlSourceX = XDocument.Load (await response.Content.ReadAsStreamAsync());
								General.TrackEvent (string.Format ("Download successfull: '{0}'", url));

							} else {
								// log for debugging / Stats
								xmlSourceX = null;
								General.TrackEvent (string.Format ("Could not download '{0}'. Return code: {1}", url, response.StatusCode.ToString ()));


							}
						} else {
							xmlSourceX = null;
							General.TrackEvent (string.Format ("User could not reach '{0}'. Could not download '{1}'", rootURL, filename));
						}
						// wenn nichts gefunden, nächste URL probieren:
						// otherwise try next URL.
						if (xmlSourceX != null) {
							break;
						}
					} catch (Exception e) {
						General.TrackEvent (string.Format ("Error downloading '{0}': {1}", filename, e.Message));
						xmlSourceX = null;
					}
				}
			} else {
				xmlSourceX = null;
				General.TrackEvent ("Could not download file. No URL supplied!");
			}
			return xmlSourceX;
		}

		/// <summary>
		/// Refreshes the Data that your App needs from the Server.
		/// </summary>
		/// <returns>The complete refreshed data.</returns>
		public static async Task<bool> RefreshAllDataFromServer() {
			// The calls run one after another and their results are ignored. True is always
			// returned, so callers cannot tell whether a download failed.
			await ConnectionManager.RefreshAppointmentsFromServer();
			await ConnectionManager.RefreshLocationsFromServer();
			await ConnectionManager.RefreshCategoriesFromServer();
			await ConnectionManager.RefreshImpressumFromServer();
			await ConnectionManager.RefreshAvailableInAppPurchasesFromStore();
			return true;
		}
		public static async Task<bool> RefreshAppointmentsFromServer() {
			// With shortcut "ABC", platform iOS and version "2.1.0", the file name is
			// "ABC-iOS-2-1-0.xml".
			var appOS = CrossDeviceInfo.Current.Platform.ToString ();
			var appVersion = Settings.CurrentAppVersion.Replace (".", "-");

			var appointmentsXml = await ConnectionManager.GetXMLFile(
				String.Format ("{0}-{1}-{2}.xml", Settings.ApplicationShortcut, appOS, appVersion),
				Settings.RootURLs
			);
			// Only a successful download replaces Settings.AppointmentsXML. On failure the stored
			// document is kept and false is returned.
			if (appointmentsXml == null) {
				return false;
			} else {
				Settings.AppointmentsXML = appointmentsXml;
			}

			return true;
		}


		public static async Task<bool> RefreshLocationsFromServer() {
			// Assigns the result directly, so a failed download stores null. The Categories,
			// Impressum and Tags methods do the same.
			Settings.LocationsXML = await ConnectionManager.GetXMLFile(string.Format ("{0}-Locations.xml", Settings.ApplicationShortcut),
				Settings.RootURLs);
			return true;
		}
		public static async Task<bool> RefreshCategoriesFromServer() {
			Settings.CategoriesXML = await ConnectionManager.GetXMLFile(string.Format ("{0}-Categories.xml", Settings.ApplicationShortcut),
				Settings.RootURLs);
			return true;
		}
		public static async Task<bool> RefreshAvailableInAppPurchasesFromStore() {
			var allInAppPurchases = await Sales.GetAllAvailableInAppPurchasesFromStore ();

			// Keeps the previous purchase list when the store returns null.
			if (allInAppPurchases != null) {
				Settings.AllAvailableInAppPurchases = allInAppPurchases;
			}
			return true;
		}


		public static async Task<bool> RefreshImpressumFromServer() {
			Settings.ImpressumXML = await ConnectionManager.GetXMLFile(string.Format ("{0}-Impressum.xml", Settings.ApplicationShortcut),
				Settings.RootURLs);
			return true;
		}
		public static async Task<bool> RefreshTagsFromServer() {
			Settings.TagsXML = await ConnectionManager.GetXMLFile(string.Format ("{0}-TagsFull.xml", Settings.ApplicationShortcut),
				Settings.RootURLs);
			return true;
		}

		public static async Task<XDocument> RefreshTagDetailFromServer(int tagID) {
			// Settings.TagDetailsUrl is the only root tried.
			var dataSource = new List<string>();
			dataSource.Add(Settings.TagDetailsUrl);

			// Calendar 4 and tag 17 give "4-17.xml". The document is returned to the caller, not
			// stored.
			var xDoc = await ConnectionManager.GetXMLFile(string.Format ("{0}-{1}.xml", Settings.CurrentCalendarID.ToString(), tagID.ToString()),
				dataSource);

			return xDoc;
		}

	}
}
