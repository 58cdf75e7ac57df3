// Stand-in for SegmentedControl.FormsPlugin's segmented control, which NuGet does not serve
// here: a row of options of which one is selected, raising ValueChanged with the new index.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class SegmentedControl : View
    {
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(
            nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((SegmentedControl)bindable).ValueChanged?.Invoke(bindable, (int)newValue));

        public IList<SegmentedControlOption> Children { get; } = new List<SegmentedControlOption>();

        public int SelectedSegment
        {
            get => (int)GetValue(SelectedSegmentProperty);
            set => SetValue(SelectedSegmentProperty, value);
        }

        public Color TintColor { get; set; }

        public Color SelectedTextColor { get; set; }

        public event EventHandler<int> ValueChanged;
    }

    public class SegmentedControlOption
    {
        public string Text { get; set; }
    }
}
