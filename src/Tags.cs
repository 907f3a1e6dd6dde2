/*
 * Models tags read from Settings.TagsXML and builds flat or category-grouped tag lists for
 * display. ComputeTag parses one item element, and GetTagDetails, GetAllTagsFromLocal and
 * TagListGrouped.GetTagList each walk the document's items through it. Favorite state lives in
 * Settings.MyFavoriteTags, keyed by tag name. Image URLs come from filling a template from
 * Settings with a normalized form of the name.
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
	public class Tag { 
		public int TagID { get; set; }
		public string TagName { get; set; }
		public string Category { get; set; }

		/// <summary>
		/// Replaces the "[tagname]" marker in the configured template with CreateURLName(TagName).
		/// </summary>
		public string Thumbnail { get { return Settings.TagsIconsUrl.Replace("[tagname]", CreateURLName(TagName)); } }
		public string LogoURL { get { return Settings.TagsIconsLargeUrl.Replace("[tagname]", CreateURLName(TagName)); } }
		/// <summary>
		/// Same pattern as appointment favorites, keyed by TagName: Settings is written back only
		/// when membership changes.
		/// </summary>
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

		/// <summary>
		/// Lowercases first, then maps spaces, umlauts and ß, so "Ölfeld Süd" becomes
		/// "oelfeld_sued". A null name throws.
		/// </summary>
		public static string CreateURLName(string tagName) {
			return tagName.ToLower().Replace(" ", "_").Replace("ä","ae").Replace("ö","oe").Replace("ü","ue").Replace("ß","ss");

		}

		public static Tag ComputeTag(XElement xe) {
			XNamespace itemNamespace = Settings.ItemNamespace;
			var tag = new Tag();

			// A missing TagID gives -1, while a non-numeric one throws FormatException from
			// Convert.ToInt32. A missing TagName or Category throws on .Value.
			if (xe.Element(itemNamespace + "TagID") == null) {
				tag.TagID = -1;
			} else {
				tag.TagID = Convert.ToInt32(xe.Element(itemNamespace + "TagID").Value);
			}
			tag.TagName = xe.Element(itemNamespace + "TagName").Value;
			tag.Category = xe.Element(itemNamespace + "Category").Value;

			return tag;
		}
		/// <summary>
		/// Returns the first item whose TagName matches exactly, case-sensitive. Malformed items
		/// are skipped silently. Returns null when nothing matches or no tag document is stored.
		/// </summary>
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

		/// <summary>
		/// Items that throw are counted and reported by toast. A null xDoc gives an empty list.
		/// </summary>
		public static List<Tag>  GetAllTagsFromLocal(bool FavoritesOnly, XDocument xDoc) {

			var tagItems = new List<Tag> ();
			var errorCount = 0;

			if (xDoc != null) {

				var myFavoriteTags = new List<string>();
				if (FavoritesOnly) {
					myFavoriteTags = Settings.MyFavoriteTags;
				}
				foreach (var itm in xDoc.Descendants("item")) {
					try {
						var newTag = Tag.ComputeTag (itm);
						if (!FavoritesOnly) {
							tagItems.Add (newTag);
						} else if (myFavoriteTags.Contains (newTag.TagName)) {
							tagItems.Add (newTag);
						}
					}
					catch (Exception) {
						errorCount = errorCount + 1;
					}
				}
			}

			// Show message about errors to reading the appointments:
			if (errorCount == 1) {
				UserDialogs.Instance.Toast ("Ein fehlerhafter Termin wird nicht angezeigt.");
			}
			else if (errorCount > 1) {
				UserDialogs.Instance.Toast (errorCount.ToString () + " fehlerhafte Termine werden nicht angezeigt.");
			}

			return tagItems;

		}
	}

	#region "Grouped Item"

	public class TagListGrouped : ObservableCollection<Tag>
	{
		public string LongName { get; set; }
		public string ShortName { get; set; }

		public static ObservableCollection<TagListGrouped> GetTagList(bool favoritesOnly) {
			var xDoc = Settings.TagsXML;
			var tagListGrouped = new ObservableCollection<TagListGrouped>();
			var myCategories = Settings.TagCategories;

			// Uses Settings.TagCategories when it has entries. Otherwise it collects the
			// document's distinct categories and sorts them.
			if (myCategories == null || myCategories.Count == 0) {
				if (xDoc != null) {

					myCategories = new List<string> ();

					foreach (var itm in xDoc.Descendants("item")) {
						// ComputeTag is not inside try here, so a malformed item's exception
						// reaches the caller of GetTagList.
						var newTag = Tag.ComputeTag (itm);
						if (!myCategories.Contains (newTag.Category)) {
							myCategories.Add (newTag.Category);
						}
					}
					myCategories.Sort ();
				}

			} 

			if (myCategories != null) {

				// Group index equals category index, and ShortName holds that index as text.
				var tagGroups = new TagListGrouped [myCategories.Count];
				for (int i = 0; i < myCategories.Count; i++) {
					tagGroups[i] = new TagListGrouped { LongName = myCategories[i], ShortName = i.ToString() };
				}

				// add all tags to the right group
				if (xDoc != null) {
					foreach (var itm in xDoc.Descendants("item")) {
						var newTag = Tag.ComputeTag (itm);

						for (int i = 0; i < myCategories.Count; i++) {
							// Each tag goes into the first group whose name equals its category. A
							// tag matching no category lands in the last group. In favorites mode,
							// non-favorite tags are never placed.
							if (newTag.IsFavorite || !favoritesOnly) {
								// show all or favorites only
								if (newTag.Category == tagGroups[i].LongName || i == myCategories.Count - 1) {
									tagGroups[i].Add(newTag);
									break;
								}
							}
						}
					}
				}

				// Drops empty groups and keeps category order.
				for (int i = 0; i < myCategories.Count; i++) {
					if (tagGroups[i].Count > 0) {
						tagListGrouped.Add (tagGroups [i]);
					}
				}

			}

			return tagListGrouped;

		}



	}
	#endregion
}
