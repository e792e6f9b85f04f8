/*
 * Holds the identity of an app's vendor, filled either from a loaded vendor key or from explicit
 * values. Each property can be set only once: its setter throws when the current value is already
 * non-empty. The constructors write most fields directly, past that check. Every property is
 * marked with IncludeInSignature.
 */
using System;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Licensing
{
    [Serializable]
    public class TemplateVendorInfo
    {
        /// <summary>
        /// Accepts only an empty password and otherwise throws. Guid and company go through the
        /// write-once setters, which succeed on a fresh object. The other owner fields are copied
        /// directly, and the website stays empty, so it can still be set once later.
        /// </summary>
        public TemplateVendorInfo(string password, VendorKeyContainer keyContainer)
        {
            if (!password.Equals(""))
                throw new Exception(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T_InvalidPassword);

            VendorGuid = keyContainer.KeyGuid;
            VendorCompany = keyContainer.Owner.Company;
            _VendorEmail = keyContainer.Owner.Email;
            _VendorCountry = keyContainer.Owner.Country;
            _VendorFirstName = keyContainer.Owner.Firstname;
            _VendorLastName = keyContainer.Owner.Lastname;
            _VendorAddress = keyContainer.Owner.Adress;
        }

        /// <summary>
        /// The chained constructor checks the password and sets guid and company. The remaining
        /// fields are then assigned directly, so a value passed here as empty can still be set
        /// later through its property.
        /// </summary>
        public TemplateVendorInfo(string password, Guid vendorGuid, string company, string country, string email, string website, string firstName, string lastName, string address)
            :this(password, vendorGuid, company)
        {
            _VendorEmail = email;
            _VendorWebsite  = website;
            _VendorCountry = country;
            _VendorFirstName = firstName;
            _VendorLastName = lastName;
            _VendorAddress = address;           
        }

        public TemplateVendorInfo(string password, Guid vendorGuid, string company)
        { 
            if (!password.Equals(""))
                throw new Exception(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T_InvalidPassword);

            VendorGuid = vendorGuid;
            VendorCompany = company;
        }

        /// <summary>
        /// Leaves every field at its default, the empty guid and empty strings, so each property
        /// can be filled once afterwards.
        /// </summary>
        protected TemplateVendorInfo()
        {
        }

        private Guid _VendorGuid;
        [IncludeInSignature]
        public Guid VendorGuid
        {
            get { return this._VendorGuid; }
            set
            {
                // Guid.Empty counts as unset, so assigning it leaves the property open for another
                // assignment.
                if (this._VendorGuid != Guid.Empty) 
                    throw new Exception("VendorGuid can not be changed after assignment");
                this._VendorGuid = value;
            }
        }

        private string _VendorCompany = "";
        [IncludeInSignature]
        public string VendorCompany
        {
            get { return this._VendorCompany; }
            set {
                    // Same write-once check as every string property: only an empty current value
                    // accepts a new one. Assigning an empty string keeps the property writable,
                    // while assigning null closes it, because null is not equal to the empty
                    // string.
                    if (this._VendorCompany != string.Empty)
                        throw new Exception("VendorCompany can not be changed after assignment");
                    this._VendorCompany = value;
            }
        }

        private string _VendorEmail = "";
        [IncludeInSignature]
        public string VendorEmail
        {
            get { return this._VendorEmail; }
            set
            {
                if (this._VendorEmail != string.Empty)
                    throw new Exception("VendorEmail can not be changed after assignment");
                this._VendorEmail = value;
            }
        }

        private string _VendorWebsite = "";
        [IncludeInSignature]
        public string VendorWebsite
        {
            get { return this._VendorWebsite; }
            set
            {
                if (this._VendorWebsite != string.Empty)
                    throw new Exception("VendorWebsite can not be changed after assignment");
                this._VendorWebsite= value;
            }
        }

        private string _VendorCountry = "";
        [IncludeInSignature]
        public string VendorCountry
        {
            get { return this._VendorCountry; }
            set
            {
                if (this._VendorCountry != string.Empty)
                    throw new Exception("VendorCountry can not be changed after assignment");
                this._VendorCountry = value;
            }
        }

        private string _VendorFirstName = "";
        [IncludeInSignature]
        public string VendorFirstName
        {
            get { return this._VendorFirstName; }
            set
            {
                if (this._VendorFirstName != string.Empty)
                    throw new Exception("VendorFirstName can not be changed after assignment");
                this._VendorFirstName = value;
            }
        }

        private string _VendorLastName = "";
        [IncludeInSignature]
        public string VendorLastName
        {
            get { return this._VendorLastName; }
            set
            {
                if (this._VendorLastName != string.Empty)
                    throw new Exception("VendorLastName can not be changed after assignment");
                this._VendorLastName = value;
            }
        }

        private string _VendorAddress = "";
        [IncludeInSignature]
        public string VendorAddress
        {
            get { return this._VendorAddress; }
            set
            {
                if (this._VendorAddress != string.Empty)
                    throw new Exception("VendorAddress can not be changed after assignment");
                this._VendorAddress = value;
            }
        }
    }
}
