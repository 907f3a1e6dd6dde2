/*
 * Puts every category from Category.GetAllCategoriesFromLocal into a single group with fixed long
 * and short names, and returns that group as the only entry of a new collection.
 */
using System.Collections.ObjectModel;

namespace Evvonia.Data
{
    public class CategoryListGrouped : ObservableCollection<Category>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

        public static ObservableCollection<CategoryListGrouped> GetCategoryList(bool favoritesOnly)
        {
            var categoryList = new ObservableCollection<CategoryListGrouped>();

            var categories = Category.GetAllCategoriesFromLocal(favoritesOnly);

            // When no categories come back, the result is an empty collection with no group at
            // all.
            if (categories.Count > 0)
            {
                var group = new CategoryListGrouped();
                group.LongName = "Kategorien";
                group.ShortName = "1";

                foreach (var item in categories)
                {
                    group.Add(item);

                }
                categoryList.Add(group);
            }

            return categoryList;
        }
    }
}
