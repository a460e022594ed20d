using System;
using System.Runtime.Serialization;

namespace CalvaFen
{
    #region CEO - CADASTRO DE OPERADORES ECONOMICOS
    /// <summary>
    /// Request body for message type "REO". Optional strings are normalised in their setters and
    /// left out of the JSON when null. Mandatory members are always written and are empty by
    /// default.
    /// </summary>
    [DataContract]
    public class REO_RequestType
    {
        [DataMember]
        public string Message_Type
        {
            get { return mMessage_Type; }
            set { mMessage_Type = value; }
        }

        [DataMember]
        public string Code
        {
            get { return mCode; }
            // Braces are stripped, so "{AB12}" is stored as "AB12". A null value throws here.
            set { mCode = value.Replace("{", "").Replace("}", ""); }
        }


        [DataMember]
        public int[] EO_Profile // MANDATORY (and has a default value not empty) - [x00]
        {
            get { return mEO_Profile; }
            set { mEO_Profile = value; }
        }
        [DataMember]
        public string EO_Name1 // MANDATORY (and can't be empty) - [500]
        {
            get { return mEO_Name1; }
            set { mEO_Name1 = value; }
        }
        /// <summary>
        /// EmitDefaultValue=false drops the member from the JSON when it is null, rather than
        /// writing null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string EO_Name2 // OPTIONAL (and must be null) - [500]
        {
            get { return mEO_Name2; }
            set
            {
                // if value is empty => value is set to null, just to be sure
                if (value != null)
                    if (value.Trim().Length == 0)
                        value = null;
                // Blank means empty or whitespace only. Non-blank values are stored untrimmed, so
                // " X " stays " X ".
                mEO_Name2 = value;
            }
        }
        [DataMember]
        public string EO_Address // MANDATORY (and can't be empty) - [500]
        {
            get { return mEO_Address; }
            set { mEO_Address = value; }
        }
        [DataMember]
        public string EO_CountryReg // MANDATORY (and can't be empty) - [2]
        {
            get { return mEO_CountryReg; }
            set { mEO_CountryReg = value; }
        }
        [DataMember]
        public string EO_Email // MANDATORY (and can't be empty) - [320]
        {
            get { return mEO_Email; }
            set { mEO_Email = value; }
        }
        [DataMember]
        public bool VAT_R // MANDATORY (and has a default value not empty)
        {
            get { return mVAT_R; }
            set { mVAT_R = value; }
        }

