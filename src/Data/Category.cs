/*
 * Builds Category objects from the "Category" elements of an XML document and ties each one's
 * checked state to the list in Helpers.Settings.IgnoreCategories. Reading IsChecked gives true
 * when the name is absent from that list. Setting it adds or removes the name and assigns the list
 * back to the setting. GetAllCategoriesFromLocal walks every Category descendant, can skip ignored
 * names, and reports elements that throw with one toast after the loop.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Evvonia.Data
{
    public class Category
    {
        public string CategoryName { get; set; }

        public Category(string categoryName)
        {
            CategoryName = categoryName;
        }

        /// <summary>
        /// Setting a value that already matches the list, such as true for a name not in it,
        /// changes nothing and leaves the setting unassigned.
        /// </summary>
        public bool IsChecked
        {
            get { return !Helpers.Settings.IgnoreCategories.Contains(CategoryName); }
            set
            {
                var ignoreCategories = Helpers.Settings.IgnoreCategories;

                if (ignoreCategories.Contains(CategoryName))
                {
                    if (value == true)
                    {
                        ignoreCategories.Remove(CategoryName);
                        Helpers.Settings.IgnoreCategories = ignoreCategories;
                        return;
                    }
                }
                else
                {
                    if (value == false)
                    {
                        ignoreCategories.Add(CategoryName);
                        Helpers.Settings.IgnoreCategories = ignoreCategories;
                    }
                }
            }
        }

        /// <summary>
        /// Reads from the document held in Helpers.Settings.CategoriesXML.
        /// </summary>
        public static List<Category> GetAllCategoriesFromLocal(bool FavoritesOnly)
        {
            return GetAllCategoriesFromLocal(FavoritesOnly, Helpers.Settings.CategoriesXML);
        }

        /// <summary>
        /// With FavoritesOnly false, an empty list stands in for the ignore list, so every element
        /// is taken. With true, elements A, B, C and ignore list [B] give A and C. A null document
        /// yields an empty list and no toast.
        /// </summary>
        public static List<Category> GetAllCategoriesFromLocal(bool FavoritesOnly, XDocument xDoc)
        {
            var categories = new List<Category>();

            var elementErrorCounter = 0;

            if (xDoc != null)
            {

                List<string> ignoreCategories;

                if (FavoritesOnly)
                {
                    ignoreCategories = Helpers.Settings.IgnoreCategories;
                }
                else
                {
                    ignoreCategories = new List<string>();
                }

                foreach (var xElement in xDoc.Descendants("Category"))
                {
                    try
                    {
                        if (FavoritesOnly == false || !ignoreCategories.Contains(xElement.Value))
                        {
                            categories.Add(new Category(xElement.Value));
                        }
                    }
                    catch (Exception)
                    {
                        elementErrorCounter++;
                    }
                }
            }

            if (elementErrorCounter == 1)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Ein fehlerhafter Eintrag wird nicht angezeigt.");
            }
            else if (elementErrorCounter > 1)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast(elementErrorCounter + " fehlerhafte Einträge werden nicht angezeigt.");
            }

            return categories;
        }
    }
}
