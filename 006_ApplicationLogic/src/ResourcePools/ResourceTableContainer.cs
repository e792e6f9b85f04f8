/*
 * Stores one resource table with its metadata, import settings, optional password and an integrity
 * checksum. The checksum is versioned through ContainerVersion: CalcChecksum hashes the table row
 * by row, the settings, every metadata field and the stored password hash together with the
 * private salt, and SetNewChecksum stores that value in Checksum. Passwords are kept only as
 * hashes whose scheme is recorded in PasswordType; new ones always use the salted v2 form, while
 * DoesPasswordMatch still reads v1. ResourceTableContainerSettings holds the table mode flags and
 * PDF source data that feed the settings part of the checksum.
 */
using System;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using ApplicationLogic.Helper;
using System.Xml.Serialization;

namespace ApplicationLogic.ResourcePools
{
    [Serializable]
    public class ResourceTableContainer
    {
        public string Checksum { get; set; }

        public DataTable Table { get; set; }
        public bool HasHeader { get; set; }
        public string CultureName { get; set; }
        public string Comment { get; set; }
        public string CommentMeta { get; set; }

        public string LastModifiedUser { get; set; }
        public long LastModifiedTicks { get; set; }

        public string LastModifiedInfo
        {
            get
            {
                // Both a user and positive ticks are needed, so the default ticks value -1 gives
                // an empty string. The date is formatted in the current culture.
                if (!string.IsNullOrWhiteSpace(LastModifiedUser) && LastModifiedTicks > 0)
                {
                    return string.Format("{0} | {1}", LastModifiedUser, new DateTime(LastModifiedTicks).ToString());
                }
                else { return string.Empty; }
            }
        }

        public string Password { get; set; }
        public string PasswordType { get; set; }
        public string ContainerVersion { get; set; }

        /// <summary>
        /// Null and empty both count as unprotected.
        /// </summary>
        public bool IsPasswordProtected { get { return !string.IsNullOrEmpty(Password); } }

        public ResourceTableContainerSettings Settings { get; set; }

        /// <summary>
        /// Mixed into v2 password hashes and appended to the v1 checksum; changing it makes
        /// existing v2 passwords and stored checksums fail to match.
        /// </summary>
        [XmlIgnore]
        private string _salt = "SALT_PLACEHOLDER";

        public ResourceTableContainer()
        {
            Table = new DataTable("OAxResourceTable");
            HasHeader = false;
            CultureName = String.Empty;
            Comment = String.Empty;
            CommentMeta = String.Empty;
            LastModifiedUser = String.Empty;
            // -1 marks that no modification has been recorded yet.
            LastModifiedTicks = -1;
            Password = null;
            PasswordType = "v1";
            ContainerVersion = "v1";
            Checksum = String.Empty;
            Settings = new ResourceTableContainerSettings();
        }

        private string GetDataTableChecksum_v1()
        {
            try
            {
                // An empty table, one without columns, or any exception yields an empty string
                // instead of a hash.
                if (Table != null && Table.Rows != null && Table.Rows.Count > 0 && Table.Columns != null && Table.Columns.Count > 0)
                {
                    string checksum = string.Empty;
                    List<string> inputs = new List<string>();

                    foreach (DataRow row in Table.Rows)
                    {
                        for (int cellIndex = 0; cellIndex < row.ItemArray.Length; cellIndex++)
                        {
                            // Only string cells contribute their text; any other value, DBNull
                            // included, counts as an empty string.
                            string item = row.ItemArray[cellIndex] as string;
                            if (item != null)
                            { inputs.Add(item); }
                            else { inputs.Add(string.Empty); }

                        }

                        // Chains the rows: each step hashes the previous result, a bar and the
                        // row's own hash, so reordering rows changes the final value; for the
                        // first row the previous result is empty.
                        checksum = StringHelper.GetMD5HashString(string.Format("{0}|{1}", checksum, StringHelper.GetMD5HashString(string.Join("|", inputs))));
                        inputs.Clear();
                    }

                    return checksum;
                }
            }
            catch { }


            return string.Empty;
        }

