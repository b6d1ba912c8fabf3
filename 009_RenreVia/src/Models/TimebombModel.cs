/*
 * Enforces an expiry date for beta builds. TimeBomb defaults to DateTime.MaxValue, which turns
 * every check off. Check exits the process once the current time is more than one day past
 * TimeBomb. Otherwise it shows a warning naming the expiry date, unless a nonags.txt file exists.
 */
#region using

using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RenreVia.Properties;

#endregion

namespace RenreVia.Models
{
	internal static class TimebombModel
	{
		public static bool IsBeta
		{
			get
			{
				// Any expiry before year 4000 marks a beta build; the MaxValue default does not.
				return TimeBomb < new DateTime(4000, 1, 1);
			}
		}

		public static void Check(IWin32Window parent)
		{
			// Returning early also avoids the overflow that adding a day to MaxValue would throw.
			if (TimeBomb == DateTime.MaxValue) return;
			if (DateTime.Now > (TimeBomb + new TimeSpan(24, 0, 0)))
			{
				MessageBox.Show(parent, Resources.RenreViaForm_CheckForTimeBomb_This_beta_version_of_RenreVia_has_expired___please_visit_www_renrevia_co_uk_to_download_an_updated_version_,
					Resources.RenreViaForm_CheckForTimeBomb_RenreVia___Beta_Version_Expired, MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Exit code 0 ends the process right after the user dismisses the message.
				Environment.Exit(0);
			}
			// A relative path, so it is looked up in the current working directory.
			if (File.Exists("nonags.txt")) return;

			var s = new StringBuilder();
			s.AppendFormat(Resources.RenreViaForm_CheckForTimeBomb_, TimeBomb.ToLongDateString());
			s.AppendLine(); s.AppendLine();

			s.Append(Resources.RenreViaForm_CheckForTimeBomb_Please_test_functionality_thoroughly_before_using_this_software_while_observing_to_avoid_nasty_surprises__Please_report_any_problems_you_encounter_);
			s.AppendLine(); s.AppendLine();

			s.Append(Resources.RenreViaForm_CheckForTimeBomb_Newer_versions_may_be_available_at_www_renrevia_co_uk_);
			MessageBox.Show(parent,
				s.ToString(),
				Resources.RenreViaForm_CheckForTimeBomb_RenreVia___Beta_Version, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public static DateTime TimeBomb = DateTime.MaxValue;
	}
}
