// Stand-in for Xamarin.Forms' Android platform (see Forms.cs): the activity that shows a Xamarin.Forms
// application's page, drawn as Android views of the stand-in.
using System.Collections;
using System.Linq;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        Application application;
        bool redrawPosted;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Xamarin.Forms.Application.Current = application;
            application.MainPage.PropertyChanged += (_, _) => Redraw();
            application.MainPage.DescendantAdded += (_, e) => Watch(e.Element);
            foreach (var element in application.MainPage.Descendants())
                Watch(element);
            SetContentView(Render(application.MainPage));
            ((IPageController)application.MainPage).SendAppearing();
        }

        protected override void OnDestroy()
        {
            if (application != null)
                ((IPageController)application.MainPage).SendDisappearing();
            base.OnDestroy();
        }

        void Watch(Element element) => element.PropertyChanged += (_, _) => Redraw();

        /// <summary>The page's views made again once the changes of this turn of the main thread are done.</summary>
        void Redraw()
        {
            if (redrawPosted)
                return;
            redrawPosted = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                redrawPosted = false;
                SetContentView(Render(application.MainPage));
            });
        }

        AView Render(Element element)
        {
            switch (element)
            {
                case ContentPage page:
                    return Render(page.Content);
                case ContentView view:
                    return Render(view.Content);
                case Label label:
                    return new TextView(this) { Text = label.Text ?? label.FormattedText?.ToString() };
                case Button button:
                    var b = new global::Android.Widget.Button(this) { Text = button.Text, Enabled = button.IsEnabled };
                    b.Click += (_, _) => ((IButtonController)button).SendClicked();
                    return b;
                case SearchBar search:
                    var query = new EditText(this) { Text = search.Text, Hint = search.Placeholder };
                    query.TextChanged += (_, _) => search.Text = query.Text;
                    return query;
                case InputView input:
                    var edit = new EditText(this) { Text = (input as Entry)?.Text ?? (input as Editor)?.Text, Hint = (input as Entry)?.Placeholder };
                    edit.TextChanged += (_, _) => input.SetValue(input is Entry ? Entry.TextProperty : Editor.TextProperty, edit.Text);
                    return edit;
                case ActivityIndicator indicator:
                    return new global::Android.Widget.ProgressBar(this) { Visibility = indicator.IsRunning ? ViewStates.Visible : ViewStates.Gone };
                case ListView list:
                    return RenderList(list);
                case Layout<View> layout:
                    var group = new LinearLayout(this) { Orientation = Orientation.Vertical };
                    foreach (var child in layout.Children.Where(c => c.IsVisible))
                        group.AddView(Render(child));
                    return group;
                default:
                    return new AView(this);
            }
        }

        /// <summary>Each group's header, then its items' cells, as rows; a row's tap is the ListView's.</summary>
        AView RenderList(ListView list)
        {
            var rows = new LinearLayout(this) { Orientation = Orientation.Vertical };
            var groups = list.IsGroupingEnabled ? (list.ItemsSource ?? new object[0]).Cast<object>().ToList() : new System.Collections.Generic.List<object> { list.ItemsSource ?? new object[0] };
            for (var g = 0; g < groups.Count; g++)
            {
                if (list.IsGroupingEnabled)
                    rows.AddView(new TextView(this) { Text = groups[g].GetType().GetProperty("GroupByLetter")?.GetValue(groups[g])?.ToString() ?? list.GroupDisplayBinding?.ToString() });
                var items = ((IEnumerable)groups[g]).Cast<object>().ToList();
                for (var i = 0; i < items.Count; i++)
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(items[i], list) : list.ItemTemplate;
                    var cell = template == null ? new TextCell { Text = items[i]?.ToString() } : (Cell)template.CreateContent();
                    cell.BindingContext = items[i];
                    cell.Parent = list;
                    var row = cell is ViewCell viewCell ? Render(viewCell.View) : new TextView(this) { Text = (cell as TextCell)?.Text };
                    var (groupIndex, inGroupIndex) = (g, i);
                    row.Click += (_, _) => list.NotifyRowTapped(groupIndex, inGroupIndex, cell);
                    rows.AddView(row);
                }
            }
            return rows;
        }
    }
}
