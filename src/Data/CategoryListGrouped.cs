using System.Collections.ObjectModel;

namespace Evvonia.Data
{
    public class CategoryListGrouped : ObservableCollection<Category>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

        public static ObservableCollection<CategoryListGrouped> GetCategoryList(bool favoritesOnly)
        {
            var planList = new ObservableCollection<CategoryListGrouped>();

            var planItems = Category.GetAllCategoriesFromLocal(favoritesOnly);

            if (planItems.Count > 0)
            {
                var plan = new CategoryListGrouped();
                plan.LongName = "Kategorien";
                plan.ShortName = "1";

                foreach (var item in planItems)
                {
                    plan.Add(item);

                }
                planList.Add(plan);
            }

            return planList;
        }
    }
}
