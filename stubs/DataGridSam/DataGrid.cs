// Stand-in for DataGridSam (not served here): a grid whose first row holds the column titles and whose
// next rows are built from ItemsSource, one cell a visible column, each made from the column's CellTemplate
// with the row's item as its binding context.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace DataGridSam
{
    public class DataGridColumn : BindableObject
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(DataGridColumn), "");

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public GridLength Width { get; set; } = GridLength.Star;
        public bool IsVisible { get; set; } = true;
        public DataTemplate CellTemplate { get; set; }
    }

    [ContentProperty(nameof(Columns))]
    public class DataGrid : Grid
    {
        IEnumerable itemsSource;

        public List<DataGridColumn> Columns { get; } = new List<DataGridColumn>();

        public int HeaderHeight { get; set; }
        public bool HeaderHasBorder { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public double HeaderFontSize { get; set; }
        public Color RowsColor { get; set; }
        public Color RowsTextColor { get; set; }
        public double RowsFontSize { get; set; }
        public Color SelectedRowColor { get; set; }
        public Color TapColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public bool IsWrapped { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnItemsChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged now)
                    now.CollectionChanged += OnItemsChanged;
                Build();
            }
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        /// <summary>Lays out the header row and one row an item; the columns are read only now, after XAML has added them.</summary>
        void Build()
        {
            Children.Clear();
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            if (itemsSource == null)
                return;

            var visible = Columns.FindAll(c => c.IsVisible);
            RowDefinitions.Add(new RowDefinition { Height = HeaderHeight > 0 ? HeaderHeight : GridLength.Auto });
            for (int c = 0; c < visible.Count; c++)
            {
                var column = visible[c];
                ColumnDefinitions.Add(new ColumnDefinition { Width = column.Width });
                var header = new Label { TextColor = HeaderTextColor, BackgroundColor = HeaderBackgroundColor };
                header.SetBinding(Label.TextProperty, new Binding(nameof(DataGridColumn.Title), source: column));
                Children.Add(header, c, 0);
            }

            int row = 1;
            foreach (var item in itemsSource)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int c = 0; c < visible.Count; c++)
                {
                    var cell = (View)visible[c].CellTemplate.CreateContent();
                    cell.BindingContext = item;
                    Children.Add(cell, c, row);
                }
                row++;
            }
        }
    }
}
