using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PrinoVia.Core;
using static PrinoVia.Core.ApiHelper;
using PrinoVia.Core.CustomRenderers;
using PCLStorage;
using PrinoVia.Core.NotificationCore;
using PrinoVia.Views.Primary;

namespace PrinoVia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Login : ContentPage
	{
		/// <summary>
		/// The limit is 9 while typing, counting digits and K with the dots and hyphen stripped.
		/// The value of 12 set on unfocus is reset to 9 by userEntry_Focused before the validator
		/// is attached again.
		/// </summary>
		int entryLenghtLimit = 9;
		int pwdLengthLimit = 10;

		public Login ()
		{
			InitializeComponent ();
		}

		/// <summary>
		/// Automatic login with the saved user and its stored password. On success, only nombreCod,
		/// perfilList and childrenList are refreshed from the server, and then the user is saved
		/// again. The overlay is hidden at the end on every path.
		/// </summary>
		private async void ContentPage_Appearing(object sender, EventArgs e)
		{
            loginGrid.IsVisible = true;
            loginIndicator.IsEnabled = true;
            //Recuperar el usuario guardado
            Usuario user = (Usuario)await StorageCore.GenericGetObject("savedUser.json", FileSystem.Current.LocalStorage, typeof(Usuario));
            if(user != null)
            {
                //Se realiza la consulta a la API
                QueryResponse<Usuario> queryResp = await App.apiHelper.Login(user.rut, user.verificador, user.getPwd());

                // RespCode -3 is shown as rejected credentials. Any other failure is shown with
                // its code and message.
                if (queryResp.IsSuccess && queryResp.Object != null)
                {
                    Usuario usrResp = queryResp.Object;

                    //Actualizar el usuario guardado con los datos recibidos del servidor
                    user.nombreCod = usrResp.nombreCod;
                    user.perfilList = usrResp.perfilList;
                    user.childrenList = usrResp.childrenList;

                    await StorageCore.GenericSaveObject(user, "savedUser.json", FileSystem.Current.LocalStorage, typeof(Usuario));
                    App.thisUser = user;

                    PushNotificationHelper.Register();
                    DependencyService.Get<ICommonFunctions>().GetSDPermission();

                    Application.Current.MainPage = App.rootFrame;
                    App.rootFrame.navigate(new Main());
                }
                else if (queryResp.RespCode == -3)
                    await DisplayAlert("Error:", "No se ha podido iniciar sesión con el usuario guardado. Por favor ingrese nuevamente.", "Aceptar");
                else
                    await DisplayAlert("Error fatal:", string.Format("({0}) {1}", queryResp.RespCode, queryResp.RespMsg), "Aceptar");
            }
            loginGrid.IsVisible = false;
            loginIndicator.IsEnabled = false;
		}

		private void forgotPwdButton_Clicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("http://portal.example/usr/usrolvido_clave.asp"));
		}

		private void userEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			//Validar si el campo esta vacio
			if (string.IsNullOrEmpty(e.NewTextValue))
				return;
			// The length check runs on this stripped value, so dots and hyphens never count.
			// "12.345.678-5" counts as 9 characters.
			string workingValue = e.NewTextValue.Replace(".", "").Replace("-", "");

			//Validar si cada digito es un número o k
			if (workingValue.Length == 0 || !workingValue.All(IsRutDigit) || workingValue.Length > entryLenghtLimit)
			{
				//Si algún dígito no es un número, se vuelve al texto anterior
				userEntry.Text = e.OldTextValue;
				return;
			}
		}

		void userEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			//Validar si el campo esta vacio
			if (string.IsNullOrEmpty(userEntry.Text))
				return;

			//Cambiar el límite de carcateres
			entryLenghtLimit = 12;
			// Detach the validator before writing the formatted text, so the dots and hyphen added
			// below are not checked as typed input. userEntry_Focused attaches it again.
			userEntry.TextChanged -= userEntry_TextChanged;

			//Formateo del textEntry
			String workingValue = userEntry.Text.Replace(".", "").Replace("-", "");
            String formatedValue = "";
			int localDigits = 0;
			//Recorrer palabra de atras hacia delante
			for (int i = workingValue.Length - 1; i >= 0; i--)
			{
				//Si es el ultimo digito, agregar un guión
                if (i == workingValue.Length - 1)
                    formatedValue = "-" + workingValue[i].ToString();
                else
                {
                    //En caso de que el largo vaya hasta 3, agregarlo normalmente
					if (localDigits < 3)
                    {
                        formatedValue = workingValue[i].ToString() + formatedValue;
                        localDigits++;
                    }
                    //Si es mayor, agregar punto y volver a 0
                    else
                    {
                        formatedValue = workingValue[i].ToString() + "." + formatedValue;
                        // Reset to 1, not 0, because the digit just placed already starts the new
                        // group of three.
                        localDigits = 1;
                    }
                }
			}
			//Se asigna al entry el valor formateado
				userEntry.Text = formatedValue;
		}

		/// <summary>
		/// Only ASCII digits and k/K pass. K is accepted in any position, not just the last one.
		/// </summary>
		bool IsRutDigit(char input)
		{
			//Agregado de número validos
			char[] validDigits = { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0', 'k', 'K' };
			
			//Buscar en la lista si el input es igual a alguno que se haya agregado
			for (int i = 0; i < validDigits.Length; i++)
			{
				//En caso de encontrarlo, retornar true
				if (input == validDigits[i])
					return true;
			}
			//En caso de no encontrarlo, retornar false
			return false;
		}

		/// <summary>
		/// Strip the formatting so editing starts from the raw digits, which are what the
		/// 9-character limit counts.
		/// </summary>
		void userEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
		{
			//Limpiar el campo, ya que regresara a ser usado
			if (!string.IsNullOrEmpty(userEntry.Text))
				userEntry.Text = userEntry.Text.Replace(".", "").Replace("-", "");
			//Cambiar el limite a un valor útil
			entryLenghtLimit = 9;
			userEntry.TextChanged += userEntry_TextChanged;
		}

		async void loginButton_Clicked(object sender, EventArgs e)
		{
			//Se valida que el usuario y ninguno de los datos este vacio
			if (string.IsNullOrEmpty(userEntry.Text))
			{
				await DisplayAlert("Error:", "Por favor ingrese su Rut.", "Aceptar");
				return;
			}
			else
			{
				//Validar la pwd
				if (string.IsNullOrEmpty(pwdEntry.Text))
				{
					await DisplayAlert("Error:", "Por favor ingrese su Contraseña.", "Aceptar");
					return;
				}
				else
				{
					//Extraer datos del Rut para suministrarlo al Login
						//Limpiar el texto del Rut
					string temp = userEntry.Text.Replace(".", "").Replace("-", "");
					string pwd = pwdEntry.Text;

					//Extraer el ultimo digito como el validador del Rut
					string verificador = temp[temp.Length - 1].ToString();
					temp = temp.Remove(temp.Length - 1);
                    // A single-character entry leaves no body, so it is rejected before calling
                    // the API.
                    if (temp == "")
                    {
                        await DisplayAlert("Error:", "Por favor ingrese un Rut valido.", "Aceptar");
                        return;
                    }
                    else
                    {
                        loginGrid.IsVisible = true;
                        loginIndicator.IsEnabled = true;
                        //Se realiza la consulta a la API
                        QueryResponse<Usuario> queryResp = await App.apiHelper.Login(temp, verificador, pwd);

                        if (queryResp.IsSuccess && queryResp.Object != null)
                        {
                            Usuario user = queryResp.Object;
                            await StorageCore.GenericSaveObject(user, "savedUser.json", FileSystem.Current.LocalStorage, typeof(Usuario));
                            App.thisUser = user;

                            PushNotificationHelper.Register();
                            DependencyService.Get<ICommonFunctions>().GetSDPermission();

                            Application.Current.MainPage = App.rootFrame;
                            App.rootFrame.navigate(new Main());
                        }
                        else if (queryResp.RespCode == -3)
                            await DisplayAlert("Error:", "Rut o contraseña incorrecto(s). Por favor intente de nuevo", "Aceptar");
                        else
                            await DisplayAlert("Error fatal:", string.Format("({0}) {1}", queryResp.RespCode, queryResp.RespMsg), "Aceptar");
                    }	
				}
			}
            //Ocultar loader y reactivar pantalla
            loginGrid.IsVisible = false;
            loginIndicator.IsEnabled = false;
		}

		void pwdEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			//Validar si el campo esta vacio
			if (string.IsNullOrEmpty(e.NewTextValue))
				return;
			//Si es mayor a 10
			if (e.NewTextValue.Length > pwdLengthLimit)
			{
				pwdEntry.Text = e.OldTextValue;
				return;
			}
		}
	}
}