        private string GetSettingsChecksum_v1()
        {
            try
            {
                // A fixed culture keeps number formatting, such as the decimal separator,
                // identical on every machine, so the hash does not depend on the user's locale.
                CultureInfo invarCulture = CultureInfo.GetCultureInfo("en-US");

                if (Settings != null)
                {
                    List<string> dataParts = new List<string>();
                    dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.Is_TableMode)));
                    dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.Is_TableModeMultiCell)));

                    // pdf settings

                    // pdf file path
                    dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.PDF_FilePath)));

                    // pdf page
                    dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.PDF_Page.ToString(invarCulture))));

                    // pdf table template

                    if (Settings.PDF_TableGridTemplate != null)
                    {
                        // Separator values are hashed in the order the template returns them,
                        // followed by the rectangle's two corner coordinates.
                        foreach (double item in Settings.PDF_TableGridTemplate.ColSepValuesRelativeSorted)
                        {
                            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", item.ToString(invarCulture))));
                        }

                        foreach (double item in Settings.PDF_TableGridTemplate.RowSepValuesRelativeSorted)
                        {
                            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", item.ToString(invarCulture))));
                        }

                        dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.PDF_TableGridTemplate.RectTopLeftXY[0].ToString(invarCulture))));
                        dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.PDF_TableGridTemplate.RectTopLeftXY[1].ToString(invarCulture))));
                        dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.PDF_TableGridTemplate.RectBottomRightXY[0].ToString(invarCulture))));
                        dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Settings.PDF_TableGridTemplate.RectBottomRightXY[1].ToString(invarCulture))));
                    }

                    // Null settings or an exception give an empty string here.
                    return StringHelper.GetMD5HashString(string.Join("|", dataParts));
                }
            }
            catch { }

            return string.Empty;
        }

        public string CalcChecksum()
        {
            // Only v1 is known; any other version string yields an empty checksum.
            switch (ContainerVersion)
            {
                case "v1":
                    return CalcChecksum_v1();
                default: { return string.Empty; }
            }
        }

        private string CalcChecksum_v1()
        {
            // Order of parts matters: each field is hashed separately and the parts are joined
            // with _||_ before the final hash. The Checksum property itself is not part of the
            // input, and Password contributes its stored hash, so setting or removing a password
            // changes the result.
            List<string> dataParts = new List<string>();
            dataParts.Add(GetDataTableChecksum_v1());
            dataParts.Add(GetSettingsChecksum_v1());
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", ContainerVersion)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", HasHeader)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", CultureName)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Comment)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", CommentMeta)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", LastModifiedUser)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", LastModifiedTicks)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", Password)));
            dataParts.Add(StringHelper.GetMD5HashString(string.Format("{0}", PasswordType)));
            // The salt is appended as it is, not hashed.
            dataParts.Add(_salt);

            // generate the full md5 hash
            if (dataParts.Count > 0)
            {
                return StringHelper.GetMD5HashString(string.Join("_||_", dataParts).Trim());
            }

            return string.Empty;
        }

        public void SetNewChecksum()
        {
            // Any later change to a hashed field leaves Checksum different from a fresh
            // CalcChecksum until this runs again.
            this.Checksum = CalcChecksum();
        }

        public void SetPasswordProtection(string pw)
        {
            // A null or empty password is ignored and does not remove existing protection; new
            // passwords are stored as salted SHA-512 and marked v2.
            if (!string.IsNullOrEmpty(pw))
            {
                this.Password = StringHelper.GetSHA512String(pw + string.Format("|{0}", _salt));
                this.PasswordType = "v2";
            }
        }

        public bool RemovePasswordProtection(string pw)
        {
            // Returns false when the container is not protected or the password is wrong; on
            // success the hash is cleared and the type reset to v2.
            if (this.IsPasswordProtected)
            {
                if (DoesPasswordMatch(pw))
                {
                    this.Password = null;
                    this.PasswordType = "v2";
                    return true;
                }
            }

            return false;
        }

        public bool DoesPasswordMatch(string pw)
        {
            // An unprotected container accepts any input, including null.
            if (!this.IsPasswordProtected)
            {
                return true;
            }
            else
            {
                if (!string.IsNullOrEmpty(pw))
                {
                    switch (PasswordType)
                    {
                        // v1 hashes are unsalted MD5 of the password; v2 uses the same salted
                        // SHA-512 as SetPasswordProtection. Unknown types fall through to false.
                        case "v1":
                            return string.Equals(Password, StringHelper.GetMD5HashString(pw));
                        case "v2":
                            return string.Equals(Password, StringHelper.GetSHA512String(pw + string.Format("|{0}", _salt)));
                        default:
                            break;
                    }
                }
            }

            return false;
        }

        public void SetLastModifiedData(string userName, DateTime timeStamp)
        {
            // Blank user names and a zero-tick time stamp (DateTime.MinValue) are ignored, leaving
            // the previous values in place.
            if (!string.IsNullOrWhiteSpace(userName) && timeStamp.Ticks > 0)
            {
                this.LastModifiedUser = userName.Trim();
                this.LastModifiedTicks = timeStamp.Ticks;
            }
        }

    }

    [Serializable]
    public class ResourceTableContainerSettings
    {
        public string PDF_FilePath { get; set; }
        public int PDF_Page { get; set; }
        public VisualTableCoordsContainer PDF_TableGridTemplate { get; set; }

        public bool Is_TableMode { get; set; }

        public bool Is_TableModeMultiCell { get; set; }

        public ResourceTableContainerSettings()
        {
            // PDF_Page stays 0 and PDF_FilePath and PDF_TableGridTemplate stay null until set; the
            // settings checksum skips the grid template while it is null.
            Is_TableMode = true;
            Is_TableModeMultiCell = false;
        }
    }
}
