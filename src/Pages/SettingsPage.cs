/*
 * Shows and edits the settings row whose settings_id is '10001', reading it and writing to it
 * through App.db. The constructor copies the stored values into the slider and segmented controls,
 * then Apply_Color themes the page and Fill_P_Language fills the language picker. Each change
 * handler writes one column back with an update statement, and only the color handler re-themes
 * the page afterwards. Apply_Color reads the row again rather than the controls, so the theme
 * always follows what was stored. Switch_Back closes the modal page and, on iOS only, first sends
 * "Update_Settings".
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using speaktome.Model;
using speaktome.Resources;

namespace speaktome.Pages
{
	public partial class SettingsPage : ContentPage
	{
		/// <summary>
		/// Parallel lists filled by Fill_P_Language: entry i of language_names is shown in the
		/// picker, and entry i of language_code is the value stored when index i is chosen.
		/// </summary>
		private List<string> language_names, language_code;

		public SettingsPage()
		{

			InitializeComponent ();
            btn_back.Source = ImageSource.FromResource("speaktome.Images.btn_back.png");
            // If no row matches, the controls keep the values set by InitializeComponent.
            List<App_Settings> settings = App.db.Query<App_Settings>(
            "select * from App_Settings where settings_id = '10001'");
            if (settings.Count > 0)
            {
                App_Settings current_settings = settings.First();
                sample_text.FontSize = current_settings.fontsize;
                s_fontsize.Value = current_settings.fontsize;
                sc_color.SelectedSegment = current_settings.fontcolor;
                sc_clear.SelectedSegment = current_settings.clear_text;
                sc_insert.SelectedSegment = current_settings.insert_text;
                sc_stop.SelectedSegment = current_settings.stop_input;
            }
            // Apply_Color queries the row itself, so it does not depend on the values copied
            // above.
            Apply_Color();
			Fill_P_Language();
		}

		// Prevents the hardware Back-Button from working
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		private void Switch_Back(object sender, EventArgs e)
		{

			// The message is sent with this page as sender before the pop; on other platforms the
			// page is popped without it, and the pop is not awaited.
			if (Device.RuntimePlatform == Device.iOS)
				MessagingCenter.Send((object)this, "Update_Settings");
			Navigation.PopModalAsync(false);
		}

		private void Fill_P_Language()
		{

			// Used when no settings row exists, and still only selected if some Languages row has
			// this exact code.
			string default_language = "en-US";
			List<App_Settings> settings = App.db.Query<App_Settings>(
			"select * from App_Settings where settings_id = '10001'");
			if (settings.Count > 0)
			{
				default_language = settings.First().language;
			}
			language_names = new List<string>();
			language_code = new List<string>();
			// language_selector stays 0 when no code matches, so the alphabetically first language
			// is selected; if a code repeats, the last match wins. Example: with the stored code
			// found third in name order, the picker opens at index 2.
			int i = 0, language_selector = 0;
			List<Languages> languages = App.db.Query<Languages>(
			"select * from Languages order by lang_name");
			foreach (Languages language in languages)
			{
				language_names.Add(language.lang_name);
				language_code.Add(language.language);
				if (default_language.Equals(language.language))
					language_selector = i;
				i++;
			}
			p_language.ItemsSource = language_names;
			p_language.SelectedIndex = language_selector;
		}


		private void Language_Changed(object sender, EventArgs e)
		{
			var language = (Picker)sender;
			int selectedIndex = language.SelectedIndex;

			// SelectedIndex is -1 when nothing is selected, and language_code[-1] would throw, so
			// that case writes nothing.
			if (selectedIndex != -1)
			{
                App.db.Query<App_Settings>(
                "update App_Settings set language = ? where settings_id = '10001'",
                language_code[selectedIndex]);
			}
		}

		private void Fontsize_Changed(object sender, ValueChangedEventArgs args)
		{
			// The cast truncates, so 23.7 becomes 23. The value is stored as text, which SQLite's
			// integer column turns back into a number.
			int fontsize = (int)args.NewValue;
			sample_text.FontSize = fontsize;
			App.db.Query<App_Settings>(
			"update App_Settings set fontsize = ? where settings_id = '10001'",
			fontsize.ToString());
		}
		/// <summary>
		/// Any segment other than 0 is stored as 1, so the column only ever gets 0 or 1 from here.
		/// Apply_Color runs after the write because it takes the color from the stored row.
		/// </summary>
		public void Color_Changed(object o, int e)
		{
			if (sc_color.SelectedSegment == 0)
				App.db.Query<App_Settings>(
				"update App_Settings set fontcolor = '"
				+ 0 +
				"' where settings_id = '10001'");
			else
				App.db.Query<App_Settings>(
				"update App_Settings set fontcolor = '"
				+ 1 +
				"' where settings_id = '10001'");
			Apply_Color();
		}

		/// <summary>
		/// Same 0-or-1 mapping as Color_Changed; the page is not re-themed.
		/// </summary>
		public void Clear_Changed(object o, int e)
		{
			if (sc_clear.SelectedSegment == 0)
				App.db.Query<App_Settings>(
				"update App_Settings set clear_text = '"
				+ 0 +
				"' where settings_id = '10001'");
			else
				App.db.Query<App_Settings>(
				"update App_Settings set clear_text = '"
				+ 1 +
				"' where settings_id = '10001'");
		}

		/// <summary>
		/// Same 0-or-1 mapping; segment 0 stores 0, anything else stores 1.
		/// </summary>
		public void Insert_Changed(object o, int e)
		{
			if (sc_insert.SelectedSegment == 0)
				App.db.Query<App_Settings>(
				"update App_Settings set insert_text = '"
				+ 0 +
				"' where settings_id = '10001'");
			else
				App.db.Query<App_Settings>(
				"update App_Settings set insert_text = '"
				+ 1 +
				"' where settings_id = '10001'");
		}

		/// <summary>
		/// Same 0-or-1 mapping into stop_input.
		/// </summary>
		public void Stop_Changed(object o, int e)
		{
			if (sc_stop.SelectedSegment == 0)
				App.db.Query<App_Settings>(
				"update App_Settings set stop_input = '"
				+ 0 +
				"' where settings_id = '10001'");
			else
				App.db.Query<App_Settings>(
				"update App_Settings set stop_input = '"
				+ 1 +
				"' where settings_id = '10001'");
		}

		/// <summary>
		/// Stored fontcolor 0 gives black text on a white page; any other value gives white text on
		/// black. With no row, only the iOS block at the end runs.
		/// </summary>
		private void Apply_Color()
		{
			List<App_Settings> settings = App.db.Query<App_Settings>(
			"select * from App_Settings where settings_id = '10001'");
			if (settings.Count > 0)
			{
				App_Settings current_settings = settings.First();
				if (current_settings.fontcolor == 0)
				{
					// On Android the selected segment text takes the page background color,
					// opposite to the tint.
					if (Device.RuntimePlatform == Device.Android)
					{
						sc_color.SelectedTextColor = Color.White;
						sc_clear.SelectedTextColor = Color.White;
						sc_insert.SelectedTextColor = Color.White;
						sc_stop.SelectedTextColor = Color.White;
						sc_stop.TintColor = Color.Black;
						p_language.TextColor = Color.Black;
					}
					cp_settings.BackgroundColor = Color.White;
					sc_color.TintColor = Color.Black;
					lbl_language.TextColor = Color.Black;
					lbl_fontsize.TextColor = Color.Black;
					sample_text.TextColor = Color.Black;
					lbl_textcolor.TextColor = Color.Black;
					s_fontsize.MaximumTrackColor = Color.DimGray;
					s_fontsize.MinimumTrackColor = Color.DimGray;
					// The back image is swapped with the theme so it stays visible against the
					// background.
					btn_back.Source = ImageSource.FromResource("speaktome.Images.btn_back.png");
					lbl_clear.TextColor = Color.Black;
					sc_clear.TintColor = Color.Black;
					lbl_insert.TextColor = Color.Black;
					sc_insert.TintColor = Color.Black;
					lbl_stop.TextColor = Color.Black;
				}
				else
				{
					if (Device.RuntimePlatform == Device.Android)
					{
						sc_color.SelectedTextColor = Color.Black;
						sc_clear.SelectedTextColor = Color.Black;
						sc_insert.SelectedTextColor = Color.Black;
						sc_stop.SelectedTextColor = Color.Black;
						sc_stop.TintColor = Color.White;
						p_language.TextColor = Color.White;
					}
					cp_settings.BackgroundColor = Color.Black;
					sc_color.TintColor = Color.White;
					lbl_language.TextColor = Color.White;
					lbl_fontsize.TextColor = Color.White;
					sample_text.TextColor = Color.White;
					lbl_textcolor.TextColor = Color.White;
					s_fontsize.MaximumTrackColor = Color.White;
					s_fontsize.MinimumTrackColor = Color.White;
					btn_back.Source = ImageSource.FromResource("speaktome.Images.btn_back_white.png");
					lbl_clear.TextColor = Color.White;
					sc_clear.TintColor = Color.White;
					lbl_insert.TextColor = Color.White;
					sc_insert.TintColor = Color.White;
					lbl_stop.TextColor = Color.White;
				}
			}
			// Runs after the theme branch, so on iOS sc_stop's tint is always DimGray whatever
			// fontcolor is, and the four segmented controls get the same light gray background in
			// both themes.
			if (Device.RuntimePlatform == Device.iOS)
			{
				sc_stop.TintColor = Color.DimGray;
				sc_color.BackgroundColor = Color.FromHex("#ebebeb");
				sc_clear.BackgroundColor = Color.FromHex("#ebebeb");
				sc_insert.BackgroundColor = Color.FromHex("#ebebeb");
				sc_stop.BackgroundColor = Color.FromHex("#ebebeb");
			}
		}
	}
}
