/*
 * Renders a page listing templates and folders: either the root of all templates or the items of
 * one folder. Tapping a template opens a new form, and tapping a folder opens that folder.
 * OnParametersSet picks the list from the navigation manager's page parameters, sorts it by name,
 * subscribes to its changes and asks the template manager to refresh on a worker thread. A
 * Virtualize component pulls rows through LoadItems, which reads whatever folderItems holds at
 * that moment. When the list changes, Items_CollectionChanged re-sorts it and refreshes the view
 * on the UI thread, and Dispose removes both event subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MudBlazor;
using Mobile.UI.Components;
using Mobile.UI.Shared;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;


namespace Mobile.UI.Pages.SelectTemplate
{
	[Route( "/templatesinfolder" )]
	[Route( "/templates" )]
	public class SelectTemplateInFolder : ComponentBase , IDisposable
	{
		/// <summary>
		/// Added as a value-less attribute on every element this page opens, including the
		/// placeholder image written as raw markup.
		/// </summary>
		private const string ScopeAttribute = "b-2ken5cljlt";
		private const string ThumbnailPlaceholder = "images/thumbnail.png";
		private const string SearchIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>";
		private const string DownloadIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>";

		[Inject]
		private NavigationManager navigationManager { get; set; }
		
		[Inject]
		private TemplateListManager templateListManager { get; set; }

		[Inject]
		private Microsoft.AspNetCore.Components.NavigationManager uriHelper { get; set; }

		/// <summary>
		/// Captured during rendering, so it stays null until the list has rendered once; every use
		/// checks for null.
		/// </summary>
		private Virtualize<IListItem> virtualizeComponent;

		private FolderListViewModel selectedFolder;
		/// <summary>
		/// The list currently shown. It is either the shared root list from the template manager or
		/// a folder's own Items, and it is sorted in place.
		/// </summary>
		private ObservableRangeCollection<IListItem> folderItems;

		private class TemplateListComparer : IComparer<IListItem>
		{
			public int Compare( IListItem listItem1 , IListItem listItem2 )
			{
				// Culture-sensitive ordering by Name; the root list holds folders as well as templates.
				return listItem1.Name.CompareTo( listItem2.Name );
			}
		}

		protected override void BuildRenderTree( RenderTreeBuilder builder )
		{
			builder.OpenComponent<Header>( 0 );
			// On the root list selectedFolder is null, so the header gets a null title.
			builder.AddComponentParameter( 1 , "Title" , selectedFolder?.Name );
			builder.AddComponentParameter( 2 , "ChildContent" , (RenderFragment)BuildHeaderContent );
			builder.CloseComponent();
			builder.AddMarkupContent( 3 , "\r\n\r\n" );

			builder.OpenElement( 4 , "main" );
			builder.AddAttribute( 5 , "class" , "template-list" );
			builder.AddAttribute( 6 , ScopeAttribute );
			// The boundary wraps only the list, so an exception thrown while rendering the list
			// stays inside it and leaves the header in place.
			builder.OpenComponent<ErrorBoundary>( 7 );
			builder.AddComponentParameter( 8 , "ChildContent" , (RenderFragment)BuildTemplateList );
			builder.CloseComponent();
			builder.CloseElement();
		}

		private void BuildHeaderContent( RenderTreeBuilder builder )
		{
			builder.OpenComponent<MudIconButton>( 0 );
			builder.AddComponentParameter( 1 , "Icon" , SearchIcon );
			builder.AddComponentParameter( 2 , "Color" , Color.Inherit );
			builder.AddComponentParameter( 3 , "OnClick" , EventCallback.Factory.Create<MouseEventArgs>( this , () => navigationManager.NavigateToSearch() ) );
			builder.CloseComponent();
		}

		private void BuildTemplateList( RenderTreeBuilder builder )
		{
			builder.OpenElement( 0 , "div" );
			builder.AddAttribute( 1 , "class" , "list-wrapper" );
			builder.AddAttribute( 2 , ScopeAttribute );
			builder.OpenComponent<Virtualize<IListItem>>( 3 );
			builder.AddComponentParameter( 4 , "ItemsProvider" , new ItemsProviderDelegate<IListItem>( LoadItems ) );
			// ItemSize is the estimated row height in pixels that Virtualize uses to place rows.
			// OverscanCount renders four extra items beyond the visible area.
			builder.AddComponentParameter( 5 , "ItemSize" , 50f );
			builder.AddComponentParameter( 6 , "OverscanCount" , 4 );
			builder.AddComponentParameter( 7 , "ChildContent" , (RenderFragment<IListItem>)BuildItem );
			// Kept so that OnParametersSet and the collection-change handler can make the list ask
			// LoadItems again.
			builder.AddComponentReferenceCapture( 8 , component => virtualizeComponent = (Virtualize<IListItem>)component );
			builder.CloseComponent();
			builder.CloseElement();
		}

		private RenderFragment BuildItem( IListItem item )
		{
			// The template and folder branches use separate sequence numbers, so the diff can tell
			// the two shapes apart when a row changes kind.
			return builder => {
				if ( item is TemplateListViewModel template )
				{
					builder.OpenElement( 0 , "a" );
					builder.AddAttribute( 1 , "class" , "item template use-clicked" );
					builder.AddAttribute( 2 , "onclick" , EventCallback.Factory.Create<MouseEventArgs>( this , () => ItemClicked( item ) ) );
					builder.AddAttribute( 3 , ScopeAttribute );
					// Rows are keyed by template Id, and folders further down are keyed by Name.
					// Blazor rejects duplicate sibling keys, so these must differ within one list.
					builder.SetKey( template.Id );

					builder.OpenElement( 4 , "div" );
					builder.AddAttribute( 5 , "class" , "thumbnail" );
					builder.AddAttribute( 6 , ScopeAttribute );
					if ( string.IsNullOrEmpty( template.ThumbPath ) )
					{
						// A template with no thumbnail path gets the static placeholder image.
						// Otherwise StreamedImage loads the image and shows the same placeholder
						// while it loads.
						builder.AddMarkupContent( 7 , "<img src=\"" + ThumbnailPlaceholder + "\" " + ScopeAttribute + ">" );
					}
					else
					{
						builder.OpenComponent<StreamedImage>( 8 );
						builder.AddComponentParameter( 9 , "ImageLocation" , template.ThumbPath );
						builder.AddComponentParameter( 10 , "LoadingSrc" , ThumbnailPlaceholder );
						builder.CloseComponent();
					}
					builder.CloseElement();
					builder.AddMarkupContent( 11 , "\r\n\t\t\t\t\t\t" );

					builder.OpenElement( 12 , "div" );
					builder.AddAttribute( 13 , "class" , "content" );
					builder.AddAttribute( 14 , ScopeAttribute );
					builder.AddContent( 15 , item.Name );
					builder.CloseElement();

					// The download icon marks templates whose AllFilesExist is false.
					if ( !template.AllFilesExist )
					{
						builder.OpenElement( 16 , "div" );
						builder.AddAttribute( 17 , "class" , "download-icon" );
						builder.AddAttribute( 18 , ScopeAttribute );
						builder.OpenComponent<MudIcon>( 19 );
						builder.AddComponentParameter( 20 , "Icon" , DownloadIcon );
						builder.AddComponentParameter( 21 , "Size" , Size.Small );
						builder.CloseComponent();
						builder.CloseElement();
					}
					builder.CloseElement();
				}
				else if ( item is FolderListViewModel folder )
				{
					builder.OpenElement( 22 , "a" );
					builder.AddAttribute( 23 , "class" , "item folder use-clicked" );
					// Folder navigation is handed to a worker thread, the same way ItemClicked
					// handles templates.
					builder.AddAttribute( 24 , "onclick" , EventCallback.Factory.Create<MouseEventArgs>( this , () => Threads.InvokeToWorkerThread( () => navigationManager.NavigateToSelectTemplateInFolder( folder ) ) ) );
					builder.AddAttribute( 25 , ScopeAttribute );
					builder.SetKey( folder.Name );
					builder.OpenElement( 26 , "div" );
					builder.AddAttribute( 27 , "class" , "content" );
					builder.AddAttribute( 28 , ScopeAttribute );
					builder.AddContent( 29 , folder.Name );
					builder.CloseElement();
					builder.CloseElement();
				}
			};
		}

		/// <summary>
		/// The template list and a folder share this page, and the router keeps the page when one
		/// of them follows the other, so each visit reads its list again.
		/// </summary>
		protected override void OnInitialized()
		{
			uriHelper.LocationChanged += LocationChanged;
		}

		private void LocationChanged( object sender , Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e )
		{
			InvokeAsync( () => { OnParametersSet(); StateHasChanged(); } );
		}

		protected override void OnParametersSet()
		{
			if ( folderItems != null )
			{
				// The old list's handler is removed before folderItems is replaced. Without this,
				// the page would react to a list it no longer shows, and repeat visits would stack
				// handlers.
				folderItems.CollectionChanged -= Items_CollectionChanged;
			}

			// As the template list (Page.TemplateList) the page shows the root of all templates.
			SelectTemplateInFolderParams parameters = navigationManager.CurrentPage == NavigationManager.Page.TemplateList ? null
				: navigationManager.GetPageParameters( NavigationManager.Page.TemplateListInFolder ) as SelectTemplateInFolderParams;

			selectedFolder = parameters?.Folder;
			// If page parameters exist but carry no Folder, folderItems becomes null and LoadItems
			// returns an empty list.
			folderItems = parameters != null ? parameters.Folder?.Items : templateListManager.AllTemplatesList;

			if ( folderItems != null )
			{
				folderItems.Sort( new TemplateListComparer() );
				folderItems.CollectionChanged += Items_CollectionChanged;
			}
			// The refresh runs in the background. Any change it makes reaches this page through
			// Items_CollectionChanged.
			Threads.InvokeToWorkerThread( templateListManager.UpdateTemplateList );
			// The call is not awaited. Before the first render the reference is still null and
			// nothing happens.
			virtualizeComponent?.RefreshDataAsync();
		}

		private ValueTask<ItemsProviderResult<IListItem>> LoadItems( ItemsProviderRequest request )
		{
			// Copying the list gives each request a fixed snapshot, even if the collection changes
			// on another thread.
			List<IListItem> allItems = ( folderItems != null ) ? folderItems.ToList() : new List<IListItem>();

			// Get total count
			int totalCount = allItems.Count;

			// Get the requested range
			int count = Math.Min( request.Count , totalCount - request.StartIndex );
			// For example, with 10 items and a request starting at 8 for 6, count is 2 and items 8
			// and 9 are returned. A start past the end makes count negative, and Take then yields
			// nothing.
			IEnumerable<IListItem> pageItems = allItems.Skip( request.StartIndex ).Take( count );

			return ValueTask.FromResult( new ItemsProviderResult<IListItem>( pageItems.ToList() , totalCount ) );
		}

		private void Items_CollectionChanged( object sender , EventArgs e)
		{
			// Events may arrive on a worker thread, so sorting and rendering are moved to the UI
			// thread.
			Threads.InvokeToUIThread( async () => {
				folderItems.Sort( new TemplateListComparer() );
				if ( virtualizeComponent != null )
					await virtualizeComponent.RefreshDataAsync();
				StateHasChanged();
			});
		}

		private void ItemClicked( IListItem item )
		{
			// Only templates act here; folders have their own click handler in BuildItem.
			if ( item is TemplateListViewModel template )
			{
				Threads.InvokeToWorkerThread( () => {
					navigationManager.NavigateToNewForm( template.Id );
				});
			}
		}
		public void Dispose()
		{
			// Both the navigation event and the template list can outlive the page, so the page
			// unsubscribes from both when it is disposed.
			uriHelper.LocationChanged -= LocationChanged;
			if ( folderItems != null )
			{
				folderItems.CollectionChanged -= Items_CollectionChanged;
			}
		}
	}
}
