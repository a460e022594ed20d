/*
 * Defines ten request contracts that the DataContract serializers turn into messages and back:
 * DataContractJsonSerializer from the imported System.Runtime.Serialization.Json, or the XML
 * DataContractSerializer. Each class presets its message-type property to a fixed string such as
 * "CEO" or "RFA". Every other field starts as an empty string, null, zero, false or an empty
 * array. Callers fill the properties and pass the object to a serializer, and no getter or setter
 * checks or changes a value, so whatever is assigned is what gets written. With no Order given,
 * members are written in alphabetical order, and deserialization does not run field initializers,
 * so missing members come back null, zero or false.
 */
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Runtime.Serialization;


namespace CalvaFen
{
    /// <summary>
    /// Contract for the CEO request with 24 serialized properties. Because the attribute sets no
    /// Name or Namespace, the XML root element is the class name and the contract namespace comes
    /// from CalvaFen, so renaming the class changes the XML a receiver sees. Several bool members
    /// sit beside a value member (VAT_R and VAT_N, OtherEOID_R and OtherEOID_N, Reg_3RD and
    /// Reg_EOID, EO_ExciseNumber1 and EO_ExciseNumber2). Nothing here links a flag to its partner,
    /// so each is written independently of the other's value.
    /// </summary>
    [DataContractAttribute]
    public class CEO_RequestType_v2
    {
        /// <summary>
        /// The preset only applies to an instance built with new; the setter can overwrite it, and
        /// a deserialized instance holds whatever the incoming message carried, or null if the
        /// member was missing.
        /// </summary>
        private string mMessage_Type = "CEO";

        /// <summary>
        /// Code and the text fields below start as "" rather than null, so a freshly built request
        /// writes them as empty strings instead of nulls.
        /// </summary>
        private string mCode = "";

        /// <summary>
        /// Starts as an empty array, not null, so an untouched request writes EO_Profile as an
        /// empty list, [] in JSON, and a caller can read Length without a null check until someone
        /// assigns null.
        /// </summary>
        private int[] mEO_Profile = new int[] { };

        private string mEO_ID = "";

        private string mEO_CODE = "";

        private string mEO_Name1 = "";

        private string mEO_Name2 = "";

        private string mEO_StreetName = "";

        private string mEO_StreetNumber = "";

        private string mEO_StreetFraction = "";

        private string mEO_PostalCode = "";

        private string mEO_Municipality = "";

        private string mEO_AddressInfo = "";

        private string mEO_CountryReg = "";

        private string mEO_Email = "";

        /// <summary>
        /// VAT_R has a plain DataMember, so false is written explicitly rather than dropped.
        /// </summary>
        private bool mVAT_R = false;

        private string mVAT_N = "";

        private string mTAX_N = "";

        /// <summary>
        /// A bool, while its partner EO_ExciseNumber2 is a string that may be left out of the
        /// output; the facility contracts further down use the same pair, with int in place of bool
        /// in their second versions.
        /// </summary>
        private bool mEO_ExciseNumber1 = false;

        private string mEO_ExciseNumber2 = "";

        private bool mOtherEOID_R = false;

        /// <summary>
        /// The empty-array default interacts with EmitDefaultValue=false on OtherEOID_N. Only null
        /// counts as the default for an array, so the empty array is still written unless a caller
        /// assigns null.
        /// </summary>
        private string[] mOtherEOID_N = new string[] { };

        private bool mReg_3RD = false;

        private string mReg_EOID = "";

