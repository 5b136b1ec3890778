// Stand-in for Xamarin.Forms (not the real library): layouts keep their children in order (with Parent),
// Grid keeps its definitions and the attached Row/Column/RowSpan/ColumnSpan; nothing is measured.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    // A child list that sets and clears Parent
    class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;

        public ElementCollection(Element owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            // Only Parent is set; unlike Xamarin.Forms, adding or removing a child raises no
            // ChildAdded or ChildRemoved event and invalidates no layout.
            base.InsertItem(index, item);
            item.Parent = owner;
        }

        protected override void SetItem(int index, T item)
        {
            Release(this[index]);
            base.SetItem(index, item);
            item.Parent = owner;
        }

        protected override void RemoveItem(int index)
        {
            Release(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                Release(item);
            }
            base.ClearItems();
        }

        void Release(T item)
        {
            if (item.Parent == owner)
            {
                item.Parent = null;
            }
        }
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }

        internal static IReadOnlyList<Element> One(Element content)
        {
            return content == null ? new Element[0] : new[] { content };
        }

        internal static void Adopt(Element parent, Element old, Element content)
        {
            if (old != null && old.Parent == parent)
            {
                old.Parent = null;
            }
            if (content != null)
            {
                content.Parent = parent;
            }
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        IList<T> children;

        public IList<T> Children => children ?? (children = CreateChildren());

        public override IReadOnlyList<Element> LogicalChildren => new List<T>(Children);

        internal virtual IList<T> CreateChildren()
        {
            return new ElementCollection<T>(this);
        }
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class ContentView : Layout
    {
        View content;

        public View Content
        {
            get { return content; }
            set
            {
                Adopt(this, content, value);
                content = value;
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => One(content);
    }

    public class Frame : ContentView
    {
        public Frame()
        {
            Padding = 20;
        }

        public bool HasShadow { get; set; } = true;
        public float CornerRadius { get; set; } = -1;
    }

    public class ScrollView : Layout
    {
        View content;

        public ScrollOrientation Orientation { get; set; }

        public View Content
        {
            get { return content; }
            set
            {
                Adopt(this, content, value);
                content = value;
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => One(content);
    }

    public sealed class RowDefinition
    {
        public GridLength Height { get; set; } = GridLength.Star;
    }

    public sealed class ColumnDefinition
    {
        public GridLength Width { get; set; } = GridLength.Star;
    }

    public sealed class RowDefinitionCollection : Collection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : Collection<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        /// <summary>
        /// No validation is attached, so a negative Row or Column, or a span below 1, is stored as
        /// given; Xamarin.Forms rejects such values with an ArgumentException.
        /// </summary>
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), typeof(Grid), 1);

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
        }

        class GridChildren : ElementCollection<View>, IGridList<View>
        {
            public GridChildren(Grid owner) : base(owner)
            {
            }

            public void Add(View view, int left, int top)
            {
                // Sets only Column and Row and accepts negative positions; Xamarin.Forms throws
                // ArgumentOutOfRangeException for a negative left or top and also sets both spans
                // to 1.
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }
        }

        public new IGridList<View> Children => (IGridList<View>)base.Children;
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get; set; } = 6;
        public double ColumnSpacing { get; set; } = 6;

        internal override IList<View> CreateChildren()
        {
            return new GridChildren(this);
        }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);
    }
}
