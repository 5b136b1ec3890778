/*
 * Builds a tab strip and a content area from the public childrens collection: each added
 * TabbedViewContent gets a title cell with an underline and a TouchBox, and its view is stacked
 * into contentContainer. titleIndList and contentList run in step with the children of the two
 * containers, index for index, so one index addresses a tab in all four lists. Tapping a title
 * shows only that tab, and the title strip is visible only while more than one tab exists.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace PrinoVia.Core.CustomRenderers
{
    public class TabbedViewContent
    {
        public string title { get; set; } = "";
        public View content { get; set; }
    }
	public partial class TabbedView : ContentView
	{
        /// <summary>
        /// Callers add or remove tabs here, and the view reacts only through the CollectionChanged
        /// events it raises.
        /// </summary>
        public ObservableCollection<TabbedViewContent> childrens = new ObservableCollection<TabbedViewContent>();

        ObservableCollection<BoxView> titleIndList = new ObservableCollection<BoxView>();
        ObservableCollection<View> contentList = new ObservableCollection<View>();
        public TabbedView()
        {
            InitializeComponent();
            childrens.CollectionChanged -= Childrens_CollectionChanged;
            childrens.CollectionChanged += Childrens_CollectionChanged;
        }

        void Childrens_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset, as from Clear(), empties all four lists together so their indexes stay
            // aligned.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                titleIndList.Clear();
                contentList.Clear();
                contentContainer.Children.Clear();
                titleContainer.Children.Clear();
            }
            else if (e.OldItems != null)
            {
                // A removal is applied at the single position OldStartingIndex in each of the four
                // lists.
                titleIndList.RemoveAt(e.OldStartingIndex);
                contentList.RemoveAt(e.OldStartingIndex);
                contentContainer.Children.RemoveAt(e.OldStartingIndex);
                titleContainer.Children.RemoveAt(e.OldStartingIndex);
            }
            if (e.NewItems != null)
            { 
                foreach(TabbedViewContent contentItem in e.NewItems)
                {
                    Grid tabButtonContainer = new Grid { HeightRequest = 40 };

                    Label title = new Label { Text = contentItem.title, TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(10, 0), FontSize = 14 };
                    tabButtonContainer.Children.Add(title);

                    BoxView titleInd = new BoxView { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.End, HeightRequest = 2, Color = Color.White };
                    tabButtonContainer.Children.Add(titleInd);
                    titleIndList.Insert(e.NewStartingIndex, titleInd);

                    TouchBox button = new TouchBox { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
                    // The insert position in the lists and containers; for an Add at the end it
                    // equals the previous tab count.
                    int contentIndex = e.NewStartingIndex;
                    button.Click += (o, s) =>
                    {
                        // The index is looked up when the tab is tapped, so it still matches after
                        // earlier tabs are inserted or removed.
                        updateContent(contentList.IndexOf(contentItem.content));
                    };
                    tabButtonContainer.Children.Add(button);
                    titleContainer.Children.Insert(contentIndex, tabButtonContainer);
                    contentList.Insert(contentIndex, contentItem.content);
                    contentContainer.Children.Insert(contentIndex, contentList[contentIndex]);

                    // A tab inserted at index 0 starts visible with its underline, and a tab
                    // inserted anywhere else starts hidden.
                    if (contentIndex != 0)
                    {
                        contentList[contentIndex].IsVisible = false;
                        titleIndList[contentIndex].IsVisible = false;
                    }
                    else
                    {
                        contentList[contentIndex].IsVisible = true;
                        titleIndList[contentIndex].IsVisible = true;
                    }
                }
            }
            // With one tab or none the title strip is hidden, because there is nothing to switch
            // to.
            if (titleContainer.Children.Count > 1 && !titleScrollView.IsVisible)
            {
                titleScrollView.IsVisible = true;
            }
            else if (titleContainer.Children.Count <= 1 && titleScrollView.IsVisible)
            {
                titleScrollView.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the content and underline at index id and hides every other tab; an id out of
        /// range, such as -1 from IndexOf, hides them all.
        /// </summary>
        public void updateContent(int id)
        {
            for(var i = 0; i < contentList.Count; i++)
            {
                if (id == i)
                {
                    titleIndList[i].IsVisible = true;
                    contentList[i].IsVisible = true;
                }
                else
                {
                   titleIndList[i].IsVisible = false;
                   contentList[i].IsVisible = false;
                }
            }
        }
	}
}
