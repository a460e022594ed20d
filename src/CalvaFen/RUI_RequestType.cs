/*
 * Holds one request message with Message_Type preset to "RUI" and plain field-backed properties
 * for the data-contract serializers; every member is written, since none turns EmitDefaultValue
 * off.
 */
using System;
using System.Runtime.Serialization;

namespace CalvaFen
{
    [DataContract]
    public class RUI_RequestType
    {
        [DataMember]
        public String Message_Type { get { return this.mMessage_Type; } set { this.mMessage_Type = value; } }
        [DataMember]
        public String Code { get { return this.mCode; } set { this.mCode = value; } }
        [DataMember]
        public String EO_ID { get { return this.mEO_ID; } set { this.mEO_ID = value; } }
        [DataMember]
        public String F_ID { get { return this.mF_ID; } set { this.mF_ID = value; } }
        [DataMember]
        public Int32 Req_Type { get { return this.mReq_Type; } set { this.mReq_Type = value; } }
        [DataMember]
        public String Req_Code { get { return this.mReq_Code; } set { this.mReq_Code = value; } }

        private String mMessage_Type = "RUI";
        private String mCode = "";
        private String mEO_ID = "";
        private String mF_ID = "";
        /// <summary>
        /// Req_Type starts at 2, not 0, so an instance whose Req_Type is never set sends 2.
        /// </summary>
        private Int32 mReq_Type = 2;
        private String mReq_Code = "";
    }
}
