/*
 * A master-detail shell that swaps content views into mainView and keeps the views shown so far in
 * a list that works as a back stack. Menu actions come from a static observable collection of
 * grids, and every change to it is mirrored into hambActionStack by a handler that the constructor
 * subscribes. Logging out deletes the saved user and token files, unsubscribes that handler and
 * replaces the main page and App.rootFrame. Each time the page appears, an ad is fetched and slid
 * across the screen in a repeating loop.
 */
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia
{
    public partial class RootFrame : MasterDetailPage
    {
        /// <summary>
        /// Shared by every RootFrame instance, so any code can add a Grid here and have it show up
        /// in the menu.
        /// </summary>
        public static ObservableCollection<Grid> hambActionGrids = new ObservableCollection<Grid>();
        public bool needBackButton;
        List<ContentView> navigationStack = new List<ContentView>();
        /// <summary>
        /// Starts at the static count when the frame is built, and is compared with the new count
        /// to tell additions from removals.
        /// </summary>
        private int prevHambActionGridsLength = hambActionGrids.Count;
        /// <summary>
        /// Keeps a second animation loop from starting when LoadPublicidad runs again on a later
        /// Appearing.
        /// </summary>
        private bool publicidadMoving;

        public RootFrame()
        {
            InitializeComponent();
            // The font family string is chosen per platform and set on both hamburger labels so
            // their glyphs render.
            string segoe2 = CommonFunctions.OnPlatform(
                "Fonts/segmdl2.ttf#Segoe MDL2 Assets",
                "Segoe MDL2 Assets",
                "Segoe MDL2 Assets") as string;
            hambButtonLabel.FontFamily = segoe2;
            hambButtonMasterLabel.FontFamily = segoe2;
            needBackButton = DependencyService.Get<ICommonFunctions>().NeedBackbutton();
            hambActionGrids.CollectionChanged += HambActionGrids_CollectionChanged;
        }

        private void hambButton_Clicked(object sender, EventArgs e)
        {
            IsPresented = !IsPresented;
        }

        private void MasterDetailPage_Appearing(object sender, EventArgs e)
        {
            IsPresented = false;
            if (!String.IsNullOrEmpty(App.thisUser.nombre))
            {
                hambUserLabel.Text = welcomeName.Text = App.thisUser.nombre;
            }

            LoadPublicidad();
        }

        /// <summary>
        /// Only a view of a different type from the current content is shown and pushed. Navigating
        /// to A and then A again leaves the stack as [A]. Errors are swallowed.
        /// </summary>
        public void navigate(ContentView newView)
        {
            try
            {
                if (mainView.Content == null)
                {
                    mainView.Content = newView;
                    navigationStack.Add(newView);
                }
                else
                {
                    if (mainView.Content.GetType() != newView.GetType())
                    {
                        mainView.Content = newView;
                        navigationStack.Add(newView);
                        if (needBackButton && (backButton.IsVisible == false))
                        {
                            backButton.IsVisible = true;
                        }
                    }
                    IsPresented = false;
                }
            }
            catch (Exception ex) { }
        }

        public bool goBack()
        {
            // The bottom entry is never popped, so there is nothing to go back to with zero or one
            // entries.
            if (navigationStack.Count <= 1)
            {
                return false;
            }
            // With a stack of [A, B, C], C is removed and B is shown.
            navigationStack.RemoveAt(navigationStack.Count - 1);
            View backView = navigationStack[navigationStack.Count - 1];
            try
            {
                if (mainView.Content == null)
                {
                    mainView.Content = backView;
                }
                else
                {
                    if (mainView.Content.GetType() != backView.GetType())
                    {
                        mainView.Content = backView;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            // Once only the root view remains, the back button is hidden again.
            if (navigationStack.Count == 1 && needBackButton && backButton.IsVisible)
            {
                backButton.IsVisible = false;
            }
            return true;
        }

        protected override bool OnBackButtonPressed()
        {
            if (navigationStack.Count <= 1)
            {
                // At the root on Android, the app is closed through the dependency service, and
                // returning true consumes the press. Other platforms fall back to the default
                // handling.
                if (Device.RuntimePlatform == Device.Android)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<PrinoVia.Core.ICommonFunctions>().CloseApp();
                    });
                    return true;
                }

                return base.OnBackButtonPressed();
            }
            // The same pop logic as goBack, except that it also closes the menu.
            navigationStack.RemoveAt(navigationStack.Count - 1);
            View backView = navigationStack[navigationStack.Count - 1];
            try
            {
                if (mainView.Content == null)
                {
                    mainView.Content = backView;
                }
                else
                {
                    if (mainView.Content.GetType() != backView.GetType())
                    {
                        mainView.Content = backView;
                    }
                    IsPresented = false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            if (navigationStack.Count == 1 && needBackButton && backButton.IsVisible)
            {
                backButton.IsVisible = false;
            }
            return true;
        }

        private void HambActionGrids_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A larger count means items were added. They are appended to the end of
            // hambActionStack whatever their index in the collection.
            if (hambActionGrids.Count > prevHambActionGridsLength)
            {
                foreach (Grid actionButton in e.NewItems)
                {
                    // Each grid is detached from any previous parent, such as the stack of an
                    // earlier RootFrame, before it is added here.
                    if (actionButton.Parent != null)
                    {
                        actionButton.Parent = null;
                    }
                    hambActionStack.Children.Add(actionButton);
                }
            }
            else //Element removed
            {
                // A removal deletes the child at the same index, which relies on the children
                // staying in collection order. An index past the end is ignored.
                if (e.OldStartingIndex < hambActionStack.Children.Count)
                {
                    hambActionStack.Children.RemoveAt(e.OldStartingIndex);
                }
            }
            prevHambActionGridsLength = hambActionGrids.Count;
        }

        private async void Exit_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("¿Estas seguro?", "¿Deseas realmente salir de su sesión?", "Salir", "Cancelar");
            if (answer == true)
            {
                try
                {
                    // Each file is deleted in its own try, so a missing savedUser.json does not
                    // stop savedToken.json from being deleted.
                    IFile file = await FileSystem.Current.LocalStorage.GetFileAsync("savedUser.json");
                    await file.DeleteAsync();
                }
                catch { }

                try
                {
                    IFile file = await FileSystem.Current.LocalStorage.GetFileAsync("savedToken.json");
                    await file.DeleteAsync();
                }
                catch { }
                App.thisUser = null;
                // The discarded frame stops reacting to the shared collection. The new RootFrame
                // subscribes in its constructor.
                hambActionGrids.CollectionChanged -= HambActionGrids_CollectionChanged;
                Application.Current.MainPage = new Login();
                // A fresh frame with an empty navigation stack waits for the next login.
                App.rootFrame = new RootFrame();
            }
        }

        public void showLoadingScreen(string title)
        {
            loadingTitle.Text = title;
            loadingScreen.IsVisible = true;
        }

        public void hideLoadingScreen()
        {
            loadingTitle.Text = "";
            loadingScreen.IsVisible = false;
        }

        private void backButton_Clicked(object sender, EventArgs e)
        {
            // Runs the same logic as the hardware back button.
            OnBackButtonPressed();
        }

        private void NotiButton_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<ICommonFunctions>().CreateTestNotification();
        }

        public async void LoadPublicidad()
        {
            try
            {
                QueryResponse<PublicidadClass> response = await App.apiHelper.GetPublicidad();
                if (response.IsSuccess)
                {
                    // On success the container is shown with the ad's image and text. Otherwise it
                    // is hidden.
                    adsContainer.IsVisible = true;
                    adsImage.Source = ImageSource.FromUri(new Uri(response.Object.imageUrl));
                    adsLabel.Text = response.Object.text;
                    if (!publicidadMoving)
                        MovePublicidadCycle();
                }
                else
                {
                    adsContainer.IsVisible = false;
                }
            }
            catch (Exception ex) { }
        }

        public async void MovePublicidadCycle()
        {
            try
            {
                publicidadMoving = true;
                // Each pass starts the grid one width to the right and slides it to one width to
                // the left, taking Width × 15 ms. With Width 400, it moves 800 units in 6000 ms
                // and then the next pass begins. If an exception occurs, the flag is cleared so
                // LoadPublicidad can start the loop again.
                adsGrid.TranslationX = Width;
                await adsGrid.TranslateTo(-Width, 0, Convert.ToUInt32(Width * 15));
                MovePublicidadCycle();
            }
            catch (Exception ex) { publicidadMoving = false; }
        }
    }
}
