/*
 * Turns the downloaded calendar XML into Appointment objects, and then into the grouped lists with
 * day headers that the app binds to. ComputeAppointment parses one item element.
 * GetAllAppointmentsFromLocal walks every item of a document through it. It applies the license
 * cutoff and the location, category, date, favorite and tag filters taken from Settings, then
 * appends a summary entry for the games it withheld. AppointmentListGrouped splits that list into
 * one group per start day and inserts a shared ad entry at intervals. Favorite state is not held
 * on the objects; it is read from and written back to Settings by appointment ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvonia.Helpers;
using Acr.UserDialogs;

namespace Evvonia.Data
{

	public class Appointment
	{
		public int AppointmentID { get; set; }
		public int CalendarID { get; set; }
		public string Subject { get; set; }
		public string Place { get; set; }
		public string ImageFilename { get; set; }
		public string ImageFilename2 { get; set; }
		public string WebPathImageMatches { get; set; }
		public string WebPathImageApp{ get; set; }
		public string WebPathImageIcons { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public string URL { get; set; }
		public int CategoryID { get; set; }
		public string CategorySubject { get; set; }
		public string Details { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Tags { get; set; }
		/// <summary>
		/// Builds a fresh list on every read by splitting Tags at commas and trimming each part, so
		/// "A, B" gives ["A", "B"]. A null, empty or whitespace Tags gives an empty list, while
		/// "A,,B" keeps an empty string between the two tags.
		/// </summary>
		public List<string> TagList { 
			get { 
				var _myTagList = new List<string> ();
				if (!string.IsNullOrWhiteSpace (Tags)) {
					foreach (string s in Tags.Split(",".ToCharArray())) {
						_myTagList.Add (s.Trim());
					}
				}
				return _myTagList;
			}
		}
		public int CacheImageDays { get; set; }
		public string WebSiteHomepage { get; set; }
		public string SocialMediaSummary { get; set; }
		public string SharingSummary { get; set; }


		/// <summary>
		/// Favorite state lives in Settings.MyFavoriteAppointments, keyed by AppointmentID, so two
		/// instances with the same ID report the same value.
		/// </summary>
		public bool IsFavorite {
			get {
				return Settings.MyFavoriteAppointments.Contains(this.AppointmentID);
			}
			// The list is assigned back to Settings only when membership changes. Setting true on
			// an existing favorite, or false on a non-favorite, leaves Settings untouched.
			set {
				var myFavoriteAppointments = Settings.MyFavoriteAppointments;
				if (myFavoriteAppointments.Contains(this.AppointmentID) && !value) {
					myFavoriteAppointments.Remove (this.AppointmentID);
					Settings.MyFavoriteAppointments = myFavoriteAppointments;
				
				} else if (!myFavoriteAppointments.Contains(this.AppointmentID)) {
					if (value) {
						myFavoriteAppointments.Add (this.AppointmentID);
						Settings.MyFavoriteAppointments = myFavoriteAppointments;				
					}
				}
			}
		}

		/// <summary>
		/// True when any comma-separated tag, after trimming, appears in Settings.MyFavoriteTags.
		/// The loop stops at the first hit.
		/// </summary>
		public bool HasFavoriteTag {
			get {
				var hasFavoriteTag = false;
				foreach (string s in Tags.Split(",".ToCharArray())) {
					if (Settings.MyFavoriteTags.Contains (s.Trim ())) {
						hasFavoriteTag = true;
						break;
					}
				}
				return hasFavoriteTag;
			}
		}
		public string StartToEndDate
		{
			get {
				return General.DateToText (this.StartDate, "Seit ");
			}
		}	
		public string StartDateRelative
		{
			get {
				return General.DateToText (this.StartDate, "Seit ");
			}

		}

		/// <summary>
		/// Reads each field from a child element in Settings.ItemNamespace. A missing element makes
		/// Element return null, so .Value throws and the caller counts the item as faulty. A
		/// present but unparsable number or date becomes 0 or DateTime.MinValue, because TryParse
		/// writes the default on failure.
		/// </summary>
		public static Appointment ComputeAppointment(XElement xe) {
			XNamespace itemNamespace = Settings.ItemNamespace;
			var appointment = new Appointment();
			int i;
			// The variables i, dt and d are reused across fields. TryParse always overwrites its
			// out value, so a failed parse never carries over the previous field's value.
			int.TryParse (xe.Element(itemNamespace + "AppointmentID").Value, out i);
			appointment.AppointmentID = i;
			int.TryParse (xe.Element(itemNamespace + "CalendarID").Value, out i);
			appointment.CalendarID = i;
			appointment.Subject = xe.Element(itemNamespace + "Subject").Value;
			appointment.Place = xe.Element(itemNamespace + "Place").Value;
			appointment.ImageFilename = xe.Element (itemNamespace + "ImageFilename").Value;
			appointment.ImageFilename2 = xe.Element (itemNamespace + "ImageFilename2").Value;
			appointment.WebPathImageMatches  = createURL(xe.Element (itemNamespace + "WebPathImageMatches").Value);
			appointment.WebPathImageApp  = createURL(xe.Element (itemNamespace + "WebPathImageApp").Value);
			appointment.WebPathImageIcons  = createURL(xe.Element (itemNamespace + "WebPathImageIcons").Value);
			DateTime dt;
			DateTime.TryParse(xe.Element(itemNamespace + "StartDate").Value, out dt);
			appointment.StartDate = dt;
			DateTime.TryParse (xe.Element (itemNamespace + "EndDate").Value, out dt);
			appointment.EndDate = dt;
			appointment.URL = xe.Element (itemNamespace + "URL").Value;
			int.TryParse (xe.Element (itemNamespace + "CategoryID").Value, out i);
			appointment.CategoryID = i;
			appointment.CategorySubject = xe.Element (itemNamespace + "CategorySubject").Value;
			appointment.Details = xe.Element (itemNamespace + "Details").Value;
			double d;
			double.TryParse (xe.Element (itemNamespace + "Latitude").Value, out d);
			appointment.Latitude = d;
			double.TryParse (xe.Element (itemNamespace + "Longitude").Value, out d);
			appointment.Longitude = d;
			appointment.Tags = xe.Element (itemNamespace + "Tags").Value;
			// Whole days from today until the end, truncated, plus a week. An end 10.6 days away
			// gives 10 + 7 = 17, and appointments that already ended give smaller or negative
			// values.
			appointment.CacheImageDays = (int)((appointment.EndDate - DateTime.Today).TotalDays)+7;
			appointment.WebSiteHomepage = xe.Element (itemNamespace + "WebSiteHomepage").Value;
			appointment.SocialMediaSummary = xe.Element (itemNamespace + "SocialMediaSummary").Value;
			appointment.SharingSummary = xe.Element (itemNamespace + "SharingSummary").Value;
			return appointment;
		}


		/// <summary>
		/// Takes every filter choice from the user's current Settings.
		/// </summary>
		public static List<Appointment> GetAllAppointmentsFromLocal() {
			return GetAllAppointmentsFromLocal(Settings.ShowFavoritesOnly, Settings.ShowFilteredByLocation, Settings.ShowFilteredByCategory, Settings.MySearchDate);
		}


		/// <summary>
		/// Turns off the favorite, location, category and date filters, so only the license cutoff,
		/// the ended check and the tag match apply.
		/// </summary>
		public static List<Appointment> GetAllAppointmentsFromLocal(List<string> onlyTheseTags) {
			return GetAllAppointmentsFromLocal (false, false, false, DateTime.MinValue, onlyTheseTags, Settings.AppointmentsXML);
		}

		public static List<Appointment> GetAllAppointmentsFromLocal(bool FavoritesOnly) {
			return GetAllAppointmentsFromLocal(FavoritesOnly, Settings.ShowFilteredByLocation, Settings.ShowFilteredByCategory, Settings.MySearchDate);
		}

		public static List<Appointment> GetAllAppointmentsFromLocal(bool FavoritesOnly, bool FilteredByLocation, bool FilteredByCategory, DateTime filterDate) {
			return GetAllAppointmentsFromLocal(FavoritesOnly, FilteredByLocation, FilteredByCategory, filterDate, Settings.MySearchTags, Settings.AppointmentsXML);
		}

		/// <summary>
		/// Items keep document order, which AppointmentListGrouped relies on to form its day
		/// groups. Each item that throws while parsing or filtering is counted and skipped rather
		/// than ending the loop. A null xDoc yields an empty list with no summary entry and no
		/// toast.
		/// </summary>
		public static List<Appointment> GetAllAppointmentsFromLocal(bool FavoritesOnly, bool FilteredByLocation, bool FilteredByCategory, DateTime filterDate, List<string> onlyTheseTags, XDocument xDoc) {

			// Without a license, only appointments starting within this many days of today are
			// shown. With 14, an appointment starting in 20 days is counted as hidden instead.
			var daysNotShowingMsg = Settings.DaysWithoutLicense;

			var appointmentItems = new List<Appointment> ();
			var hasLizenz = Settings.HasValidLicense;
			var errorCount = 0;

			if (xDoc != null) {

				// When a filter is off its list stays empty, so the Contains checks below exclude
				// nothing.
				var myFavoriteAppointments = new List<int>();
				if (FavoritesOnly) {
					myFavoriteAppointments = Settings.MyFavoriteAppointments;
				}
				var myFilteredLocations = new List<string>();
				if (FilteredByLocation) {
					myFilteredLocations = Settings.IgnoreLocations;
				}
				var myFilteredCategories = new List<string>();
				if (FilteredByCategory) {
					myFilteredCategories = Settings.IgnoreCategories;
				}

				var daysNotShowingCount = 0;
				foreach (var itm in xDoc.Descendants("item")) {
					try {
						var newAppointment = Appointment.ComputeAppointment (itm);

						// Hidden appointments are still parsed so they can be counted for the
						// summary message, and they skip every filter below.
						if (newAppointment.StartDate > DateTime.Today.AddDays (daysNotShowingMsg) && !hasLizenz) {
							// has no license to show this game!
							daysNotShowingCount++;
						}

						else if (
							!myFilteredLocations.Contains (newAppointment.Place)
							&& !myFilteredCategories.Contains (newAppointment.CategorySubject)
							&& newAppointment.EndDate > DateTime.Now
						) {
							// filter Date
							if (filterDate == DateTime.MinValue || filterDate.Date == newAppointment.StartDate.Date) {

								// only show favorites?
								if (FavoritesOnly ) {

									// In favorites mode an item qualifies either by its own ID or
									// by carrying any favorite tag.
									if (myFavoriteAppointments.Contains (newAppointment.AppointmentID)) {
										appointmentItems.Add (newAppointment);
									} else if (newAppointment.HasFavoriteTag) {
										appointmentItems.Add (newAppointment);
									}

								}

								//  show only games related to a tag?
								if (!appointmentItems.Contains (newAppointment)) {
									// An item not yet added is accepted if it matches any
									// requested tag. With no tags requested, it is accepted only
									// outside favorites mode, so in favorites mode with search
									// tags a tag match appears even when it is not a favorite.
									if (onlyTheseTags != null && onlyTheseTags.Count > 0) {
										foreach (var tagname in onlyTheseTags) {
											if (newAppointment.TagList.Contains (tagname)) {
												appointmentItems.Add (newAppointment);
												break;
											}
										}

									} else if (!FavoritesOnly) {
										appointmentItems.Add(newAppointment);
									}
								}
							}

						}
					}
					catch (Exception) {
						// Any exception from parsing or filtering lands here, and the toast below
						// reports the total.
						errorCount = errorCount + 1;
					}
				}

				// Runs after all real items, so the summary entry always ends the list.
				if (daysNotShowingCount > 0) {
					var priceInfo = "";

					// We want to show the Year-Subscription info and price.

					// Get prices from all the purchases:
					var allPruchsesFromStore = Settings.AllAvailableInAppPurchases;
					// If several products match, the last one's price wins. With none, priceInfo
					// stays empty and the message has no price sentence.
					if (allPruchsesFromStore != null) {
						foreach (var prod in allPruchsesFromStore) {

							// last year license Info
							if (prod.ProductId.Contains (Sales.LicenseTypes.YearSubscription.ToString ())) {
								priceInfo = $" Eine Jahreslizenz kostet nur {prod.LocalizedPrice} und Du unterstützt damit die Weiterentwicklung dieses Kalenders.";
							}
						}
					}

					var dummyAppo = new Appointment ();
					dummyAppo.AppointmentID = Int32.MaxValue;
					dummyAppo.Details = $"Weitere {daysNotShowingCount.ToString()} Spiele werden Dir nicht angezeigt da Du keine gültige Lizenz hast. Wir zeigen Dir aber kostenlos alle Spiele der nächsten {daysNotShowingMsg.ToString()} Tage an. {priceInfo} Auf der Info-Seite findest Du alle notwendigen Informationen.";
					// Dated on the cutoff day, so grouping files it under that day's header.
					dummyAppo.StartDate = DateTime.Today.AddDays (daysNotShowingMsg);
					dummyAppo.EndDate = DateTime.Today.AddDays (daysNotShowingMsg);
					// This goes through the IsFavorite setter above, so Int32.MaxValue is added to
					// Settings.MyFavoriteAppointments.
					dummyAppo.IsFavorite = true;
					dummyAppo.ImageFilename = "icons/5/DFB_Meisterschale.png";
					dummyAppo.WebPathImageApp = "https://images.example/MissingMatches720.jpg";
					dummyAppo.WebPathImageIcons = "https://images.example/MissingMatches100.jpg";
					dummyAppo.WebPathImageMatches = "https://images.example/MissingMatches.jpg";
					dummyAppo.Subject = $"{daysNotShowingCount.ToString()} weitere Spiele";
					appointmentItems.Add (dummyAppo);

				}

			}

			// Show message about errors to reading the appointments:
			if (errorCount == 1) {
				// One error gets the singular message; more errors get the count.
				UserDialogs.Instance.Toast ("Ein fehlerhafter Termin wird nicht angezeigt.");
			}
			else if (errorCount > 1) {
				UserDialogs.Instance.Toast (errorCount.ToString () + " fehlerhafte Termine werden nicht angezeigt.");
			}

			return appointmentItems;

		}

		// add http:// if missing.
		private static string createURL(string s) {
			if (s.Contains ("http://") || s.Contains ("https://")) {
				return s;
			}
			else if (s.IndexOf ("//", StringComparison.Ordinal) != 0) {
				return $"http://{s}";
			}
			else {
				return $"http:{s}";
			}
		}


	}


	#region "Grouped Item"

	/// <summary>
	/// One day of the list view. LongName holds the header text and ShortName the day offset from
	/// today.
	/// </summary>
	public class AppointmentListGrouped : ObservableCollection<Appointment>
	{
		public string LongName { get; set; }
		public string ShortName { get; set; }

		public static ObservableCollection<AppointmentListGrouped> GetAppointmentList() {
			return GetAppointmentList (Settings.ShowFavoritesOnly, Settings.ShowFilteredByLocation, Settings.ShowFilteredByCategory, Settings.MySearchDate);

		}
		public static ObservableCollection<AppointmentListGrouped> GetAppointmentList(bool favoritesOnly, bool FilteredByLocation, bool FilteredByCategory, DateTime filterDate) {
			var appointmentListGrouped = new ObservableCollection<AppointmentListGrouped>();
			var allAppointments = Appointment.GetAllAppointmentsFromLocal ();

			if (allAppointments.Count > 0) {

				// Because dl starts at 3, the first ad comes before the fifth appointment. After
				// that, one ad follows every seven appointments, coming before the 12th, 19th and
				// so on.
				var dl = 3; // Counter of items since the last ad
				var ad = 0; // Counter of ads added so far

				// The same Appointment instance is inserted for every ad slot, in whatever groups
				// they fall.
				var newAd = new Appointment { Subject = "Werbung" };
				var deCulture = new System.Globalization.CultureInfo ("de-DE");
				var lastDate = DateTime.MinValue;
				AppointmentListGrouped tmpAppointmentGroup = null;

				foreach (var appointment in allAppointments) {


					// A new group opens only when the start day is later than the last one, so the
					// input must be sorted by start date. An earlier day simply joins the current
					// group.
					if (appointment.StartDate.Date > lastDate) {

						if (tmpAppointmentGroup != null) {
							appointmentListGrouped.Add (tmpAppointmentGroup);
						}

						lastDate = appointment.StartDate.Date;

						string hd;

						// The header depends on the distance from today. A date five days out
						// reads "Nächsten <weekday> (dd. MMMM)", a later date this year omits the
						// year, and a date in another year shows it.
						if (lastDate == DateTime.Today) {
							// Dieser Termin ist Heute:
							hd = $"Heute ({lastDate.ToString ("dddd, dd. MMMM", deCulture)})";
						} else if (lastDate == DateTime.Today.AddDays (1)) {
							// Dieser Termin ist morgen:
							hd = $"Morgen ({lastDate.ToString ("dddd, dd. MMMM", deCulture)})";
						} else if (lastDate == DateTime.Today.AddDays (2)) {
							// Dieser Termin ist übermorgen:
							hd = $"Übermorgen ({lastDate.ToString ("dddd, dd. MMMM", deCulture)})";
						} else if (lastDate < DateTime.Today.AddDays (7)) {
							// Innerhalb der nächsten 7 Tage:
							hd = $"{lastDate.ToString ("'Nächsten' dddd (dd. MMMM)", deCulture)}";
						} else if (lastDate.Year == DateTime.Today.Year) {
							// dieses Jahr
							hd = $"{lastDate.ToString ("dddd, dd. MMMM", deCulture)}";
						} else {
							// Weit im Voraus:
							hd = $"{lastDate.ToString ("dddd, dd. MMMM yyyy", deCulture)}";
						}
						// The difference of two dates at midnight is whole days, so ShortName
						// reads e.g. "3" for three days ahead and a negative number for past start
						// days.
						tmpAppointmentGroup = new AppointmentListGrouped {
							LongName = hd,
							ShortName = (lastDate - DateTime.Today).TotalDays.ToString (),
						};
					}

					// Inserted before the current appointment, so an ad may open a day group.
					if (dl >= 7 && Settings.ShowAds ) {
						tmpAppointmentGroup.Add (newAd);
						dl = 0;
						ad++;
					}

					tmpAppointmentGroup.Add (appointment);
					dl++;
				}

				// Adds a trailing ad when at least three appointments followed the last ad.
				if (Settings.ShowAds) {
					// add Appointment at the end of the list if no ads have been added yet.
					if (dl >= 3) {
						tmpAppointmentGroup.Add (newAd);
					}
					else if (ad == 0) {
						tmpAppointmentGroup.Add (newAd);

					}
				}

				// The loop adds a group only when the next one starts, so the last open group is
				// added here.
				if (tmpAppointmentGroup != null && tmpAppointmentGroup.Items.Count > 0)
					appointmentListGrouped.Add (tmpAppointmentGroup);
			}

			return appointmentListGrouped;
		}



	}
	#endregion
}
