/*
 * Reads licenses from SpAgentDecorator and derives each item's LicenseLifeCycle in place before
 * returning the lists to callers. Valid and all licenses share the same tag-based rules, valid
 * ones also drop deactivated keys, and every due-for-renewal license is marked Ended. Read errors
 * are logged and yield an empty or partly processed list instead of an exception.
 */
using System;
using System.Collections.Generic;
using Ac.Licensing.Models;
using Valdanix.DockLicensing;
using System.Linq;

namespace Valdanix.DrareVan.Activation
{
	public class LicenseRepository
	{
		/// <summary>
		/// A null or empty deactivated list keeps the agent's list as is; otherwise any license
		/// whose activation key appears in it is dropped.
		/// </summary>
		public static List<ILicenseItem> RetrieveValidLicenses(List<String> deactivatedLicenses)
		{
			List<ILicenseItem> validLicenses = new List<ILicenseItem>();
			try
            {
				var licenses = SpAgentDecorator.GetValidLicenses().ToList();

                if (deactivatedLicenses?.Any() == true)
                {
					validLicenses.AddRange(licenses.Where(validLicense => !deactivatedLicenses.Any(x => validLicense.ActivationKey == x)));
				}
				else
                {
					validLicenses = licenses;
				}
			}
			catch(Exception ex)
            {
				LoggerInternal.WriteLine("\"ErrId:540f0f07-1d1b-4ced-bebc-e3931826c392\\n" + "Standalone licenses read error", ex);
			}

			// Rules run in order, so later ones win: a subscription period under 60 on a non-trial
			// license gives SubscriptionRenewal, otherwise Subscription; any trial becomes Trial;
			// anything still NotSet becomes Ended. For example, period "30" on a non-trial gives
			// SubscriptionRenewal, while a non-trial with no parsable period and no prior
			// lifecycle ends as Ended.
			try
			{
				foreach (ILicenseItem item in validLicenses)
				{
					IDictionary<string, string> tags = item.Tags;
					if (tags.Any(a => a.Key == "L:SubscriptionLicensePeriod")
						&& Int32.TryParse(tags["L:SubscriptionLicensePeriod"], out int subscriptionPeriod))
					{                        
							item.LicenseLifeCycle = (int)(subscriptionPeriod < 60 && !item.IsTrial
									? LicenseLifeCycle.SubscriptionRenewal
									: LicenseLifeCycle.Subscription);                        
					}
					if (item.IsTrial)
					{
						item.LicenseLifeCycle = (int)LicenseLifeCycle.Trial;
					}
					if (item.LicenseLifeCycle == (int)LicenseLifeCycle.NotSet)
					{
						item.LicenseLifeCycle = (int)LicenseLifeCycle.Ended;
					}
				}
			}
			catch(Exception ex)
			{
				LoggerInternal.WriteLine("ErrId:286ee1d37f2a4dc5b82918141354c49a\n" + "Standalone licenses tags read error", ex);
			}

			return validLicenses;
		}

		/// <summary>
		/// Same lifecycle rules as RetrieveValidLicenses, without the deactivation filter.
		/// </summary>
		public static List<ILicenseItem> RetrieveAllLicenses()
		{
			List<ILicenseItem> allLicenses = new List<ILicenseItem>();

			try
            {
				allLicenses = SpAgentDecorator.GetAllLicenses().ToList();
			}
			catch (Exception ex)
			{
				LoggerInternal.WriteLine("ErrId:819504c51608455c9ce0d0ad3ad3601e\n" + "Standalone licences read error", ex);
			}

			try
			{
				foreach (ILicenseItem item in allLicenses)
				{
					IDictionary<string, string> tags = item.Tags;
					if (tags.Any(a => a.Key == "L:SubscriptionLicensePeriod")
						&& Int32.TryParse(tags["L:SubscriptionLicensePeriod"], out int subscriptionPeriod))
					{
						item.LicenseLifeCycle = (int)(subscriptionPeriod < 60 && !item.IsTrial
								? LicenseLifeCycle.SubscriptionRenewal
								: LicenseLifeCycle.Subscription);
					}
					if (item.IsTrial)
					{
						item.LicenseLifeCycle = (int)LicenseLifeCycle.Trial;
					}
					if (item.LicenseLifeCycle == (int)LicenseLifeCycle.NotSet)
					{
						item.LicenseLifeCycle = (int)LicenseLifeCycle.Ended;
					}
				}
			}
			catch(Exception ex)
			{
				LoggerInternal.WriteLine("ErrId:8d4cdc669090446a91199edb0570a364\n" + "Standalone licenses tags read error", ex);
			}

			return allLicenses;
		}

		/// <summary>
		/// Every license due for renewal is marked Ended; on failure the list held so far is
		/// returned, which is empty if the agent call itself threw.
		/// </summary>
		public static IEnumerable<ILicenseItem> RetrieveEndedLicenses()
		{
			List<ILicenseItem> endedLicenses = new List<ILicenseItem>();
			try
			{
				endedLicenses = SpAgentDecorator.GetDueForRenewalLicenses().ToList();

				foreach (var item in endedLicenses)
				{
					item.LicenseLifeCycle = (int)LicenseLifeCycle.Ended;
				}
			}
			catch(Exception ex)
			{
				LoggerInternal.WriteLine("ErrId:e44a129dbd99479981f86b3999446b97\n" + "Standalone ended licenses read error", ex);
				return endedLicenses;
			}

			return endedLicenses;
		}
	}
}
