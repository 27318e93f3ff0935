/*
 * Collects an email and password, posts them with a stored device id to the "Auth" endpoint, and
 * on success saves the returned token in the account store before opening AdminTournaments. Both
 * fields are checked in the click handler before any network call. A progress overlay covers the
 * request and is dismissed whether the request succeeds, returns an error status or throws.
 * Failures become an "Unauthorized" alert for a 401 and a generic busy alert otherwise, whether
 * the status comes back in the response or inside a thrown exception.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using PELTAFEN.Android.Helpers;
using Xamarin.Auth;
using System.Net.Http;
using AndroidHUD;
using PELTAFEN.Service;
using Microsoft.AppCenter.Crashes;
using PELTAFEN.Shared.DataObjects;

namespace PELTAFEN.Android
{
    [Activity(Label = "Login", Theme = "@style/TransparentTheme", ScreenOrientation = ScreenOrientation.Portrait)]
	public class AdminLogin : global::Android.Support.V7.App.AppCompatActivity
	{
		private global::Android.Support.V7.Widget.Toolbar mToolbar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AdminLogin);
			mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(mToolbar);
			// No up arrow is shown, and the title is blanked so the toolbar shows no text.
			SupportActionBar.SetDisplayHomeAsUpEnabled(false);
			SupportActionBar.SetDisplayShowHomeEnabled(true);
			this.SupportActionBar.Title = "";

			Button loginButton = FindViewById<Button>(Resource.Id.testButton);
			loginButton.Click += async delegate (object sender, EventArgs e)
			{
				EditText txtEmail = FindViewById<EditText>(Resource.Id.txtEmail);
				EditText password = FindViewById<EditText>(Resource.Id.txtPassword);
				// An empty email returns at once, and an empty password only shows its alert, so
				// neither case reaches the request in the else branch.
				if (string.IsNullOrEmpty(txtEmail.Text))
				{
					UI.ShowAlert("Invalid", "Missing or Invalid Email", this);
					return;
				}
				if (string.IsNullOrEmpty(password.Text))
				{
					UI.ShowAlert("Invalid", "Missing Password", this);
				}
				else
				{
					AndHUD.Shared.Show(this, "Logging In...", -1, MaskType.Black);
					// A missing device id is sent as "0", so the "d" parameter is always present.
					var devId = RegistryUtil.GetSet("DeviceStoreId");
					IDictionary<string, string> parameters = new Dictionary<string, string>();
					parameters.Add("e", txtEmail.Text);
					parameters.Add("p", password.Text);
					parameters.Add("d", string.IsNullOrEmpty(devId) ? "0" : devId);
					try
					{
						HttpResponseMessage resp = await MainApplication.Current.Manager.Api.PostApiAsync("Auth", parameters);
						// The body is read before the overlay is dismissed because on success it
						// becomes the stored token.
						string content = await resp.Content.ReadAsStringAsync();
						AndHUD.Shared.Dismiss(this);
						// A 401 gets the credentials message, and any other non-success status
						// gets the generic busy message.
						if (!resp.IsSuccessStatusCode)
						{
							if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
							{
								UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
								return;
							}
							UI.ShowAlert("Error", "The server is busy, please try again.", this);
							return;
						}

						// Register Account
						Account account = new Account();
						account.Username = txtEmail.Text;
						// Every double quote in the body is stripped, so a JSON string body "abc"
						// is stored as abc.
						account.Properties.Add("EBAToken", content.Replace("\"",""));
						// The account is saved before StartActivity, so the entry already exists
						// when AdminTournaments starts.
						AccountStore.Create(this).Save(account, "PELTAFEN");
                        // go
                        var intent = new Intent(this, typeof(AdminTournaments));
                        this.StartActivity(intent);
					}
					catch (MobileServiceInvalidOperationException ex)
					{
						// This exception carries its own HTTP response, and its status is split
						// the same way as the normal path; a success status here shows no alert.
						Crashes.TrackError(ex);
						AndHUD.Shared.Dismiss(this);
						if (!ex.Response.IsSuccessStatusCode)
						{
							if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
							{
								UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
								return;
							}
							UI.ShowAlert("Error", "The server is busy, please try again.", this);
						}
					}
					catch (Exception err)
					{
						// Any other failure, such as a network error, only gets the generic busy
						// message.
						AndHUD.Shared.Dismiss(this);
						Crashes.TrackError(err);
						UI.ShowAlert("Error", "The server is busy, please try again.", this);
					}

				}

			};
			TextView forgotPassword = FindViewById<TextView>(Resource.Id.forgotPassword);
			forgotPassword.Click += delegate {
				UI.ShowAlert("Forgot Password", "We have reset your password.  You should receive an email shortly.", this);
			};
        }

        public AdminLogin()
        {
        }
    }
}
