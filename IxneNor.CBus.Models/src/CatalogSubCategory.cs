/*
 * Holds one checkable subcategory name, whose checked state is a Variance<bool> starting at false,
 * with Reset and Persist passed on to it.
 */
using ReactiveUI;

namespace IxneNor.CBus.Models
{
    public class CatalogSubCategory : ReactiveObject
    {
        private string _item;
        private Variance<bool> _isChecked;

        public CatalogSubCategory(string item)
        {
            _item = item;
            _isChecked = new Variance<bool>(false);
        }

        public string Item
        {
            get => _item;
            set => this.RaiseAndSetIfChanged(ref _item, value);
        }

        public Variance<bool> IsChecked
        {
            get => _isChecked;
            set => this.RaiseAndSetIfChanged(ref _isChecked, value);
        }

        /// <summary>
        /// With reset true, a new false Variance replaces the old one and raises an IsChecked
        /// change; otherwise the existing object's own Reset is called and no property change is
        /// raised from here.
        /// </summary>
        public void Reset(bool reset = false)
        {
            if (reset)
            {
                IsChecked = new Variance<bool>(false);
            }
            else
            {
                IsChecked.Reset();
            }
        }

        public void Persist()
        {
            IsChecked.Persist();
        }
    }
}