        /// <summary>
        /// The wire name comes from the property, not from the private field: only members marked
        /// DataMember are serialized, so the m-prefixed fields never appear in the output.
        /// </summary>
        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        /// <summary>
        /// The getter hands back the stored array itself, so a caller that edits its elements
        /// changes this request, and a later serialization picks up the edit.
        /// </summary>
        [DataMemberAttribute()]
        public int[] EO_Profile
        {
            get
            {
                return this.mEO_Profile;
            }
            set
            {
                this.mEO_Profile = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_Name1
        {
            get
            {
                return this.mEO_Name1;
            }
            set
            {
                this.mEO_Name1 = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_Name2
        {
            get
            {
                return this.mEO_Name2;
            }
            set
            {
                this.mEO_Name2 = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_StreetName
        {
            get
            {
                return this.mEO_StreetName;
            }
            set
            {
                this.mEO_StreetName = value;
            }
        }

        /// <summary>
        /// EmitDefaultValue=false drops a member only when it holds the type's default, which for a
        /// string is null, not "". This street number, like EO_StreetFraction, EO_PostalCode,
        /// EO_AddressInfo, VAT_N, TAX_N, EO_ExciseNumber2 and Reg_EOID, starts as "", so a new
        /// request still writes "" here. The member disappears only after a caller assigns null.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=false)]
        public string EO_StreetNumber
        {
            get
            {
                return this.mEO_StreetNumber;
            }
            set
            {
                this.mEO_StreetNumber = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string EO_StreetFraction
        {
            get
            {
                return this.mEO_StreetFraction;
            }
            set
            {
                this.mEO_StreetFraction = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=false)]
        public string EO_PostalCode
        {
            get
            {
                return this.mEO_PostalCode;
            }
            set
            {
                this.mEO_PostalCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_Municipality
        {
            get
            {
                return this.mEO_Municipality;
            }
            set
            {
                this.mEO_Municipality = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue = false)]
        public string EO_AddressInfo
        {
            get
            {
                return this.mEO_AddressInfo;
            }
            set
            {
                this.mEO_AddressInfo = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CountryReg
        {
            get
            {
                return this.mEO_CountryReg;
            }
            set
            {
                this.mEO_CountryReg = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_Email
        {
            get
            {
                return this.mEO_Email;
            }
            set
            {
                this.mEO_Email = value;
            }
        }

        /// <summary>
        /// Written in alphabetical position among the other members, not next to VAT_N as declared
        /// here, because no Order is set on any DataMember.
        /// </summary>
        [DataMemberAttribute()]
        public bool VAT_R
        {
            get
            {
                return this.mVAT_R;
            }
            set
            {
                this.mVAT_R = value;
            }
        }

        /// <summary>
        /// Omitted only when null. Left untouched it is sent as "", so a receiver gets an empty
        /// VAT_N even when VAT_R is false.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=false)]
        public string VAT_N
        {
            get
            {
                return this.mVAT_N;
            }
            set
            {
                this.mVAT_N = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=false)]
        public string TAX_N
        {
            get
            {
                return this.mTAX_N;
            }
            set
            {
                this.mTAX_N = value;
            }
        }

        [DataMemberAttribute()]
        public bool EO_ExciseNumber1
        {
            get
            {
                return this.mEO_ExciseNumber1;
            }
            set
            {
                this.mEO_ExciseNumber1 = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=false)]
        public string EO_ExciseNumber2
        {
            get
            {
                return this.mEO_ExciseNumber2;
            }
            set
            {
                this.mEO_ExciseNumber2 = value;
            }
        }

        [DataMemberAttribute()]
        public bool OtherEOID_R
        {
            get
            {
                return this.mOtherEOID_R;
            }
            set
            {
                this.mOtherEOID_R = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=false)]
        public string[] OtherEOID_N
        {
            get
            {
                return this.mOtherEOID_N;
            }
            set
            {
                this.mOtherEOID_N = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        /// <summary>
        /// With the "" default and EmitDefaultValue=false, a request with Reg_3RD false still
        /// carries an empty Reg_EOID until a caller sets it to null.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=false)]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }


    /// <summary>
    /// Contract for the DEO request with six members: Message_Type, Code, EO_ID, EO_CODE, Reg_3RD
    /// and Reg_EOID. None of them uses EmitDefaultValue=false, so every member is always written,
    /// with null strings showing up as JSON null or as an XML nil element.
    /// </summary>
    [DataContractAttribute]
    public class DEO_RequestType
    {
        /// <summary>
        /// Preset to "DEO" on construction only; a deserialized instance takes the incoming value
        /// instead.
        /// </summary>
        private string mMessage_Type = "DEO";

        private string mCode = "";

        private string mEO_ID = "";

        private string mEO_CODE = "";

        /// <summary>
        /// Written as false when not set, since no member of this class can be dropped from the
        /// output.
        /// </summary>
        private bool mReg_3RD = false;

        /// <summary>
        /// Unlike Reg_EOID in the CEO contract, this one has no EmitDefaultValue=false, so it is
        /// written even after a caller assigns null.
        /// </summary>
        private string mReg_EOID = "";

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        [DataMemberAttribute()]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }


    /// <summary>
    /// Smallest contract here: a message type, a code and TAX_N, each a plain string written on
    /// every serialization.
    /// </summary>
    [DataContractAttribute]
    public class IEO_RequestType
    {
        /// <summary>
        /// This backing field feeds the MessageType property.
        /// </summary>
        private string mMessageType = "IEO";

        private string mCode = "";

        private string mTAX_N = "";

        /// <summary>
        /// The property is named MessageType, without the underscore the other nine contracts use,
        /// so this member goes out under the key MessageType. Renaming the property changes the
        /// wire name and breaks any receiver or stored message that uses the current one.
        /// </summary>
        [DataMemberAttribute()]
        public string MessageType
        {
            get
            {
                return this.mMessageType;
            }
            set
            {
                this.mMessageType = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        /// <summary>
        /// Always written, as "" when unset. In the CEO contract TAX_N can instead be dropped when
        /// null.
        /// </summary>
        [DataMemberAttribute()]
        public string TAX_N
        {
            get
            {
                return this.mTAX_N;
            }
            set
            {
                this.mTAX_N = value;
            }
        }
    }


    /// <summary>
    /// First RFA request shape. It uses F_Address and F_City for the address and bool flags for
    /// F_Status, F_ExciseNumber1 and OtherFID_R, and holds F_Type_Other as text. It shares the
    /// Message_Type value "RFA" with RFA_RequestType_v2, so that string alone does not tell the two
    /// shapes apart; the class chosen decides which members are written.
    /// </summary>
    [DataContractAttribute]
    public class RFA_RequestType_v1
    {
        private string mMessage_Type = "RFA";

        private string mCode = "";

        private string mEO_ID = "";

        private string mEO_CODE = "";

        /// <summary>
        /// A null default together with EmitDefaultValue=false on GLN means a new request leaves
        /// GLN out entirely; assigning "" makes it appear as an empty string.
        /// </summary>
        private string mGLN = null;

        private string mF_Address = "";

        private string mF_StreetNumber = "";

        private string mF_StreetFraction = "";

        private string mF_PostalCode = "";

        private string mF_City = "";

        private string mF_Country = "";

        /// <summary>
        /// Zero is written as a number because F_Type keeps the default emit behaviour; a receiver
        /// sees 0 rather than a missing member.
        /// </summary>
        private int mF_Type = 0;

        /// <summary>
        /// Text here, while RFA_RequestType_v2 holds F_Type_Other as an int, so a value moved
        /// between the two shapes needs an explicit conversion.
        /// </summary>
        private string mF_Type_Other = "";

        private bool mF_Status = false;

        private bool mF_ExciseNumber1 = false;

        /// <summary>
        /// Starts null and, with no EmitDefaultValue=false on its property, is written as null
        /// until a caller sets it.
        /// </summary>
        private string mF_ExciseNumber2 = null;

        private bool mOtherFID_R = false;

        /// <summary>
        /// An empty array rather than null, so OtherFID_N is written as an empty list on a new
        /// request; CFA_RequestType_v1 starts the same member as null.
        /// </summary>
        private string[] mOtherFID_N = new string[] { };

        private bool mReg_3RD = false;

        /// <summary>
        /// Starts null where the CEO and DEO contracts start Reg_EOID as "", and is written as null
        /// until set.
        /// </summary>
        private string mReg_EOID = null;

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        /// <summary>
        /// IsRequired=false, which is also the attribute's default, lets deserialization accept a
        /// message without GLN and leave the property null.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=false, IsRequired=false)]
        public string GLN
        {
            get
            {
                return this.mGLN;
            }
            set
            {
                this.mGLN = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Address
        {
            get
            {
                return this.mF_Address;
            }
            set
            {
                this.mF_Address = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetNumber
        {
            get
            {
                return this.mF_StreetNumber;
            }
            set
            {
                this.mF_StreetNumber = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetFraction
        {
            get
            {
                return this.mF_StreetFraction;
            }
            set
            {
                this.mF_StreetFraction = value;
            }
        }

        [DataMemberAttribute()]
        public string F_PostalCode
        {
            get
            {
                return this.mF_PostalCode;
            }
            set
            {
                this.mF_PostalCode = value;
            }
        }

        [DataMemberAttribute()]
        public string F_City
        {
            get
            {
                return this.mF_City;
            }
            set
            {
                this.mF_City = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Country
        {
            get
            {
                return this.mF_Country;
            }
            set
            {
                this.mF_Country = value;
            }
        }

        /// <summary>
        /// No range check: any int, including negative values, is stored and written unchanged.
        /// </summary>
        [DataMemberAttribute()]
        public int F_Type
        {
            get
            {
                return this.mF_Type;
            }
            set
            {
                this.mF_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Type_Other
        {
            get
            {
                return this.mF_Type_Other;
            }
            set
            {
                this.mF_Type_Other = value;
            }
        }

        [DataMemberAttribute()]
        public bool F_Status
        {
            get
            {
                return this.mF_Status;
            }
            set
            {
                this.mF_Status = value;
            }
        }

        [DataMemberAttribute()]
        public bool F_ExciseNumber1
        {
            get
            {
                return this.mF_ExciseNumber1;
            }
            set
            {
                this.mF_ExciseNumber1 = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ExciseNumber2
        {
            get
            {
                return this.mF_ExciseNumber2;
            }
            set
            {
                this.mF_ExciseNumber2 = value;
            }
        }

        [DataMemberAttribute()]
        public bool OtherFID_R
        {
            get
            {
                return this.mOtherFID_R;
            }
            set
            {
                this.mOtherFID_R = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, not a copy, so element edits by a caller
        /// reach this request.
        /// </summary>
        [DataMemberAttribute()]
        public string[] OtherFID_N
        {
            get
            {
                return this.mOtherFID_N;
            }
            set
            {
                this.mOtherFID_N = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        [DataMemberAttribute()]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }


    /// <summary>
    /// Second RFA shape. F_StreetName, F_Municipality and F_AddressInfo replace F_Address and
    /// F_City. F_Status, F_ExciseNumber1, OtherFID_R and F_Type_Other become ints, and PrevFID_B
    /// and PrevFID_ID are added. Only PrevFID_B carries an explicit EmitDefaultValue setting, so
    /// every member of this class is written, nulls included.
    /// </summary>
    [DataContractAttribute]
    public class RFA_RequestType_v2
    {
        private string mMessage_Type = "RFA";

        private string mCode = "";

        private string mEO_ID = "";

        private string mEO_CODE = "";

        /// <summary>
        /// Unlike version 1, GLN has a plain DataMember here, so a new request writes GLN as null
        /// instead of leaving it out.
        /// </summary>
        private string mGLN = null;

        private string mF_StreetName = "";

        private string mF_StreetNumber = "";

        private string mF_StreetFraction = "";

        private string mF_PostalCode = "";

        private string mF_Municipality = "";

        private string mF_AddressInfo = "";

        private string mF_Country = "";

        private int mF_Type = 0;

        /// <summary>
        /// An int here where both CFA contracts and RFA version 1 hold F_Type_Other as a string; it
        /// starts at 0 and is written as 0.
        /// </summary>
        private int mF_Type_Other = 0;

        /// <summary>
        /// Status and the two flags that follow are ints where version 1 uses bools, so any value
        /// is stored, not only 0 or 1, and 0 is written rather than dropped.
        /// </summary>
        private int mF_Status = 0;

        private int mF_ExciseNumber1 = 0;

        private string mF_ExciseNumber2 = "";

        private int mOtherFID_R = 0;

        private string[] mOtherFID_N = new string[] { };

        /// <summary>
        /// Starts at 0 and is always written; PrevFID_ID beside it starts null.
        /// </summary>
        private int mPrevFID_B = 0;

        /// <summary>
        /// Written as null until set, because its property keeps the default emit behaviour;
        /// CFA_RequestType_v2 drops the same member when null.
        /// </summary>
        private string mPrevFID_ID = null;

        private bool mReg_3RD = false;

        private string mReg_EOID = "";

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        [DataMemberAttribute()]
        public string GLN
        {
            get
            {
                return this.mGLN;
            }
            set
            {
                this.mGLN = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetName
        {
            get
            {
                return this.mF_StreetName;
            }
            set
            {
                this.mF_StreetName = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetNumber
        {
            get
            {
                return this.mF_StreetNumber;
            }
            set
            {
                this.mF_StreetNumber = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetFraction
        {
            get
            {
                return this.mF_StreetFraction;
            }
            set
            {
                this.mF_StreetFraction = value;
            }
        }

        [DataMemberAttribute()]
        public string F_PostalCode
        {
            get
            {
                return this.mF_PostalCode;
            }
            set
            {
                this.mF_PostalCode = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Municipality
        {
            get
            {
                return this.mF_Municipality;
            }
            set
            {
                this.mF_Municipality = value;
            }
        }

        [DataMemberAttribute()]
        public string F_AddressInfo
        {
            get
            {
                return this.mF_AddressInfo;
            }
            set
            {
                this.mF_AddressInfo = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Country
        {
            get
            {
                return this.mF_Country;
            }
            set
            {
                this.mF_Country = value;
            }
        }

        [DataMemberAttribute()]
        public int F_Type
        {
            get
            {
                return this.mF_Type;
            }
            set
            {
                this.mF_Type = value;
            }
        }

        [DataMemberAttribute()]
        public int F_Type_Other
        {
            get
            {
                return this.mF_Type_Other;
            }
            set
            {
                this.mF_Type_Other = value;
            }
        }

        [DataMemberAttribute()]
        public int F_Status
        {
            get
            {
                return this.mF_Status;
            }
            set
            {
                this.mF_Status = value;
            }
        }

        [DataMemberAttribute()]
        public int F_ExciseNumber1
        {
            get
            {
                return this.mF_ExciseNumber1;
            }
            set
            {
                this.mF_ExciseNumber1 = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ExciseNumber2
        {
            get
            {
                return this.mF_ExciseNumber2;
            }
            set
            {
                this.mF_ExciseNumber2 = value;
            }
        }

        [DataMemberAttribute()]
        public int OtherFID_R
        {
            get
            {
                return this.mOtherFID_R;
            }
            set
            {
                this.mOtherFID_R = value;
            }
        }

        [DataMemberAttribute()]
        public string[] OtherFID_N
        {
            get
            {
                return this.mOtherFID_N;
            }
            set
            {
                this.mOtherFID_N = value;
            }
        }

        /// <summary>
        /// EmitDefaultValue=true is the attribute's default, so 0 is written exactly as it would be
        /// without the argument.
        /// </summary>
        [DataMemberAttribute(EmitDefaultValue=true)]
        public int PrevFID_B
        {
            get
            {
                return this.mPrevFID_B;
            }
            set
            {
                this.mPrevFID_B = value;
            }
        }

        [DataMemberAttribute()]
        public string PrevFID_ID
        {
            get
            {
                return this.mPrevFID_ID;
            }
            set
            {
                this.mPrevFID_ID = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        [DataMemberAttribute()]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }


    /// <summary>
    /// First CFA shape. It has the RFA version 1 members apart from GLN, adds F_ID, and starts more
    /// members as null: F_Type_Other, F_ExciseNumber2, OtherFID_N and Reg_EOID. None of its members
    /// uses EmitDefaultValue=false, so those nulls are written out as nulls.
    /// </summary>
    [DataContractAttribute]
    public class CFA_RequestType_v1
    {
        /// <summary>
        /// Preset to "CFA", the same value RFA_RequestType_v2 and CFA_RequestType_v2 share with
        /// their siblings, so both CFA shapes carry identical Message_Type text.
        /// </summary>
        private string mMessage_Type = "CFA";

        private string mCode = "";

        private string mEO_ID = "";

        private string mEO_CODE = "";

        /// <summary>
        /// Backs the F_ID property; the field's spelling never reaches the output because the
        /// serialized name comes from the property.
        /// </summary>
        private string m_FID = "";

        private string mF_Address = "";

        private string mF_StreetNumber = "";

        private string mF_StreetFraction = "";

        private string mF_PostalCode = "";

        private string mF_City = "";

        private string mF_Country = "";

        private int mF_Type = 0;

        /// <summary>
        /// Null here, where RFA version 1 starts F_Type_Other as "", so a new CFA request writes
        /// null for it.
        /// </summary>
        private string mF_Type_Other = null;

        private bool mF_Status = false;

        private bool mF_ExciseNumber1 = false;

        private string mF_ExciseNumber2 = null;

        private bool mOtherFID_R = false;

        /// <summary>
        /// Null rather than an empty array, so a new request writes OtherFID_N as null, and a
        /// caller reading the property before assigning it gets null, not an empty array.
        /// </summary>
        private string[] mOtherFID_N = null;

        private bool mReg_3RD = false;

        private string mReg_EOID = null;

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        /// <summary>
        /// Serialized under F_ID, matching the name in CFA_RequestType_v2 and DFA_RequestType.
        /// </summary>
        [DataMemberAttribute()]
        public string F_ID
        {
            get
            {
                return this.m_FID;
            }
            set
            {
                this.m_FID = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Address
        {
            get
            {
                return this.mF_Address;
            }
            set
            {
                this.mF_Address = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetNumber
        {
            get
            {
                return this.mF_StreetNumber;
            }
            set
            {
                this.mF_StreetNumber = value;
            }
        }

        [DataMemberAttribute()]
        public string F_StreetFraction
        {
            get
            {
                return this.mF_StreetFraction;
            }
            set
            {
                this.mF_StreetFraction = value;
            }
        }

        [DataMemberAttribute()]
        public string F_PostalCode
        {
            get
            {
                return this.mF_PostalCode;
            }
            set
            {
                this.mF_PostalCode = value;
            }
        }

        [DataMemberAttribute()]
        public string F_City
        {
            get
            {
                return this.mF_City;
            }
            set
            {
                this.mF_City = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Country
        {
            get
            {
                return this.mF_Country;
            }
            set
            {
                this.mF_Country = value;
            }
        }

        [DataMemberAttribute()]
        public int F_Type
        {
            get
            {
                return this.mF_Type;
            }
            set
            {
                this.mF_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Type_Other
        {
            get
            {
                return this.mF_Type_Other;
            }
            set
            {
                this.mF_Type_Other = value;
            }
        }

        [DataMemberAttribute()]
        public bool F_Status
        {
            get
            {
                return this.mF_Status;
            }
            set
            {
                this.mF_Status = value;
            }
        }

        [DataMemberAttribute()]
        public bool F_ExciseNumber1
        {
            get
            {
                return this.mF_ExciseNumber1;
            }
            set
            {
                this.mF_ExciseNumber1 = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ExciseNumber2
        {
            get
            {
                return this.mF_ExciseNumber2;
            }
            set
            {
                this.mF_ExciseNumber2 = value;
            }
        }

        [DataMemberAttribute()]
        public bool OtherFID_R
        {
            get
            {
                return this.mOtherFID_R;
            }
            set
            {
                this.mOtherFID_R = value;
            }
        }

        [DataMemberAttribute()]
        public string[] OtherFID_N
        {
            get
            {
                return this.mOtherFID_N;
            }
            set
            {
                this.mOtherFID_N = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        [DataMemberAttribute()]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }




    /// <summary>
    /// Second CFA shape. Of the address fields it keeps only F_AddressInfo, and it holds F_Status,
    /// F_ExciseNumber1 and OtherFID_R as ints. Unlike RFA version 2, it keeps F_Type_Other as a
    /// string.
    /// </summary>
    [DataContractAttribute]
    public class CFA_RequestType_v2
    {
        private string mMessage_Type = "CFA";

        private string mCode = "";

        private string mEO_ID = "";

        private string mEO_CODE = "";

        private string m_FID = "";

        /// <summary>
        /// F_AddressInfo is the only address member in this shape; it starts as "" and is always
        /// written.
        /// </summary>
        private string mF_AddressInfo = "";

        private int mF_Type = 0;

        private string mF_Type_Other = null;

        /// <summary>
        /// An int where version 1 uses a bool, so the member's JSON type changes from true/false to
        /// a number between the two shapes.
        /// </summary>
        private int mF_Status = 0;

        private int mF_ExciseNumber1 = 0;

        private string mF_ExciseNumber2 = null;

        private int mOtherFID_R = 0;

        /// <summary>
        /// Null by default, like version 1, and written as null until set.
        /// </summary>
        private string[] mOtherFID_N = null;

        /// <summary>
        /// Starts at 0 and is always written, as the attribute on PrevFID_B states explicitly.
        /// </summary>
        private int mPrevFID_B = 0;

        /// <summary>
        /// A null default plus EmitDefaultValue=false on PrevFID_ID leaves this member out of new
        /// requests until set, whereas RFA version 2 writes it as null.
        /// </summary>
        private string mPrevFID_ID = null;

        private bool mReg_3RD = false;

        /// <summary>
        /// Null by default and written as null, since Reg_EOID here has a plain DataMember.
        /// </summary>
        private string mReg_EOID = null;

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ID
        {
            get
            {
                return this.m_FID;
            }
            set
            {
                this.m_FID = value;
            }
        }

        [DataMemberAttribute()]
        public string F_AddressInfo
        {
            get
            {
                return this.mF_AddressInfo;
            }
            set
            {
                this.mF_AddressInfo = value;
            }
        }

        [DataMemberAttribute()]
        public int F_Type
        {
            get
            {
                return this.mF_Type;
            }
            set
            {
                this.mF_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string F_Type_Other
        {
            get
            {
                return this.mF_Type_Other;
            }
            set
            {
                this.mF_Type_Other = value;
            }
        }

        [DataMemberAttribute()]
        public int F_Status
        {
            get
            {
                return this.mF_Status;
            }
            set
            {
                this.mF_Status = value;
            }
        }

        [DataMemberAttribute()]
        public int F_ExciseNumber1
        {
            get
            {
                return this.mF_ExciseNumber1;
            }
            set
            {
                this.mF_ExciseNumber1 = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ExciseNumber2
        {
            get
            {
                return this.mF_ExciseNumber2;
            }
            set
            {
                this.mF_ExciseNumber2 = value;
            }
        }

        [DataMemberAttribute()]
        public int OtherFID_R
        {
            get
            {
                return this.mOtherFID_R;
            }
            set
            {
                this.mOtherFID_R = value;
            }
        }

        [DataMemberAttribute()]
        public string[] OtherFID_N
        {
            get
            {
                return this.mOtherFID_N;
            }
            set
            {
                this.mOtherFID_N = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=true)]
        public int PrevFID_B
        {
            get
            {
                return this.mPrevFID_B;
            }
            set
            {
                this.mPrevFID_B = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=false)]
        public string PrevFID_ID
        {
            get
            {
                return this.mPrevFID_ID;
            }
            set
            {
                this.mPrevFID_ID = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        [DataMemberAttribute()]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }

    /// <summary>
    /// Contract for the DFA request: EO_ID, EO_CODE and F_ID, plus Reg_3RD and Reg_EOID. Every
    /// member is always written.
    /// </summary>
    [DataContractAttribute]
    public class DFA_RequestType
    {
        private string mMessage_Type = "DFA";

        private string mCode = "";

        private string mEO_ID = "";

        private string mEO_CODE = "";

        /// <summary>
        /// Starts as "", so an unset F_ID goes out as an empty string rather than null.
        /// </summary>
        private string mF_ID = "";

        private bool mReg_3RD = false;

        /// <summary>
        /// Starts null and is written as null until set, the same as in the CFA contracts.
        /// </summary>
        private string mReg_EOID = null;

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_CODE
        {
            get
            {
                return this.mEO_CODE;
            }
            set
            {
                this.mEO_CODE = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ID
        {
            get
            {
                return this.mF_ID;
            }
            set
            {
                this.mF_ID = value;
            }
        }

        [DataMemberAttribute()]
        public bool Reg_3RD
        {
            get
            {
                return this.mReg_3RD;
            }
            set
            {
                this.mReg_3RD = value;
            }
        }

        [DataMemberAttribute()]
        public string Reg_EOID
        {
            get
            {
                return this.mReg_EOID;
            }
            set
            {
                this.mReg_EOID = value;
            }
        }
    }


    /// <summary>
    /// ISA request pairing EO_ID and F_ID with a requested quantity and a GTIN. It has no EO_CODE,
    /// Reg_3RD or Reg_EOID members, and every member is always written.
    /// </summary>
    [DataContractAttribute]
    public class ISA_RequestType
    {
        private string mMessage_Type = "ISA";

        private string mCode = "";

        private string mEO_ID = "";

        private string mF_ID = "";

        /// <summary>
        /// A plain int with no check, so zero or negative quantities are stored and written
        /// unchanged, and an untouched request sends 0.
        /// </summary>
        private int mReq_Quantity = 0;

        /// <summary>
        /// Held as text, so leading zeros survive serialization; nothing here checks length or
        /// characters, and an unset GTIN goes out as "".
        /// </summary>
        private string mGTIN = "";

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        [DataMemberAttribute()]
        public string F_ID
        {
            get
            {
                return this.mF_ID;
            }
            set
            {
                this.mF_ID = value;
            }
        }

        /// <summary>
        /// Written as a JSON number or an XML int element; a fractional or out-of-range value in an
        /// incoming message fails deserialization instead of being stored.
        /// </summary>
        [DataMemberAttribute()]
        public int Req_Quantity
        {
            get
            {
                return this.mReq_Quantity;
            }
            set
            {
                this.mReq_Quantity = value;
            }
        }

        [DataMemberAttribute()]
        public string GTIN
        {
            get
            {
                return this.mGTIN;
            }
            set
            {
                this.mGTIN = value;
            }
        }
    }


    /// <summary>
    /// RCL request with a recall code, an int Recall_Reason1, two text reasons and
    /// Message_Time_Long held as a string. Every member is always written, with "" or 0 for those
    /// left unset.
    /// </summary>
    [DataContractAttribute]
    public class RCL_RequestType
    {
        private string mMessage_Type = "RCL";

        private string mCode = "";

        private string mEO_ID = "";

        private string mRecall_CODE = "";

        /// <summary>
        /// An int starting at 0 and written as 0 when unset, while the two reasons after it are
        /// strings starting as "".
        /// </summary>
        private int mRecall_Reason1 = 0;

        private string mRecall_Reason2 = "";

        private string mRecall_Reason3 = "";

        /// <summary>
        /// Kept as a string, so no date or number conversion happens in this class; the caller
        /// supplies the text exactly as it should appear.
        /// </summary>
        private string mMessage_Time_Long = "";

        [DataMemberAttribute()]
        public string Message_Type
        {
            get
            {
                return this.mMessage_Type;
            }
            set
            {
                this.mMessage_Type = value;
            }
        }

        [DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        [DataMemberAttribute()]
        public string EO_ID
        {
            get
            {
                return this.mEO_ID;
            }
            set
            {
                this.mEO_ID = value;
            }
        }

        /// <summary>
        /// Declared ahead of Recall_CODE, but since no DataMember sets Order the serializer writes
        /// members alphabetically, so moving this property does not change the output.
        /// </summary>
        [DataMemberAttribute()]
        public string Message_Time_Long
        {
            get
            {
                return this.mMessage_Time_Long;
            }
            set
            {
                this.mMessage_Time_Long = value;
            }
        }

        [DataMemberAttribute()]
        public string Recall_CODE
        {
            get
            {
                return this.mRecall_CODE;
            }
            set
            {
                this.mRecall_CODE = value;
            }
        }

        /// <summary>
        /// No range check on the reason number: any int is accepted and written as given.
        /// </summary>
        [DataMemberAttribute()]
        public int Recall_Reason1
        {
            get
            {
                return this.mRecall_Reason1;
            }
            set
            {
                this.mRecall_Reason1 = value;
            }
        }

        [DataMemberAttribute()]
        public string Recall_Reason2
        {
            get
            {
                return this.mRecall_Reason2;
            }
            set
            {
                this.mRecall_Reason2 = value;
            }
        }

        [DataMemberAttribute()]
        public string Recall_Reason3
        {
            get
            {
                return this.mRecall_Reason3;
            }
            set
            {
                this.mRecall_Reason3 = value;
            }
        }
    }
}
