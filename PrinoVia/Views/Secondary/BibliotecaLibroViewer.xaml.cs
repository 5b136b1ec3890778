/*
 * Shows one LibroBiblioteca: the constructor stores the book and Loaded puts its titulo in the
 * label and loads its url into the web view.
 */
using PrinoVia.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PrinoVia.Views.Secondary
{
    public partial class BibliotecaLibroViewer : ContentView
    {
        LibroBiblioteca actuaLibro;

        public BibliotecaLibroViewer(LibroBiblioteca newLibro)
        {
            InitializeComponent();
            actuaLibro = newLibro;
            Loaded();
        }

        public void Loaded()
        {
            actualLibroLabel.Text = actuaLibro.titulo;
            libroWebView.Source = new UrlWebViewSource { Url = actuaLibro.url };
        }
    }
}
