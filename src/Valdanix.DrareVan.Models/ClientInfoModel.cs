/*
 * Holds a client's machine, session and registration details, such as contact data and business
 * survey answers, as plain properties over private fields with no validation or logic.
 */
namespace Valdanix.DrareVan.Models
{
    public class ClientInfoModel
    {
        private string _computerID;
        private string _sessionUserName;
        private string _sessionLoginUserId;

        private string _firstname;
        private string _lastName;
        private string _email;
        private string _confirmedEmail;
        private string _country;
        private string _countryCode;
        private bool? _newsletter;
        private string _phone;
        private string _company;
        private string _whatBestDescribesYourBusiness;
        private string _whatBestDescribesYourBusinessCode;
        private string _companySizeBasedOnRevenue;
        private string _companySizeBasedOnRevenueCode;
        private string _numberOfRevitUsersAtYourCompany;
        private string _numberOfRevitUsersAtYourCompanyCode;

        public string ComputerID { get => _computerID; set => _computerID = value; }
        public string SessionUserName { get => _sessionUserName; set => _sessionUserName = value; }
        public string SessionLoginUserId { get => _sessionLoginUserId; set => _sessionLoginUserId = value; }
        public string Firstname { get => _firstname; set => _firstname = value; }
        /// <summary>
        /// Surname reads and writes the _lastName field, so the field name and the property name
        /// differ for the same value.
        /// </summary>
        public string Surname { get => _lastName; set => _lastName = value; }
        public string Email { get => _email; set => _email = value; }
        public string ConfirmedEmail { get => _confirmedEmail; set => _confirmedEmail = value; }
        public string Country { get => _country; set => _country = value; }
        public string CountryCode { get => _countryCode; set => _countryCode = value; }
        public string Phone { get => _phone; set => _phone = value; }
        public string Company { get => _company; set => _company = value; }
        /// <summary>
        /// Nullable so three states exist: true, false, or no value set at all, which is distinct
        /// from false.
        /// </summary>
        public bool? Newsletter { get => _newsletter; set => _newsletter = value; }
        /// <summary>
        /// Each survey answer below has a matching Code property holding its code form; the class
        /// does not keep a text and its code in step, so callers set both together.
        /// </summary>
        public string WhatBestDescribesYourBusiness { get => _whatBestDescribesYourBusiness; set => _whatBestDescribesYourBusiness = value; }
        public string WhatBestDescribesYourBusinessCode { get => _whatBestDescribesYourBusinessCode; set => _whatBestDescribesYourBusinessCode = value; }
        public string CompanySizeBasedOnRevenue { get => _companySizeBasedOnRevenue; set => _companySizeBasedOnRevenue = value; }
        public string CompanySizeBasedOnRevenueCode { get => _companySizeBasedOnRevenueCode; set => _companySizeBasedOnRevenueCode = value; }
        public string NumberOfRevitUsersAtYourCompany { get => _numberOfRevitUsersAtYourCompany; set => _numberOfRevitUsersAtYourCompany = value; }
        public string NumberOfRevitUsersAtYourCompanyCode { get => _numberOfRevitUsersAtYourCompanyCode; set => _numberOfRevitUsersAtYourCompanyCode = value; }
    }
}