        [DataMember(EmitDefaultValue=false)]
        public string VAT_N // OPTIONAL (but can't be null) - [30]
        {
            get { return mVAT_N; }
            set
            {
                // if value is empty => value is set to null, because service can't
                // read empty strings
                if (value != null)
                    if (value.Trim().Length == 0)
                        value = null;

                mVAT_N = value;
            }
        }
        [DataMember(EmitDefaultValue = false)]
        public string TAX_N // OPTIONAL (but can't be null) - [30]
        {
            get { return mTAX_N; }
            set
            {
                // if value is empty => value is set to null, because service can't
                // read empty strings
                if (value != null)
                    if (value.Trim().Length == 0)
                        value = null;

                mTAX_N = value;
            }
        }
        [DataMember]
        public bool EO_ExciseNumber1 // MANDATORY (and has a default value not empty)
        {
            get { return mEO_ExciseNumber1; }
            set { mEO_ExciseNumber1 = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string EO_ExciseNumber2 // OPTIONAL (but can't be empty if exists) - [30]
        {
            get { return mEO_ExciseNumber2; }
            set
            {
                // if value is empty => value is set to null, because service can't
                // read empty strings
                if (value != null)
                    if (value.Trim().Length == 0)
                        value = null;

                mEO_ExciseNumber2 = value;
            }
        }
        [DataMember]
        public bool OtherEOID_R // MANDATORY (and has a default value not empty)
        {
            get { return mOtherEOID_R; }
            set { mOtherEOID_R = value; }
        }
        /// <summary>
        /// The default is an empty array rather than null, so it is still written as []. Only an
        /// explicit null is left out.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string[] OtherEOID_N // OPTIONAL (but can be null)
        {
            get { return mOtherEOID_N; }
            set { mOtherEOID_N = value; }
        }
        [DataMember]
        public bool Reg_3RD // MANDATORY (and has a default value not empty)
        {
            get { return mReg_3RD; }
            set { mReg_3RD = value; }
        }
        [DataMember(EmitDefaultValue = false)]
        public string Reg_EOID // OPTIONAL (and must be null)
        {
            get { return mReg_EOID; }
            set
            {
                // if value is empty => value is set to null, because service can't
                // read empty strings
                if (value != null)
                    if (value.Trim().Length == 0)
                        value = null;

                mReg_EOID = value;
            }
        }
        [DataMember(EmitDefaultValue = false)]
        public string EO_OtherID // OPTIONAL (and must be null)
        {
            get { return mEO_OtherID; }
            set
            {
                // if value is empty => value is set to null, because service can't
                // read empty strings
                if (value != null)
                    if (value.Trim().Length == 0)
                        value = null;

                mEO_OtherID = value;
            }
        }
        #region PrivateProperties
        /// <summary>
        /// Default message type. The setter accepts any value.
        /// </summary>
        private string mMessage_Type = "REO";
        private string mCode = "";
        private int[] mEO_Profile = new int[] { };
        private string mEO_Name1 = "";
        /// <summary>
        /// Optional strings start as null, so they are omitted unless set to a non-blank value.
        /// </summary>
        private string mEO_Name2 = null;
        private string mEO_Address = "";
        private string mEO_CountryReg = "";
        private string mEO_Email = "";
        private bool mVAT_R = false;
        private string mVAT_N = null;
        private string mTAX_N = null;
        private bool mEO_ExciseNumber1 = false;
        private string mEO_ExciseNumber2 = null;
        private bool mOtherEOID_R = false;
        private string[] mOtherEOID_N = new string[] { };
        private bool mReg_3RD = false;
        private string mReg_EOID = null;
        private string mEO_OtherID = null;
        #endregion
    }

    /// <summary>
    /// Request body for message type "CEO". Unlike REO_RequestType, no member has
    /// EmitDefaultValue=false and no setter normalises its value. Every member is written, and
    /// empty defaults are sent as "".
    /// </summary>
    [DataContract]
    public class CEO_RequestType_v1
    {

        [DataMember]
        public string Message_Type
        {
            get { return mMessage_Type; }
            set { mMessage_Type = value; }
        }

        [DataMember]
        public string Code
        {
            get { return mCode; }
            // Stored as given, without stripping braces.
            set { mCode = value; }
        }


        [DataMember]
        public int[] EO_Profile // MANDATORY (and has a default value not empty) - [x00]
        {
            get { return mEO_Profile; }
            set { mEO_Profile = value; }
        }
        [DataMember]
        public string EO_ID // OPTIONAL (and must be null) - [500]
        {
            get { return mEO_ID; }
            set { mEO_ID = value; }
        }
        [DataMember]
        public string EO_CODE // OPTIONAL (and must be null) - [500]
        {
            get { return mEO_CODE; }
            set { mEO_CODE = value; }
        }
        [DataMember]
        public string EO_Name1 // MANDATORY (and can't be empty) - [500]
        {
            get { return mEO_Name1; }
            set { mEO_Name1 = value; }
        }
        [DataMember]
        public string EO_Name2 // OPTIONAL (and must be null) - [500]
        {
            get { return mEO_Name2; }
            set { mEO_Name2 = value; }
        }
        [DataMember]
        public string EO_Address // MANDATORY (and can't be empty) - [500]
        {
            get { return mEO_Address; }
            set { mEO_Address = value; }
        }
        [DataMember]
        public string EO_StreetNumber // OPTIONAL (but must be null) - [30]
        {
            get { return mEO_StreetNumber; }
            set { mEO_StreetNumber = value; }
        }
        [DataMember]
        public string EO_StreetFraction // OPTIONAL (but must be null) - [30]
        {
            get { return mEO_StreetFraction; }
            set { mEO_StreetFraction = value; }
        }
        [DataMember]
        public string EO_PostalCode // OPTIONAL (but must be null) - [30]
        {
            get { return mEO_PostalCode; }
            set { mEO_PostalCode = value; }
        }
        [DataMember]
        public string EO_City // OPTIONAL (but must be null) - [30]
        {
            get { return mEO_City; }
            set { mEO_City = value; }
        }
        [DataMember]
        public string EO_CountryReg // MANDATORY (and can't be empty) - [2]
        {
            get { return mEO_CountryReg; }
            set { mEO_CountryReg = value; }
        }
        [DataMember]
        public string EO_Email // MANDATORY (and can't be empty) - [320]
        {
            get { return mEO_Email; }
            set { mEO_Email = value; }
        }
        [DataMember]
        public bool VAT_R // MANDATORY (and has a default value not empty)
        {
            get { return mVAT_R; }
            set { mVAT_R = value; }
        }
        [DataMember]
        public string VAT_N // OPTIONAL (but can't be null) - [30]
        {
            get { return mVAT_N; }
            set { mVAT_N = value; }
        }
        [DataMember]
        public string TAX_N // OPTIONAL (but can't be null) - [30]
        {
            get { return mTAX_N; }
            set { mTAX_N = value; }
        }
        [DataMember]
        public bool EO_ExciseNumber1 // MANDATORY (and has a default value not empty)
        {
            get { return mEO_ExciseNumber1; }
            set { mEO_ExciseNumber1 = value; }
        }
        /// <summary>
        /// Declared as object. The default is an empty string.
        /// </summary>
        [DataMember]
        public object EO_ExciseNumber2 // OPTIONAL (but can't be empty if exists) - [30]
        {
            get { return mEO_ExciseNumber2; }
            set { mEO_ExciseNumber2 = value; }
        }
        [DataMember]
        public bool OtherEOID_R // MANDATORY (and has a default value not empty)
        {
            get { return mOtherEOID_R; }
            set { mOtherEOID_R = value; }
        }
        /// <summary>
        /// Written even when empty or null.
        /// </summary>
        [DataMember]
        public string[] OtherEOID_N // OPTIONAL (but can be null)
        {
            get { return mOtherEOID_N; }
            set { mOtherEOID_N = value; }
        }
        [DataMember]
        public bool Reg_3RD // MANDATORY (and has a default value not empty)
        {
            get { return mReg_3RD; }
            set { mReg_3RD = value; }
        }
        [DataMember]
        public string Reg_EOID // OPTIONAL (and must be null)
        {
            get { return mReg_EOID; }
            set { mReg_EOID = value; }
        }
        #region PrivateProperties
        private string mMessage_Type = "CEO";
        private string mCode = "";
        private int[] mEO_Profile = new int[] { };
        private string mEO_ID = "";
        private string mEO_CODE = "";
        private string mEO_Name1 = "";
        private string mEO_Name2 = "";
        private string mEO_Address = "";
        private string mEO_StreetNumber = "";
        private string mEO_StreetFraction = "";
        private string mEO_PostalCode = "";
        private string mEO_City = "";
        private string mEO_CountryReg = "";
        private string mEO_Email = "";
        private bool mVAT_R = false;
        private string mVAT_N = "";
        private string mTAX_N = "";
        private bool mEO_ExciseNumber1 = false;
	private object mEO_ExciseNumber2 = "";
        private bool mOtherEOID_R = false;
        private string[] mOtherEOID_N = new string[] { };
        private bool mReg_3RD = false;
        private string mReg_EOID = "";
        #endregion
    }

    #endregion
}
