using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Evvonia.Helpers;
using Acr.UserDialogs;

namespace Evvonia.Data
{
	public class Tag { 
		public int TagID { get; set; }
		public string TagName { get; set; }
		public string Category { get; set; }

		public string Thumbnail { get { return Settings.TagsIconsUrl.Replace("[tagname]", CreateURLName(TagName)); } }
		public string LogoURL { get { return Settings.TagsIconsLargeUrl.Replace("[tagname]", CreateURLName(TagName)); } }
		public   bool IsFavorite {
			get {
				return Settings.MyFavoriteTags.Contains (this.TagName);
			}
			set {
				var myFavoriteTags = Settings.MyFavoriteTags;
				if (myFavoriteTags.Contains (this.TagName) && !value) {
					myFavoriteTags.Remove (this.TagName);
					Settings.MyFavoriteTags = myFavoriteTags;

				} else if (!myFavoriteTags.Contains (this.TagName)) {
					if (value) {
						myFavoriteTags.Add (this.TagName);
						Settings.MyFavoriteTags = myFavoriteTags;
					}
				}
			}
		}

		public static string CreateURLName(string tagName) {
			return tagName.ToLower().Replace(" ", "_").Replace("ä","ae").Replace("ö","oe").Replace("ü","ue").Replace("ß","ss");

		}

		public static Tag ComputeTag(XElement xe) {
			XNamespace empNameSpace = (XNamespace)Settings.ItemNamespace;
			var appointment = new Tag();

			if (xe.Element(empNameSpace + "TagID") == null) {
				appointment.TagID = -1;
			} else {
				appointment.TagID = Convert.ToInt32(xe.Element(empNameSpace + "TagID").Value);
			}
			appointment.TagName = xe.Element(empNameSpace + "TagName").Value;
			appointment.Category = xe.Element(empNameSpace + "Category").Value;

			return appointment;
		}
		public static Tag GetTagDetails(string tagName) {
			if (Settings.TagsXML != null) {
				foreach (var itm in Settings.TagsXML.Descendants("item")) {
					try {
						var newTag = Tag.ComputeTag (itm);
						if (newTag.TagName == tagName) {
							return newTag;
						}

					}
					catch (Exception) {
					}
				}

			}
			return null;

		}
		public static List<Tag> GetAllTagsFromLocal(bool FavoritesOnly) {
			return GetAllTagsFromLocal(FavoritesOnly, Settings.TagsXML);
		}

		public static List<Tag>  GetAllTagsFromLocal(bool FavoritesOnly, XDocument xDoc) {

			var appointmentItems = new List<Tag> ();
			var errortCount = 0;

			if (xDoc != null) {

				var myFavoriteTags = new List<string>();
				if (FavoritesOnly) {
					myFavoriteTags = Settings.MyFavoriteTags;
				}
				foreach (var itm in xDoc.Descendants("item")) {
					try {
						var newTag = Tag.ComputeTag (itm);
						if (!FavoritesOnly) {
							appointmentItems.Add (newTag);
						} else if (myFavoriteTags.Contains (newTag.TagName)) {
							appointmentItems.Add (newTag);
						}
					}
					catch (Exception) {
						errortCount = errortCount + 1;
					}
				}
			}

			// Show message about errors to reading the appointments:
			if (errortCount == 1) {
				UserDialogs.Instance.Toast ("Ein fehlerhafter Termin wird nicht angezeigt.");
			}
			else if (errortCount > 1) {
				UserDialogs.Instance.Toast (errortCount.ToString () + " fehlerhafte Termine werden nicht angezeigt.");
			}

			return appointmentItems;

		}
	}

	#region "Grouped Item"

	public class TagListGrouped : ObservableCollection<Tag>
	{
		public string LongName { get; set; }
		public string ShortName { get; set; }

		public static ObservableCollection<TagListGrouped> GetTagList(bool favoritesOnly) {
			var xDoc = Settings.TagsXML;
			var employeeListGrouped = new ObservableCollection<TagListGrouped>();
			var myCategories = Settings.TagCategories;

			if (myCategories == null || myCategories.Count == 0) {
				if (xDoc != null) {

					myCategories = new List<string> ();

					foreach (var itm in xDoc.Descendants("item")) {
						var newTag = Tag.ComputeTag (itm);
						if (!myCategories.Contains (newTag.Category)) {
							myCategories.Add (newTag.Category);
						}
					}
					myCategories.Sort ();
				}

			} 

			if (myCategories != null) {

				var employeeListGrouped2 = new TagListGrouped [myCategories.Count];
				for (int i = 0; i < myCategories.Count; i++) {
					employeeListGrouped2[i] = new TagListGrouped { LongName = myCategories[i], ShortName = (i).ToString() };
				}

				// add all tags to the right group
				if (xDoc != null) {
					foreach (var itm in xDoc.Descendants("item")) {
						var newTag = Tag.ComputeTag (itm);

						for (int i = 0; i < myCategories.Count; i++) {
							if (newTag.IsFavorite || !favoritesOnly) {
								// show all or favorites only
								if (newTag.Category == employeeListGrouped2[i].LongName || i == myCategories.Count - 1) {
									employeeListGrouped2[i].Add(newTag);
									break;
								}
							}
						}
					}
				}

				for (int i = 0; i < myCategories.Count; i++) {
					if (employeeListGrouped2[i].Count > 0) {
						employeeListGrouped.Add (employeeListGrouped2 [i]);
					}
				}

			}

			return employeeListGrouped;

		}



	}
	#endregion
}
