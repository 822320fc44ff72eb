/*
 * Shows terms text from the last authentication's first product entry and lets the user agree or
 * decline. Agreeing sends the scanned activation code from the intent through
 * BrandAmbModel.ActivateAgentAsync behind a progress dialog. The handler then hides the dialog on
 * the UI thread and shows a success or error alert, each going back when dismissed. Declining goes
 * back at once.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using RalviDor.Core;
namespace RalviDor.Droid2015
{
	[Activity (Label = "AgreementActivity")]			
	public class AgreementActivity : BaseActivity
	{
		public const string ScannedDatabar = "scanned_databar";

		/// <summary>
		/// Read from the intent extra keyed by ScannedDatabar, so the starting intent must carry
		/// that extra.
		/// </summary>
		public string ActivationCode {
			get {
				return Intent.GetStringExtra (ScannedDatabar);
			}
		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.ActivityAgreement);

			var response = AitApplication.LastAuthentication;

			FindViewById<TextView> (Resource.Id.terms_and_conditions).Text = response.ProductInfoCollection [0].Content;

			FindViewById<AitButton> (Resource.Id.agreeBtn).Click += AgreeButtonClick;
			FindViewById<AitButton> (Resource.Id.disaggregateBtn).Click += (object sender, EventArgs e) => 
			{
				OnBackPressed();
			};
		}				

		private async void AgreeButtonClick(object sender, EventArgs e)
		{
			var model = new BrandAmbModel () {ActivationCode = ActivationCode};
			ShowProgressDialog ();
			ActivationResultHandler(await model.ActivateAgentAsync ());
		}

		private void ActivationResultHandler(BaseResponse response)
		{			
			RunOnUiThread (() => 
				{
					HideProgressDialog ();

						// Success needs both IsSuccess and a blank Message; any message, even with
						// IsSuccess, shows the error alert.
						if (string.IsNullOrWhiteSpace (response.Message) && response.IsSuccess) 
						{
							Alert (Resource.String.agent_activation_succeed, Resource.String.already_a_agent, (s, e) => 
								{
									OnBackPressed();
								});
						} else {
							var descId = Resource.String.not_valid_databar_agreement_page;
							if (response.Message == "user_is_already_ambassador") {
								descId = Resource.String.already_agent_not_valid;
							}
							Alert (Resource.String.error_title, descId, (s, e) => 
								{
									OnBackPressed();
								});
						}
				});
		}
	}
}
