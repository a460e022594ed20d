/*
 * Models a service response for the data-contract serializers, together with a plain-text dump of
 * it. Service_Response holds the status, identifiers, identifier arrays and an array of
 * Request_Errors entries. It also has four non-contract properties (Exception, ExceptionMessage,
 * Request, Response) that serializers skip and that only callers set. Most string getters turn
 * null into an empty string, while getStringRepresentation reads the backing fields directly, so
 * it lists only values that were actually set.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace CalvaFen
{
    /// <summary>
    /// Each getter returns "" in place of null, so the serializer never sees a default value and
    /// EmitDefaultValue = false does not drop these members; when unset they are written as empty
    /// strings.
    /// </summary>
    [DataContract]
    public class Request_Errors
    {
        [DataMember(EmitDefaultValue=false)]
        public String Error_InternalID { get { if (this.mError_InternalID == null) return ""; else return mError_InternalID; } set { this.mError_InternalID = value; } }
        [DataMember(EmitDefaultValue=false)]
        public String Error_Code { get { if (this.mError_Code == null) return ""; else return mError_Code; } set { this.mError_Code = value; } }
        [DataMember(EmitDefaultValue=false)]
        public String Error_Descr { get { if (this.mError_Descr == null) return ""; else return mError_Descr; } set { this.mError_Descr = value; } }

        private String mError_InternalID = null;
        private String mError_Code = null;
        private String mError_Descr = null;
    }

    [DataContract]
    public class Service_Response
    {
        /// <summary>
        /// The setter stores a copy upper-cased with the current culture, so "ok" becomes "OK";
        /// assigning null throws from ToUpper.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public String Status { get { if (this.mStatus == null) return ""; else return mStatus; } set { this.mStatus = value.ToUpper(); } }
        [DataMember(EmitDefaultValue = false)]
        public Request_Errors[] Errors { get { return this.mErrors; } set { this.mErrors = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String Code { get { if (this.mCode == null) return ""; else return mCode; } set { this.mCode = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String EO_ID { get { if (this.mEO_ID == null) return ""; else return mEO_ID; } set { this.mEO_ID = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String EO_CODE { get { if (this.mEO_CODE == null) return ""; else return mEO_CODE; } set { this.mEO_CODE = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String TAX_N { get { if (this.mTAX_N == null) return ""; else return mTAX_N; } set { this.mTAX_N = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String Req_Status { get { if (this.mReq_Status == null) return ""; else return mReq_Status; } set { this.mReq_Status = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String F_ID { get { if (this.mF_ID == null) return ""; else return mF_ID; } set { this.mF_ID = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String M_ID { get { if (this.mM_ID == null) return ""; else return mM_ID; } set { this.mM_ID = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String Recall_CODE { get { if (this.mRecall_CODE == null) return ""; else return mRecall_CODE; } set { this.mRecall_CODE = value; } }
        /// <summary>
        /// Unlike the strings, these arrays return their field as is, so they are omitted only when
        /// null, and an empty array is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String[] Req_upUI { get { return this.mReq_upUI; } set { this.mReq_upUI = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String[] Req_upUI_i { get { return this.mReq_upUI_i; } set { this.mReq_upUI_i = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String[] Req_upUI_s { get { return this.mReq_upUI_s; } set { this.mReq_upUI_s = value; } }
        [DataMember(EmitDefaultValue = false)]
        public String[] Req_aUI { get { return this.mReq_aUI; } set { this.mReq_aUI = value; } }
        /// <summary>
        /// Checksum has no null fallback, so an unset value is null and is left out of the output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public String Checksum { get { return mChecksum; } set { this.mChecksum = value; } }

        /// <summary>
        /// These four have no [DataMember], so they never take part in serialization.
        /// </summary>
        public Boolean Exception { get { return this.mException; } set { this.mException = value; } }
        public String ExceptionMessage { get { return this.mExceptionMessage; } set { this.mExceptionMessage = value; } }
        public String Request { get { return this.mRequest; } set { this.mRequest = value; } }
        public String Response { get { return this.mResponse; } set { this.mResponse = value; } }

        /// <summary>
        /// Builds a CRLF-separated listing. Scalar fields come first in fixed order, each only when
        /// its field is non-null; then errors and the two main identifier arrays follow, each only
        /// when non-null and non-empty. Req_upUI_i and Req_upUI_s are not listed.
        /// </summary>
        public string getStringRepresentation()
        {
            StringBuilder sb = new StringBuilder();
            if (mStatus != null)
                sb.AppendFormat("Status: {0}\r\n", mStatus);
            if (mCode != null)
                sb.AppendFormat("Code: {0}\r\n", mCode);
            if (mEO_ID != null)
                sb.AppendFormat("EO_ID: {0}\r\n", mEO_ID);
            if (mEO_CODE != null)
                sb.AppendFormat("EO_Code: {0}\r\n", mEO_CODE);
            if (mTAX_N != null)
                sb.AppendFormat("TAX_N: {0}\r\n", mTAX_N);
            if (mReq_Status != null)
                sb.AppendFormat("Req_Status: {0}\r\n", mReq_Status);
            if (mF_ID != null)
                sb.AppendFormat("F_ID: {0}\r\n", mF_ID);
            if (mM_ID != null)
                sb.AppendFormat("M_ID: {0}\r\n", mM_ID);
            if (mRecall_CODE != null)
                sb.AppendFormat("Recall_CODE: {0}\r\n", mRecall_CODE);
            if (mChecksum != null)
                sb.AppendFormat("Checksum: {0}\r\n", mChecksum);
            // Each error gets a zero-based header and all three detail lines, since the
            // Request_Errors getters never return null. For example, one error with only
            // Error_Code "E1" prints "Errors (Count: 1)", "   Error: 0", an Error_InternalID line
            // with no value, "      Error_Code: E1" and an Error_Descr line with no value.
            if (mErrors != null)
            {
                if (mErrors.Length > 0)
                {
                    sb.AppendFormat("Errors (Count: {0})\r\n", mErrors.Length);
                    for (int i = 0; i < mErrors.Length; i++)
                    {
                        sb.AppendFormat("   Error: {0}\r\n",i.ToString());
                        if (mErrors[i].Error_InternalID != null)
                            sb.AppendFormat("      Error_InternalID: {0}\r\n", mErrors[i].Error_InternalID);
                        if (mErrors[i].Error_Code != null)
                            sb.AppendFormat("      Error_Code: {0}\r\n", mErrors[i].Error_Code);
                        if (mErrors[i].Error_Descr != null)
                            sb.AppendFormat("      Error_Descr: {0}\r\n", mErrors[i].Error_Descr);
                    }
                }
            }
            // Identifiers print one per line under a count header, and a null entry prints with an
            // empty value.
            if (mReq_upUI != null)
            {
                if (mReq_upUI.Length > 0)
                {
                    sb.AppendFormat("Req_upUI (Count: {0})\r\n", mReq_upUI.Length);
                    for (int i = 0; i < mReq_upUI.Length; i++)
                    {
                        sb.AppendFormat("      ID: {0}\r\n", mReq_upUI[i]);
                    }
                }
            }
            if (mReq_aUI != null)
            {
                if (mReq_aUI.Length > 0)
                {
                    sb.AppendFormat("Req_aUI (Count: {0})\r\n", mReq_aUI.Length);
                    for (int i = 0; i < mReq_aUI.Length; i++)
                    {
                        sb.AppendFormat("      ID: {0}\r\n", mReq_aUI[i]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// These initial values apply only to instances built with new. The data-contract
        /// serializers skip field initializers, so after deserialization a member absent from the
        /// input leaves its field null, which the null checks in getStringRepresentation allow for.
        /// </summary>
        private Boolean mException = false;
        private String mExceptionMessage = "";
        private String mStatus = null;
        /// <summary>
        /// Errors and the identifier arrays start empty rather than null, so a new instance writes
        /// them as empty arrays.
        /// </summary>
        private Request_Errors[] mErrors = new Request_Errors[]{};
        private String mCode = null;
        private String mEO_ID = null;
        private String mEO_CODE = null;
        private String mTAX_N = null;
        private String mReq_Status = null;
        private String mF_ID = null;
        private String mM_ID = null;
        private String mRecall_CODE = null;
        private String[] mReq_upUI = new string[] { };
        private String[] mReq_aUI = new string[] { };
        private String mChecksum = null;
        private String[] mReq_upUI_i = new string[] { };
        private String[] mReq_upUI_s = new string[] { };
        private String mRequest = "";
        private String mResponse = "";
    }
}
