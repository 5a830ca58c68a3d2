/*
 * Builds an app-side user record from a Parse user by copying its id, email and display name and
 * working out VIP status from optional stored fields. The first and last name properties split
 * DisplayName on spaces. HasPremium, PremiumExpiryDate and SubscriptionType combine the VIP flag
 * with the attached Subscription to report premium access and its kind.
 */
using System;
using UnityEngine;
using Parse;
using System.Collections.Generic;

namespace AssemblyCSharp
{
	[System.Serializable]
	public class FPUser {

		public FPUser ()
		{

		}

		public FPUser (ParseUser user) {
			Id = user.ObjectId;
			Email = user.Email;
			string displayName = string.Empty;
			if (user.TryGetValue<string> ("DisplayName" , out displayName)) {
				DisplayName = displayName;
			}
			// A missing or empty display name becomes one space, so the name getters always have a
			// string to split; " ".Split(' ') gives two empty strings, so both names come back
			// empty.
			if (string.IsNullOrEmpty (DisplayName)) {
				DisplayName = " ";
			}

			bool isVIP;
			if(user.TryGetValue<bool>("IsVIP", out isVIP))
			{
				IsVIP = isVIP;
			}
			else
			{
				IsVIP = false;
			}

			// A VIP with a stored expiry date stays VIP only while that date is after now; without
			// the field, the expiry is set one year from now.
			if (IsVIP) {
				DateTime expiryDate;
				if (user.TryGetValue<DateTime> ("VIPExpiryDate", out expiryDate)) {
					VIPExpiryDate = expiryDate;
					IsVIP = DateTime.Compare (expiryDate, DateTime.Now) > 0;
				} else {
					VIPExpiryDate = DateTime.Now.AddYears (1);
				}
			}
		}

		public String Id { get; set; }
		public String DisplayName { get; set; }
		public String Email { get; set; }
		public Boolean isReceiving { get; set; }
		public Boolean isBroadcasting { get; set; }
		public String FirstName {
			get {
				return GetFirstName ();
			}
		}
		public String LastName {
			get {
				return GetLastName ();
			}
		}
		public Boolean IsVIP { get; set; }
		public DateTime VIPExpiryDate { get; set; }

		[Obsolete ("AllSubscriptions is deprecated, please use Subscription instead.", true)]
		public List<FPUserSubscription> AllSubscriptions = new List<FPUserSubscription>();
		public FPUserSubscription Subscription { get; set; }
		public Boolean HasPremium
		{
			get { 
				var hasBasicOrPremiumSubscription = Subscription != null && Subscription.IsNewSubscriptionModelEdition();
				// The && short-circuits, so PremiumExpiryDate is read only when the user is VIP or
				// holds a new-model subscription, and premium also needs that expiry to still be
				// in the future.
				var result = (IsVIP || hasBasicOrPremiumSubscription) && DateTime.Now < PremiumExpiryDate;
				return result;
			}
		}

		public DateTime PremiumExpiryDate
		{
			get {
				return IsVIP ? VIPExpiryDate : Subscription.ExpiryDate;
			}
		}

		public string SubscriptionType {
			get {
				// Non-premium users read as "Free" before the subscription is consulted, so a user
				// whose subscription has expired also reads as "Free".
				if (!HasPremium) {
					return "Free";
				}
				if (Subscription != null) {
					return Subscription.GetEdition().ToString();
				} else if (IsVIP) {
					return "VIP";
				} else {
					return "None";
				}
			}
		}

		private String GetFirstName () {
			var nameArray = DisplayName.Split (' ');
			// "Ann Lee" gives "Ann", but a single word "Ann" gives an empty first name, while
			// GetLastName returns "Ann".
			return nameArray.Length > 1 ? nameArray [0] : string.Empty;
		}

		private String GetLastName () {
			var nameArray = DisplayName.Split (' ');
			// Split returns at least one element, so this takes the last space-separated token:
			// "Ann Marie Lee" gives "Lee".
			return nameArray.Length > 0 ? nameArray [nameArray.Length - 1] : string.Empty;
		}
	}
}
